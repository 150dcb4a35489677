// Stand-in for Camera.MAUI: a camera is a device, and this machine has none. The view lists one camera,
// starting and stopping do nothing, and a code is detected only when the phone stand-in shows it one.
using System.Collections.ObjectModel;
using Camera.MAUI.ZXing;
using Camera.MAUI.ZXingHelper;

namespace Camera.MAUI
{
    public class CameraInfo
    {
    }

    public enum BarcodeFormat { QR_CODE }

    public class BarcodeResult
    {
        public string Text { get; set; }
    }

    public class BarcodeDecodeOptions
    {
        public bool AutoRotate { get; set; }
        public IList<BarcodeFormat> PossibleFormats { get; } = new List<BarcodeFormat>();
        public bool ReadMultipleCodes { get; set; }
        public bool TryHarder { get; set; }
        public bool TryInverted { get; set; }
    }

    public class CameraView : View
    {
        public CameraInfo Camera { get; set; }
        public ObservableCollection<CameraInfo> Cameras { get; } = new() { new CameraInfo() };
        public bool BarCodeDetectionEnabled { get; set; }
        public ZXingBarcodeDecoder BarCodeDecoder { get; set; }
        public BarcodeDecodeOptions BarCodeOptions { get; set; }
        public int BarCodeDetectionFrameRate { get; set; }
        public int BarCodeDetectionMaxThreads { get; set; }
        public bool ControlBarcodeResultDuplicate { get; set; }

        public event EventHandler<BarcodeEventArgs> BarcodeDetected;

        public Task StartCameraAsync() => Task.CompletedTask;
        public Task StopCameraAsync() => Task.CompletedTask;

        /// <summary>The one way in for a code the camera sees, as its decoder reports it: only while detection is on.</summary>
        public bool SendBarcodeDetected(string text)
        {
            if (!BarCodeDetectionEnabled)
                return false;
            BarcodeDetected?.Invoke(this, new BarcodeEventArgs { Result = new[] { new BarcodeResult { Text = text } } });
            return true;
        }
    }
}

namespace Camera.MAUI.ZXing
{
    public class ZXingBarcodeDecoder
    {
    }
}

namespace Camera.MAUI.ZXingHelper
{
    public class BarcodeEventArgs : EventArgs
    {
        public BarcodeResult[] Result { get; init; }
    }
}
