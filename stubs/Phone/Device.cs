// Phone stand-in: the device services that the portable MAUI build leaves out, handed to MAUI through the
// internal setters that a platform uses; the permissions, which have no setter, are granted through Lib.Harmony.
using System.Reflection;
using HarmonyLib;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace PhoneStandIn;

public class Device
{
    public static void Install(string deviceFolder, string galleryFolder, Location position, TextWriter output)
    {
        Directory.CreateDirectory(deviceFolder);
        SetInternal(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(deviceFolder, "preferences.json")));
        SetInternal(typeof(FileSystem), "SetCurrent", new DeviceFileSystem(deviceFolder));
        SetInternal(typeof(DeviceInfo), "SetCurrent", new AndroidDeviceInfo());
        SetInternal(typeof(AppInfo), "SetCurrent", new PhoneAppInfo());
        SetInternal(typeof(DeviceDisplay), "SetCurrent", new PhoneDisplay());
        SetInternal(typeof(SemanticScreenReader), "SetDefault", new PrintingScreenReader(output));
        SetInternal(typeof(MediaPicker), "SetDefault", new GalleryPicker(galleryFolder));
        SetPosition(position);
        GrantPermissions();
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new NamedFontSizes());
    }

    /// <summary>The device's own position from now on; null, as with location turned off.</summary>
    public static void SetPosition(Location position) =>
        SetInternal(typeof(Geolocation), "SetDefault", new FixedPosition(position));

    private static void SetInternal(Type type, string setter, object implementation) =>
        type.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, new[] { implementation });

    /// <summary>Each permission that the app checks or asks for answers Granted, as for a user who allows the app.</summary>
    private static void GrantPermissions()
    {
        var harmony = new Harmony("PhoneStandIn.Permissions");
        if (Harmony.HasAnyPatches(harmony.Id))
            return;
        var granted = new HarmonyMethod(typeof(Device), nameof(Granted));
        foreach (var method in new[] { "CheckStatusAsync", "RequestAsync" })
            harmony.Patch(AccessTools.Method(typeof(Permissions.BasePlatformPermission), method), prefix: granted);
    }

    private static bool Granted(ref Task<PermissionStatus> __result)
    {
        __result = Task.FromResult(PermissionStatus.Granted);
        return false;
    }
}

/// <summary>The device's position as the --position option gives it; without it, none, as with location off.</summary>
class FixedPosition : IGeolocation
{
    private readonly Location _position;

    public FixedPosition(Location position) => _position = position;

    /// <summary>
    /// Ignores the request and token and gives null when no position is set, where MAUI throws
    /// FeatureNotEnabledException with location services off.
    /// </summary>
    public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(_position);

    public bool IsEnabled => _position != null;
    public bool IsListeningForeground => false;
    public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged;
    public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed;

    /// <summary>
    /// These three throw, where MAUI returns the last known position or starts and stops listening
    /// for updates.
    /// </summary>
    public Task<Location> GetLastKnownLocationAsync() => throw new NotSupportedException();
    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => throw new NotSupportedException();
    public void StopListeningForeground() => throw new NotSupportedException();
}

/// <summary>Preferences kept as one JSON file, so stored values outlive a restart.</summary>
class FilePreferences : IPreferences
{
    private readonly string _file;
    private readonly Dictionary<string, string> _values;

    public FilePreferences(string file)
    {
        _file = file;
        _values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new();
    }

    private static string Key(string key, string sharedName) => sharedName == null ? key : sharedName + "/" + key;

    public bool ContainsKey(string key, string sharedName = null) => _values.ContainsKey(Key(key, sharedName));

    public void Remove(string key, string sharedName = null)
    {
        _values.Remove(Key(key, sharedName));
        Save();
    }

    public void Clear(string sharedName = null)
    {
        foreach (var key in _values.Keys.Where(k => sharedName == null ? !k.Contains('/') : k.StartsWith(sharedName + "/")).ToList())
            _values.Remove(key);
        Save();
    }

    /// <summary>
    /// Any type is stored as JSON, where MAUI's Preferences accept only simple types such as
    /// string, int, bool and DateTime and throw NotSupportedException for others.
    /// </summary>
    public void Set<T>(string key, T value, string sharedName = null)
    {
        if (value == null)
            _values.Remove(Key(key, sharedName));
        else
            _values[Key(key, sharedName)] = JsonConvert.SerializeObject(value);
        Save();
    }

    public T Get<T>(string key, T defaultValue, string sharedName = null) =>
        _values.TryGetValue(Key(key, sharedName), out var json) ? JsonConvert.DeserializeObject<T>(json) : defaultValue;

    private void Save() => File.WriteAllText(_file, JsonConvert.SerializeObject(_values, Formatting.Indented));
}

/// <summary>Cache and app-data folders of the device's own; the app package is this program's folder.</summary>
class DeviceFileSystem : IFileSystem
{
    public DeviceFileSystem(string deviceFolder)
    {
        CacheDirectory = Directory.CreateDirectory(Path.Combine(deviceFolder, "cache")).FullName;
        AppDataDirectory = Directory.CreateDirectory(Path.Combine(deviceFolder, "data")).FullName;
    }

    public string CacheDirectory { get; }
    public string AppDataDirectory { get; }

    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

class AndroidDeviceInfo : IDeviceInfo
{
    public string Model => "Stand-in";
    public string Manufacturer => "Stand-in";
    public string Name => "Phone stand-in";
    public string VersionString => "14";
    public Version Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;
}

class PhoneAppInfo : IAppInfo
{
    public string PackageName => "se.talnetro.tycktill";
    public string Name => "TyckTill";
    public string VersionString => "2.3";
    public Version Version => new(2, 3);
    public string BuildString => "45";
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    /// <summary>
    /// Does nothing, where MAUI opens the app's page in the system settings.
    /// </summary>
    public void ShowSettingsUI()
    {
    }
}

class PhoneDisplay : IDeviceDisplay
{
    /// <summary>
    /// Only stored, where MAUI keeps the screen awake; MainDisplayInfoChanged is never raised,
    /// unlike MAUI on rotation.
    /// </summary>
    public bool KeepScreenOn { get; set; }
    public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
}

class PrintingScreenReader : ISemanticScreenReader
{
    private readonly TextWriter _output;

    public PrintingScreenReader(TextWriter output) => _output = output;

    /// <summary>
    /// Writes to the output, where MAUI passes the text to the platform's screen reader.
    /// </summary>
    public void Announce(string text) => _output.WriteLine("announce: " + text);
}

/// <summary>Picking and capturing both hand out the gallery folder's next picture, in name order, from the first again after the last.</summary>
class GalleryPicker : IMediaPicker
{
    private readonly string _galleryFolder;
    private int _next;

    public GalleryPicker(string galleryFolder) => _galleryFolder = galleryFolder;

    public bool IsCaptureSupported => true;

    public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null)
    {
        var pictures = Directory.Exists(_galleryFolder) ? Directory.GetFiles(_galleryFolder).Order().ToArray() : Array.Empty<string>();
        return Task.FromResult(pictures.Length == 0 ? null : new FileResult(pictures[_next++ % pictures.Length]));
    }

    /// <summary>
    /// Returns the gallery's next picture rather than opening a camera.
    /// </summary>
    public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => PickPhotoAsync(options);

    public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) => throw new NotSupportedException();
    public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => throw new NotSupportedException();
    public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => throw new NotSupportedException();
    public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => throw new NotSupportedException();
}

/// <summary>The sizes in points that XAML's named font sizes stand for on an Android phone.</summary>
class NamedFontSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small => 14,
        NamedSize.Medium => 17,
        NamedSize.Large => 22,
        NamedSize.Title => 24,
        NamedSize.Caption => 12,
        _ => 16,
    };
}
