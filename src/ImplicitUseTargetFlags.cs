using System;

namespace TyckTill
{
  [Flags]
  public enum ImplicitUseTargetFlags
  {
    Default = Itself,
    Itself = 1,

    // For type: implies for all members; for member: implies for containing type
    Members = 1 << 1,

    /// <summary>
    /// WithMembers combines Itself and Members into value 3; Default stays only Itself.
    /// </summary>
    WithMembers = Itself | Members
  }
}
