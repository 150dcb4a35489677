/*
 * Bit flags for kinds of implicit use, combined with bitwise OR.
 */
using System;

namespace TyckTill
{
  [Flags]
  public enum ImplicitUseKindFlags
  {
    /// <summary>
    /// Equals 7 (1|2|4) and leaves out the no-fixed-signature flag, 8.
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

    Access = 1,

    Assign = 1 << 1,

    InstantiatedWithFixedConstructorSignature = 1 << 2,

    InstantiatedNoFixedConstructorSignature = 1 << 3
  }
}
