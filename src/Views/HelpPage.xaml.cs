/*
 * Builds the help page with a view model from the app, applying back-button handling before
 * loading and again on each appearance.
 */
using TyckTill.ViewModels;

namespace TyckTill.Views;

public partial class HelpPage : ContentPage
{
    public HelpPage()
	{
		InitializeComponent();

		BindingContext = App.GetViewModel<HelpPageViewModel>();

		this.ApplyCustomBackButtonBehaviourBeforePageLoad();
	}

	protected override void OnAppearing()
	{
		// Skipped when the binding context is not a BaseViewModel.
		if (BindingContext is BaseViewModel viewModel)
		{
			viewModel.ApplyCustomBackButtonBehaviourAfterPageLoad();
		}
	}
}
