/*
 * Builds the login page, binds it to a LoginViewModel from App.GetViewModel, then calls CleanDirty
 * on it.
 */
using Microsoft.Maui.Controls;
using TyckTill.ViewModels;

namespace TyckTill.Views;

public partial class LoginPage : ContentPage
{
    public LoginPage()
    {
        InitializeComponent();

        var viewModel = App.GetViewModel<LoginViewModel>();
        BindingContext = viewModel;
        // CleanDirty runs only after the view model is bound to the page.
        viewModel.CleanDirty();
    }
}
