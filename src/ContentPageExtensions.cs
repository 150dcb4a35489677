/*
 * On iOS, gives the passed page an ionicons back-button icon with no command attached; other
 * platforms are left unchanged.
 */
namespace TyckTill;
public static class ContentPageExtensions
{
	public static void ApplyCustomBackButtonBehaviourBeforePageLoad(this ContentPage contentPage)
	{
		if (DeviceInfo.Platform == DevicePlatform.iOS)
		{
			Shell.SetBackButtonBehavior(contentPage, new BackButtonBehavior
			{
				IconOverride = new FontImageSource
				{
					Glyph = "\uF3CF",
					FontFamily = "ionicons"
				}
			});
		}
	}
}
