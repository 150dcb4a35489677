namespace TyckTill.CustomControls;

/// <summary>
/// The description editor; its look is left to a platform handler.
/// </summary>
public class CustomEditor : Editor
{
}
