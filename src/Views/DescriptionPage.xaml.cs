/*
 * Code-behind for a page where the user edits a description and can append text read from a QR
 * code with the camera. The scan button asks for camera permission, picks the first camera, sets
 * up ZXing detection for QR codes only and starts the camera. The detection handler appends the
 * first non-empty result to the view model's Description, selects it in the editor, and stops the
 * camera after a short pause. IsQrScanning on the view model follows the scanner state, and the
 * back button stops the camera before running BackCommand.
 */
using TyckTill.CustomControls;
using TyckTill.Helpers;
using TyckTill.ViewModels;
using Camera.MAUI;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Image = Microsoft.Maui.Controls.Image;

namespace TyckTill.Views;

public partial class DescriptionPage : ContentPage
{
    /// <summary>
    /// Set once in the constructor and also used as the BindingContext; every handler below reads
    /// or writes it directly.
    /// </summary>
    private readonly DescriptionPageViewModel _viewModel;

    public DescriptionPage()
    {
        InitializeComponent();

        this.On<iOS>().SetUseSafeArea(true);

        // The scanner stays hidden until the scan button or a loaded camera list shows it.
        scannerView.IsVisible = false;

        _viewModel = App.GetViewModel<DescriptionPageViewModel>();
        BindingContext = _viewModel;
        // The editor height is a fraction of the display height, in device-independent units: one
        // fifth on Android and one eighth elsewhere.
        var displayHeight = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
        MyEditor.HeightRequest = DeviceInfo.Platform == DevicePlatform.Android ? displayHeight / 5 : displayHeight / 8;

        this.ApplyCustomBackButtonBehaviourBeforePageLoad();
    }

    protected override void OnAppearing()
    {
        if (BindingContext is BaseViewModel viewModel)
        {
            viewModel.ApplyCustomBackButtonBehaviourAfterPageLoad();
        }
    }

    protected override bool OnBackButtonPressed()
    {
        // Stopping the camera is queued on the dispatcher and not awaited. Returning true consumes
        // the hardware back press, so leaving the page happens only through BackCommand.
        Dispatcher.Dispatch(async () =>
        {
            scannerView.BarCodeDetectionEnabled = false;
            await scannerView.StopCameraAsync();
        });

        _viewModel.IsQrScanning = false;

        _viewModel.BackCommand.Execute(null);

        return true;
    }

    private void NotesEditor_Focused(object sender, FocusEventArgs e)
    {
    }

    private async void QrScanner_Button_Clicked(object sender, EventArgs e)
    {
        if (await GetCameraPermissionAsync())
        {
            // A camera is chosen only on the first scan; later scans reuse the one already set.
            if (scannerView.Camera == null)
            {
                var cameraInfo = scannerView.Cameras.FirstOrDefault();

                if (cameraInfo == null)
                {
                    await Shell.Current.DisplayAlert("QR kan inte läsas", "Appen kan inte hitta någon kamera.", "Ok");

                    _viewModel.IsQrScanning = false;
                    return;
                }

                scannerView.Camera = cameraInfo;
            }

            CameraFrame.BackgroundColor = MyEditor.BackgroundColor;

            // The button stays disabled and gray until the detection handler stops the camera and
            // enables it again.
            ScanButton.IsEnabled = false;
            ScanButton.BackgroundColor = Colors.Gray;

            // Stopping first means a session that is already running is restarted rather than
            // started twice.
            await scannerView.StopCameraAsync();
            await scannerView.StartCameraAsync();
            scannerView.BarCodeDetectionEnabled = true;
            scannerView.IsVisible = true;
            scannerView.IsEnabled = true;
            scannerView.BarCodeDecoder = new Camera.MAUI.ZXing.ZXingBarcodeDecoder();

            scannerView.BarCodeOptions = new BarcodeDecodeOptions
            {
                AutoRotate = true,
                PossibleFormats = { BarcodeFormat.QR_CODE },
                ReadMultipleCodes = false,
                TryHarder = true,
                TryInverted = true,
            };
            scannerView.BarCodeDetectionFrameRate = 10;
            scannerView.BarCodeDetectionMaxThreads = 5;
            scannerView.ControlBarcodeResultDuplicate = true;
            scannerView.BarCodeDetectionEnabled = true;

            _viewModel.IsQrScanning = true;
        }
        else
            await DisplayAlert("Behörighet", "TyckTill behöver behörighet till att använda kameran för att kunna läsa QR-koder", "Ok");
    }

    private async Task<bool> GetCameraPermissionAsync()
    {
        try
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

            // The status is read again after the request, so the result reflects the user's answer
            // to the prompt.
            if (status != PermissionStatus.Granted)
            {
                // Request permission
                await Permissions.RequestAsync<Permissions.Camera>();
            }

            status = await Permissions.CheckStatusAsync<Permissions.Camera>();

            if (status == PermissionStatus.Granted)
                return true;

        }
        catch (Exception)
        {
            // Something went wrong
        }

        // A thrown exception or any status other than Granted ends here, and the caller then shows
        // the permission alert.
        return false;
    }

    private void scannerView_CamerasLoaded(object sender, EventArgs e)
    {
        // When the camera list loads, the first camera is selected and started on the dispatcher;
        // an empty list only shows the no-camera alert.
        var cameraInfo = scannerView.Cameras.FirstOrDefault();

        if (cameraInfo == null)
        {
            Dispatcher.DispatchAsync(async () =>
            {
                await Shell.Current.DisplayAlert("QR kan inte läsas", "Appen kan inte hitta någon kamera.", "Ok");
            });

            return;
        }

        scannerView.Camera = cameraInfo;

        Dispatcher.DispatchAsync(async () =>
        {
            await scannerView.StopCameraAsync();
            await scannerView.StartCameraAsync();
            scannerView.BarCodeDetectionEnabled = true;
            scannerView.IsEnabled = true;
            scannerView.IsVisible = true;
        });
    }

    private async void scannerView_BarcodeDetected(object sender, Camera.MAUI.ZXingHelper.BarcodeEventArgs args)
    {
        if (_viewModel == null)
            throw new Exception("Tekniskt fel.");

        // Detection is turned off before anything else, so further frames do not raise this
        // handler again while this result is handled.
        scannerView.BarCodeDetectionEnabled = false;

        Color attentionColor = new Color(222, 49, 99);

        if (Microsoft.Maui.Controls.Application.Current != null &&
            Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue("Primary", out var resourceJustToDecideWhichColorToUse))
        {
            attentionColor = resourceJustToDecideWhichColorToUse as Color;
        }

        List<BarcodeResult> result = args.Result.ToList();

        CameraFrame.BackgroundColor = attentionColor;

        // There should only be one found result
        string scannedResult = string.Empty;

        for (int i = 0; i < result.Count; i++)
        {
            scannedResult = result[i].Text;

            if (scannedResult.Length > 0)
            {
                scannedResult = scannedResult.Replace("https://", "").Replace("http://", "");
                break; // Take the first resulted qr/barcode (there should only be one anyway)
            }
        }

        // With Description "abc" and a scan of "xyz", the result is "abc", a newline and "xyz". On
        // a platform with a one-character newline that is 7 characters, so the editor selection
        // starts at 4 and is 3 long.
        string newDescription = _viewModel?.Description?.Length > 0 ? _viewModel.Description + Environment.NewLine + scannedResult : scannedResult;

        _viewModel.Description = newDescription;

        Dispatcher.Dispatch(() =>
        {
            // Make the scanned text selected in the description field
            MyEditor.CursorPosition = newDescription.Length - scannedResult.Length;
            MyEditor.SelectionLength = scannedResult.Length;
        });

        // The highlighted frame and the selected text stay visible for 700 ms before the camera is
        // stopped.
        await Task.Delay(700);

        await Dispatcher.DispatchAsync(async () =>
        {
            await scannerView.StopCameraAsync();
            scannerView.IsEnabled = false;
            scannerView.IsVisible = false;

            ScanButton.IsEnabled = true;
            // The button comes back in the attention color instead of the gray it was given when
            // the scan started.
            ScanButton.BackgroundColor = attentionColor;
        });

        _viewModel.IsQrScanning = false;
    }
}
