namespace TyckTill.CustomControls;

/// <summary>
/// The address search field; its look is left to a platform handler.
/// </summary>
public class ImageEntry : Entry
{
}
