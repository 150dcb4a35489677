/*
 * Binds the page to a view model from App, sets back-button behaviour before load, and initialises
 * the view model each time the page appears.
 */
using TyckTill.ViewModels;

namespace TyckTill.Views;

public partial class CategoryPage : ContentPage
{
	readonly CategoryPageViewModel _viewModel;

    public CategoryPage()
	{
		InitializeComponent();
        _viewModel = App.GetViewModel<CategoryPageViewModel>();
        BindingContext = _viewModel;

        this.ApplyCustomBackButtonBehaviourBeforePageLoad();
    }
    
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        await _viewModel.InitAsync();
        // Runs only after InitAsync has finished, because of the await above.
        _viewModel.ApplyCustomBackButtonBehaviourAfterPageLoad();
    }
}
