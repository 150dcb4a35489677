/*
 * Hosts a photo carousel whose state lives in a view model taken from App and set as binding
 * context. When the view model raises PhotoAdded, the carousel scrolls to its ModelPosition; on
 * iOS that scroll is queued on the main thread with no animate argument. Adding a photo runs from
 * the action sheet to the camera or gallery picker to the view model's AddPhoto, and any failure
 * becomes an alert. Hardware back presses go to the view model's BackCommand.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Devices;
using TyckTill.ViewModels;

namespace TyckTill.Views;

public partial class PhotoPage : ContentPage
{
    private readonly PhotoPageViewModel _viewModel;

    public PhotoPage()
    {
        InitializeComponent();
        _viewModel = App.GetViewModel<PhotoPageViewModel>();
        BindingContext = _viewModel;

        _viewModel.PhotoAdded += (sender, args) =>
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // The position is read now, so the queued scroll targets the value at event time
                // even if ModelPosition changes before it runs.
                var modelPosition = _viewModel.ModelPosition;
                MainThread.BeginInvokeOnMainThread(() => TheCarousel.ScrollTo(modelPosition, position: ScrollToPosition.MakeVisible));
            }
            else
            {
                TheCarousel.ScrollTo(_viewModel.ModelPosition, position: ScrollToPosition.MakeVisible, animate: true);
            }
        };

        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            indicatorView.HorizontalOptions = LayoutOptions.FillAndExpand;
        }
        else
        {
            indicatorView.HorizontalOptions = LayoutOptions.Center;
        }

        this.ApplyCustomBackButtonBehaviourBeforePageLoad();
    }

    protected override void OnAppearing()
    {
        _viewModel.ApplyCustomBackButtonBehaviourAfterPageLoad();
    }

    protected override bool OnBackButtonPressed()
    {
        _viewModel.BackCommand.Execute(null);
        // Returning true tells MAUI the press is handled, so default back navigation does not run
        // and BackCommand alone decides.
        return true;
    }

    private async void OnAddPhotoClicked(object sender, EventArgs e)
    {
        const string camera = "Ta bild";
        const string gallery = "Välj befintlig";

        var action = await DisplayActionSheet("Lägg till", "Avbryt", null, camera, gallery);

        // Cancel, or dismissing the sheet, matches neither constant, so no picker opens.
        switch (action)
        {
            case camera:
                await TakePhotoAsync();
                break;
            case gallery:
                await PickPhotoAsync();
                break;
        }
    }

    private async Task PickPhotoAsync()
    {
        try
        {
            // An exception from the picker or from AddPhoto lands in the catch below and becomes
            // the same alert.
            var result = await MediaPicker.PickPhotoAsync();
            await _viewModel.AddPhoto(result);
        }
        catch (Exception)
        {
            await DisplayAlert("Fel", "Bilden kunde inte läggas till.", "Ok");
        }
    }

    private async Task TakePhotoAsync()
    {
        try
        {
            var result = await MediaPicker.CapturePhotoAsync(new MediaPickerOptions());
            await _viewModel.AddPhoto(result);
        }
        catch (Exception)
        {
            await DisplayAlert("Fel", "Bilden kunde inte läggas till.", "Ok");
        }
    }
}
