// Phone stand-in: does the platform's part of starting and running the app, and no more. It starts the app
// through MauiProgram.CreateMauiApp() on a single UI thread, gives the window and each shown page a handler
// that does nothing but hand on a MauiContext, holds alerts and action sheets until they are answered, and
// shows the app as a text screen that takes touch commands (see Command).
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using TyckTill.CustomControls;
using Map = Microsoft.Maui.Controls.Maps.Map;

namespace PhoneStandIn;

public class Phone
{
    private static readonly TimeSpan SettleTimeout = TimeSpan.FromSeconds(20);
    private readonly UiThread _uiThread;

    private readonly StringWriter _log = new();
    private readonly TextWriter _output;
    private readonly List<object> _dialogs = new();
    private IServiceProvider _services;
    private Window _window;

    public Phone(string deviceFolder, string galleryFolder, Location position = null)
    {
        _output = TextWriter.Synchronized(_log);
        _uiThread = new UiThread(_output);
        DispatcherProvider.SetCurrent(_uiThread);

        Device.Install(deviceFolder, galleryFolder, position, _output);
    }

    /// <summary>Starts the app as a platform does, and returns the first screen.</summary>
    public string Start()
    {
        _uiThread.Run(() =>
        {
            var mauiApp = TyckTill.MauiProgram.CreateMauiApp();
            _services = new PlatformServices(mauiApp.Services, this);
            var application = mauiApp.Services.GetRequiredService<IApplication>();
            _window = (Window)application.CreateWindow(null);
            Attach(_window, new WindowHandler());
            var alertManager = typeof(Window).GetProperty("AlertManager", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(_window)!;
            alertManager.GetType().GetMethod("Subscribe")!.Invoke(alertManager, null);
        });
        return Settle();
    }

    /// <summary>
    /// Runs one command and returns what the app printed meanwhile, then the shown page. Commands: tap TEXT,
    /// type PLACEHOLDER = TEXT, back, answer BUTTON, tapmap LAT LNG, tappin LAT LNG, scan TEXT, screen.
    /// </summary>
    public string Command(string line)
    {
        var words = line.Trim().Split(' ', 2);
        var argument = words.Length > 1 ? words[1].Trim() : string.Empty;
        _uiThread.Run(() =>
        {
            var done = words[0] switch
            {
                "tap" => Tap(argument),
                "type" => Type(argument),
                "back" => Back(),
                "answer" => Answer(argument),
                "tapmap" => TapMap(argument),
                "tappin" => TapPin(argument),
                "scan" => Scan(argument),
                "screen" => true,
                _ => false,
            };
            if (!done)
                _output.WriteLine($"nothing fits: {line.Trim()}");
        });
        return Settle();
    }

    /// <summary>Runs code of the app's on the UI thread, as a platform event would, and returns what it printed, then the shown page.</summary>
    public string Command(Action action)
    {
        _uiThread.Run(action);
        return Settle();
    }

    private string Settle()
    {
        var deadline = DateTime.UtcNow + SettleTimeout;
        var quiet = 0;
        while (quiet < 5 && DateTime.UtcNow < deadline)
        {
            Thread.Sleep(20);
            _uiThread.Run(GiveHandlers);
            Thread.Sleep(10);
            quiet = _uiThread.IsIdle(waiting: _dialogs.Count > 0) ? quiet + 1 : 0;
        }

        var screen = new StringBuilder();
        _uiThread.Send(_ => Print(screen), null);
        lock (_output)
        {
            var text = _log + screen.ToString();
            _log.GetStringBuilder().Clear();
            return text;
        }
    }

    // -- Handlers --------------------------------------------------------------------------------------------

    private class WindowHandler : ElementHandler<IWindow, object>
    {
        /// <summary>
        /// Both maps are empty and the platform object is a plain object, so no window or page
        /// property reaches any native control. A platform's handlers map properties such as the
        /// title and content onto a native window or view.
        /// </summary>
        public WindowHandler() : base(new PropertyMapper<IWindow, WindowHandler>()) { }
        protected override object CreatePlatformElement() => new();
    }

    private class PageHandler : ViewHandler<IView, object>
    {
        /// <summary>
        /// Only pages get a handler here, through GiveHandlers. On a platform, the page's content
        /// and each view in it get handlers of their own.
        /// </summary>
        public PageHandler() : base(new PropertyMapper<IView, PageHandler>()) { }
        protected override object CreatePlatformView() => new();
    }

    private void Attach(IElement element, IElementHandler handler)
    {
        handler.SetMauiContext(new MauiContext(_services));
        element.Handler = handler;
    }

    private void GiveHandlers()
    {
        if (_window?.Page is not Shell shell)
            return;

        // A platform's shell renderer makes the shown section's page from its template.
        if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
            content.GetOrCreateContent();

        foreach (var page in new Page[] { shell, shell.CurrentPage }.Concat(shell.Navigation.NavigationStack).Where(p => p is { Handler: null }))
            Attach(page, new PageHandler());
    }

    /// <summary>The app's services, and the alert and action sheet hooks that a platform provides.</summary>
    private class PlatformServices : IKeyedServiceProvider
    {
        private readonly IServiceProvider _services;
        private readonly Dictionary<object, object> _keyed;

        public PlatformServices(IServiceProvider services, Phone phone)
        {
            _services = services;
            _keyed = new Dictionary<object, object>
            {
                ["Microsoft.Maui.Controls.DisplayAlert"] = new Func<Page, AlertArguments, Task<bool>>((_, alert) => phone.Open(alert, alert.Result)),
                ["Microsoft.Maui.Controls.DisplayActionSheet"] = new Func<Page, ActionSheetArguments, Task<string>>((_, sheet) => phone.Open(sheet, sheet.Result)),
            };
        }

        public object GetService(Type serviceType) => _services.GetService(serviceType);

        public object GetKeyedService(Type serviceType, object serviceKey) =>
            serviceKey != null && _keyed.TryGetValue(serviceKey, out var service) && serviceType.IsInstanceOfType(service)
                ? service
                : ((IKeyedServiceProvider)_services).GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service for {serviceType}");
    }

    private Task<T> Open<T>(object dialog, TaskCompletionSource<T> result)
    {
        _dialogs.Add(dialog);
        return result.Task;
    }

    // -- Commands --------------------------------------------------------------------------------------------

    private bool Tap(string text)
    {
        var page = CurrentPage;
        var toolbarItem = page.ToolbarItems.FirstOrDefault(t => IconKey(t.IconImageSource) == text);
        if (toolbarItem != null)
        {
            ((IMenuItemController)toolbarItem).Activate();
            return true;
        }

        foreach (var (element, kind, shownText, _) in Visible(page))
        {
            if (shownText != text || kind is "label" or "group")
                continue;
            if (element is VisualElement { IsEnabled: false })
            {
                _output.WriteLine($"disabled: {text}");
                return true;
            }

            switch (element)
            {
                case Button button:
                    // Only the command and Clicked are raised here. A touch on a device also
                    // raises Pressed and Released around Clicked.
                    button.SendClicked();
                    return true;
                case ImageButton imageButton:
                    ((IButton)imageButton).Clicked();
                    return true;
                case TyckTill.Views.Components.BlinkingCell cell:
                    var recognizer = Descendants(cell).OfType<View>().SelectMany(v => v.GestureRecognizers).OfType<TapGestureRecognizer>().First();
                    typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!
                        .Invoke(recognizer, new object[] { cell, new Func<IElement, Point?>(_ => null) });
                    return true;
                case TyckTill.Views.Components.ToggleCell toggle:
                    var toggleSwitch = Descendants(toggle).OfType<Switch>().First();
                    toggleSwitch.IsToggled = !toggleSwitch.IsToggled;
                    return true;
                case CollectionView list:
                    list.SelectedItem = Items(list).First(i => Texts(i.Content).FirstOrDefault() == text).Item;
                    return true;
            }
        }
        return false;
    }

    private bool Type(string argument)
    {
        // "type PLACEHOLDER = TEXT"; "type PLACEHOLDER =" empties the field.
        var parts = Regex.Match(argument, "^(.+?) =(?: (.*))?$");
        var input = Visible(CurrentPage).Select(v => v.Element).OfType<InputView>().FirstOrDefault(i => parts.Success && i.Placeholder == parts.Groups[1].Value);
        if (input == null)
            return false;

        ((IView)input).IsFocused = true;
        // The whole text is set in one step, with focus given just before and taken just after. A
        // device keyboard changes Text once per keystroke, so TextChanged fires once here where a
        // device would fire it several times.
        input.Text = parts.Groups[2].Value;
        ((IView)input).IsFocused = false;
        return true;
    }

    private bool Back()
    {
        Shell.Current.SendBackButtonPressed();
        return true;
    }

    private bool Answer(string button)
    {
        switch (_dialogs.FirstOrDefault())
        {
            case AlertArguments alert when button == alert.Accept || button == alert.Cancel:
                _dialogs.RemoveAt(0);
                alert.SetResult(button == alert.Accept);
                return true;
            case ActionSheetArguments sheet when sheet.Buttons.Append(sheet.Cancel).Append(sheet.Destruction).Contains(button):
                _dialogs.RemoveAt(0);
                sheet.SetResult(button);
                return true;
            default:
                return false;
        }
    }

    private bool TapMap(string argument)
    {
        var location = ParseLocation(argument);
        var map = Visible(CurrentPage).Select(v => v.Element).OfType<Map>().FirstOrDefault();
        if (map == null || location == null)
            return false;

        map.SendMapClicked(location);
        return true;
    }

    /// <summary>Taps the shown pin at LAT LNG as the Android map handler reports a marker click: through CustomMap.AwaitableMarkerClick.</summary>
    private bool TapPin(string argument)
    {
        var location = ParseLocation(argument);
        var map = Visible(CurrentPage).Select(v => v.Element).OfType<CustomMap>().FirstOrDefault();
        var pin = map?.Pins.OfType<CustomPin>().FirstOrDefault(p => location != null &&
            Math.Abs(p.Location.Latitude - location.Latitude) < 0.00005 && Math.Abs(p.Location.Longitude - location.Longitude) < 0.00005);
        if (pin == null || map.AwaitableMarkerClick == null)
            return false;

        async void Click() => await map.AwaitableMarkerClick(map, new MarkerClickEventArgs(pin));
        Click();
        return true;
    }

    private bool Scan(string text) =>
        Descendants(CurrentPage).OfType<Camera.MAUI.CameraView>().Any(camera => camera.SendBarcodeDetected(text));

    /// <summary>"LAT LNG" or "LAT,LNG", or null.</summary>
    public static Location ParseLocation(string text)
    {
        var numbers = text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        var culture = System.Globalization.CultureInfo.InvariantCulture;
        return numbers.Length == 2 && double.TryParse(numbers[0], culture, out var latitude) && double.TryParse(numbers[1], culture, out var longitude)
            ? new Location(latitude, longitude)
            : null;
    }

    // -- Screen ----------------------------------------------------------------------------------------------

    private static Page CurrentPage => Shell.Current.CurrentPage;

    private void Print(StringBuilder screen)
    {
        var page = CurrentPage;
        screen.AppendLine($"== {(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title)} ==");
        foreach (var item in page.ToolbarItems)
            screen.AppendLine($"button: {IconKey(item.IconImageSource)}{(item.IsEnabled ? "" : " [disabled]")}");

        foreach (var shown in Visible(page))
            screen.AppendLine($"{shown.Kind}: {shown.Text}{shown.Extra}{(shown.Element is VisualElement { IsEnabled: false } ? " [disabled]" : "")}");

        foreach (var dialog in _dialogs.Take(1))
        {
            if (dialog is AlertArguments alert)
                screen.AppendLine($"alert: {alert.Title} | {alert.Message} | {string.Join(", ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}");
            else if (dialog is ActionSheetArguments sheet)
                screen.AppendLine($"sheet: {sheet.Title} | {string.Join(", ", sheet.Buttons.Append(sheet.Destruction).Append(sheet.Cancel).Where(b => b != null))}");
        }
    }

    /// <summary>The visible elements of the page in order: what each is, its text (which tap finds it by) and the rest of its line.</summary>
    private static IEnumerable<(Element Element, string Kind, string Text, string Extra)> Visible(Element root)
    {
        foreach (var child in ((IVisualTreeElement)root).GetVisualChildren().OfType<Element>())
        {
            if (child is VisualElement { IsVisible: false })
                continue;

            switch (child)
            {
                case TyckTill.Views.Components.BlinkingCell cell:
                    yield return (cell, "row", cell.Text, (string.IsNullOrEmpty(cell.Detail) ? "" : $" | {cell.Detail}") + (cell.IsMandatory ? " *" : ""));
                    break;
                case TyckTill.Views.Components.ToggleCell toggle:
                    yield return (toggle, "switch", toggle.Text, Descendants(toggle).OfType<Switch>().First().IsToggled ? " on" : " off");
                    break;
                case Label label when !string.IsNullOrEmpty(label.Text ?? label.FormattedText?.ToString()):
                    yield return (label, "label", label.Text ?? label.FormattedText.ToString(), "");
                    break;
                case Button button:
                    yield return (button, "button", IconKey(button.Text) ?? button.Text, "");
                    break;
                case ImageButton imageButton:
                    yield return (imageButton, "button", IconKey(imageButton.Source), "");
                    break;
                case Image image when image.Source != null:
                    yield return (image, "image", IconKey(image.Source), "");
                    break;
                case InputView input:
                    yield return (input, $"entry \"{input.Placeholder}\"", input.Text, "");
                    break;
                case Map map:
                    yield return (map, "map", string.Join("; ", map.Pins.Select(p => $"{p.Label} ({p.Location.Latitude:0.####}, {p.Location.Longitude:0.####})")), "");
                    break;
                case WebView web:
                    yield return (web, "web", PageText((web.Source as HtmlWebViewSource)?.Html), "");
                    break;
                case ItemsView list:
                    var items = Items(list).ToList();
                    foreach (var item in items)
                    {
                        if (item.Group != null)
                            yield return (root, "group", item.Group.ToString(), "");
                        if (list is CarouselView)
                            foreach (var shown in Visible(item.Content))
                                yield return shown;
                        else
                            yield return (list, "item", Texts(item.Content).FirstOrDefault(), string.Concat(Texts(item.Content).Skip(1).Select(t => " | " + t)));
                    }
                    if (items.Count == 0 && list.EmptyView is string empty)
                        yield return (list, "label", empty, "");
                    else if (items.Count == 0 && list.EmptyViewTemplate?.CreateContent() is View emptyView)
                        foreach (var shown in Visible(emptyView))
                            yield return shown;
                    break;
                default:
                    foreach (var shown in Visible(child))
                        yield return shown;
                    break;
            }
        }
    }

    /// <summary>A list's items as its template shows them; in a grouped list, Group is set on each group's first item.</summary>
    private static IEnumerable<(object Item, View Content, object Group)> Items(ItemsView list)
    {
        var template = list.ItemTemplate;
        foreach (var entry in list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
        {
            var group = list is GroupableItemsView { IsGrouped: true } ? entry : null;
            var first = true;
            foreach (var item in group is System.Collections.IEnumerable members ? members.Cast<object>() : new[] { entry })
            {
                var content = (View)template.CreateContent();
                content.BindingContext = item;
                yield return (item, content, first ? group?.GetType().GetProperty("Key")?.GetValue(group) : null);
                first = false;
            }
        }
    }

    private static IEnumerable<string> Texts(View content) =>
        Descendants(content).OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t));

    private static IEnumerable<Element> Descendants(Element root) =>
        ((IVisualTreeElement)root).GetVisualChildren().OfType<Element>().SelectMany(c => Descendants(c).Prepend(c));

    /// <summary>The App.xaml key of an icon glyph, a picture's file, or else the text itself.</summary>
    private static string IconKey(object source)
    {
        var glyph = source switch
        {
            FontImageSource font => font.Glyph,
            FileImageSource file => file.File,
            string text => text,
            _ => source?.ToString(),
        };
        var key = Application.Current?.Resources.FirstOrDefault(r => r.Value is string value && value == glyph).Key;
        return key ?? (source is string ? null : glyph);
    }

    private static string PageText(string html)
    {
        if (html == null)
            return string.Empty;
        var text = Regex.Replace(html, "<(style|head)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        text = Regex.Replace(text, "<[^>]+>", " ");
        return Regex.Replace(WebUtility.HtmlDecode(text), "\\s+", " ").Trim();
    }
}
