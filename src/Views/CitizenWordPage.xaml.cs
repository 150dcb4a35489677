/*
 * Page bound to a view model obtained from App; each time it appears it awaits the model's
 * initialization, then applies back-button behaviour meant for after loading.
 */
using TyckTill.ViewModels;

namespace TyckTill.Views;

public partial class CitizenWordPage : ContentPage
{
    private readonly CitizenWordPageViewModel _viewModel;

    public CitizenWordPage()
    {
        InitializeComponent();
        _viewModel = App.GetViewModel<CitizenWordPageViewModel>();
        BindingContext = _viewModel;
        this.ApplyCustomBackButtonBehaviourBeforePageLoad();
    }
    protected async override void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.Initialize();
        // Runs only after Initialize has completed, because of the await above.
        _viewModel.ApplyCustomBackButtonBehaviourAfterPageLoad();
    }
}
