/*
 * Page code-behind that takes its view model from the app, binds it, and initializes it whenever
 * the page appears.
 */
using TyckTill.ViewModels;

namespace TyckTill.Views;

public partial class SubmitPage : ContentPage
{
    private readonly SubmitPageViewModel _viewModel;

    public SubmitPage()
    {
        InitializeComponent();
        _viewModel = App.GetViewModel<SubmitPageViewModel>();
        BindingContext = _viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Called on every appearance rather than once in the constructor, so returning to this
        // page initializes the view model again.
        _viewModel.Initialize();
    }
}
