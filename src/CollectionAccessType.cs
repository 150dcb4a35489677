using System;

namespace TyckTill
{
  /// <summary>
  /// Flags enum: values combine bitwise, so each member other than None must keep its own bit.
  /// </summary>
  [Flags]
  public enum CollectionAccessType
  {
    // For method does not require a collection on the argument at the specified position.
    None = 0,

    // For method requires a read access to collection contents on the argument at the specified position.
    Read = 1 << 0,

    /*
		For method requires a modify access to existing collection content on the argument at the specified position.
	*/
    ModifyExistingContent = 1 << 1,

    /*
		For method requires full update access to collection content on the argument at the specified position.
		Implies ModifyExistingContent.
	*/
    UpdatedContent = ModifyExistingContent | 1 << 2
  }
}
