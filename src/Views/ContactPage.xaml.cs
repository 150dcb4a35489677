/*
 * Binds the page to a view model taken from the app and re-initializes that view model each time
 * the page appears.
 */
using TyckTill.ViewModels;

namespace TyckTill.Views;

public partial class ContactPage : ContentPage
{
    private readonly ContactPageViewModel _viewModel;
    public ContactPage()
    {
        InitializeComponent();

        _viewModel = App.GetViewModel<ContactPageViewModel>();
        BindingContext = _viewModel;
        this.ApplyCustomBackButtonBehaviourBeforePageLoad();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.Initialize();
        // This is the second half of the back-button setup; the first half runs in the
        // constructor, before the page loads.
        _viewModel.ApplyCustomBackButtonBehaviourAfterPageLoad();
    }
}
