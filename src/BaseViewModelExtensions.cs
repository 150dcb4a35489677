/*
 * Points the current Shell page's back button at the view model's BackCommand, and on iOS also
 * replaces its icon with an ionicons glyph.
 */
using TyckTill.ViewModels;

namespace TyckTill;
public static class BaseViewModelExtensions
{
	public static void ApplyCustomBackButtonBehaviourAfterPageLoad(this BaseViewModel baseViewModel)
	{
		if (DeviceInfo.Platform == DevicePlatform.iOS)
		{
			// This targets Shell.Current.CurrentPage, so it must run once the intended page is
			// current.
			Shell.SetBackButtonBehavior(Shell.Current.CurrentPage, new BackButtonBehavior
			{
				Command = baseViewModel.BackCommand,
				IconOverride = new FontImageSource
				{
					Glyph = "\uF3CF",
					FontFamily = "ionicons"
				}
			});
			// Returning here stops the command-only behavior below from replacing the iOS icon.
			return;
		}

		Shell.SetBackButtonBehavior(Shell.Current.CurrentPage, new BackButtonBehavior
		{
			Command = baseViewModel.BackCommand
		});
	}
}
