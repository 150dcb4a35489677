/*
 * Binds the page to a view model fetched from the app, applies back-button behaviour both at
 * construction and on each appearance, and clears the form only after the user confirms a dialog.
 */
using TyckTill.ViewModels;
using TyckTill.Views.Components;

namespace TyckTill.Views;

public partial class HomePage : ContentPage
{
    private readonly HomePageViewModel _viewModel;

    public HomePage()
    {
        InitializeComponent();
        _viewModel = App.GetViewModel<HomePageViewModel>();
        BindingContext = _viewModel;

        this.ApplyCustomBackButtonBehaviourBeforePageLoad();
    }

    protected override void OnAppearing()
    {
        if (BindingContext is BaseViewModel viewModel)
        {
            viewModel.ApplyCustomBackButtonBehaviourAfterPageLoad();
        }
    }

    private async void OnDeleteClicked(object sender, EventArgs e) 
    {
        // DisplayAlert returns true only when the accept button "Rensa" is tapped, so cancelling
        // leaves the form untouched.
        if(await DisplayAlert(string.Empty, "Vill du rensa formuläret?", "Rensa", "Avbryt"))
        {
            _viewModel.ClearIssue();
        }
    }
}
