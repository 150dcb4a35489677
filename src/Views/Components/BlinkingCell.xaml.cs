/*
 * Provides a tappable row whose bindable properties push their values onto child elements defined
 * in the XAML (TextLabel, DetailLabel, BusyIndicator, isMandatoryLabel, StackLayout) and mirror
 * the text into accessibility name and help text. Property changes flow one way: a binding sets a
 * property, and its static changed-callback updates the matching child. A tap flashes the
 * StackLayout grey, executes the bound Command with CommandParameter, and then restores the
 * earlier background after a short delay.
 */
namespace TyckTill.Views.Components;

public partial class BlinkingCell : ContentView
{
    public BlinkingCell()
    {
        // This loads the XAML children that every changed-callback dereferences, so those
        // callbacks depend on it having run first.
        InitializeComponent();
    }

    #region Properties

    /// <summary>
    /// AutomationId is redeclared so that a new value is copied onto TextLabel rather than staying
    /// on the whole view.
    /// </summary>
    public static readonly BindableProperty AutomationIdProperty =
        BindableProperty.Create(nameof(AutomationId),
                                typeof(string),
                                typeof(BlinkingCell),
                                null,
                                BindingMode.OneWay,
                                propertyChanged: OnAutomationIdChanged);

    /// <summary>
    /// The marker's visibility tracks the value directly. Because the default false fires no
    /// callback, its initial visibility comes from the XAML.
    /// </summary>
    public static readonly BindableProperty IsMandatoryProperty =
        BindableProperty.Create(nameof(IsMandatory),
                                typeof(bool),
                                typeof(BlinkingCell),
                                false,
                                BindingMode.OneWay,
                                propertyChanged: (obj, old, newV) =>
                                    ((BlinkingCell)obj).isMandatoryLabel.IsVisible = ((bool)newV));

    /// <summary>
    /// DisabledText and Detail both write DetailLabel and the same help text, so whichever was set
    /// last is what shows.
    /// </summary>
    public static readonly BindableProperty DisabledTextProperty =
        BindableProperty.Create("DisabledText",
                                typeof(string),
                                typeof(BlinkingCell),
                                string.Empty,
                                BindingMode.OneWay,
                                propertyChanged: OnDisabledTextChanged);

    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command),
                                typeof(Command),
                                typeof(BlinkingCell),
                                null);

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter),
                                typeof(string),
                                typeof(BlinkingCell),
                                null);

    public static readonly BindableProperty IsBusyProperty =
        BindableProperty.Create(nameof(IsBusy),
                                typeof(bool),
                                typeof(BlinkingCell),
                                false,
                                BindingMode.OneWay,
                                propertyChanged: OnBusyChanged);

    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text),
                                typeof(string),
                                typeof(Label),
                                null,
                                BindingMode.OneWay,
                                propertyChanged: OnTextChanged);

    public static readonly BindableProperty DetailProperty =
        BindableProperty.Create(nameof(Detail),
                                typeof(string),
                                typeof(Label),
                                null,
                                BindingMode.OneWay,
                                propertyChanged: OnDetailChanged);

    public bool IsMandatory
    {
        get => (bool)GetValue(IsMandatoryProperty);
        set => SetValue(IsMandatoryProperty, value);
    }

    public string DisabledText
    {
        get => (string)GetValue(DisabledTextProperty);
        set => SetValue(DisabledTextProperty, value);
    }

    public object AutomationId
    {
        get => GetValue(AutomationIdProperty);
        set => SetValue(AutomationIdProperty, value);
    }

    public object Command
    {
        get => GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public bool IsBusy
    {
        get => (bool)GetValue(IsBusyProperty);
        set => SetValue(IsBusyProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string Detail
    {
        get => (string)GetValue(DetailProperty);
        set => SetValue(DetailProperty, value);
    }

    #endregion Properties

    #region OnChanged

    static void OnAutomationIdChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var blink = (BlinkingCell)bindable;
        blink.TextLabel.AutomationId = (string)newValue;
    }

    static void OnBusyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var blink = (BlinkingCell)bindable;
        var isBusy = (bool)newValue;
        // This only starts or stops the indicator's animation. Its visibility is left to the XAML.
        blink.BusyIndicator.IsRunning = isBusy;
    }

    static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var blink = (BlinkingCell)bindable;
        var value = (string)newValue;
        blink.TextLabel.Text = value;
        // The row's accessible name follows the visible text, so a screen reader announces the
        // same words that are shown.
        AutomationProperties.SetName(blink.StackLayout, value);
    }

    static void OnDisabledTextChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var blink = (BlinkingCell)bindable;
        var value = (string)newValue;
        blink.DetailLabel.Text = value;
        AutomationProperties.SetHelpText(blink.StackLayout, value);
    }

    /// <summary>
    /// This has the same effect as OnDisabledTextChanged, except that any exception from the cast
    /// or the child updates is caught and discarded, which leaves the previous text in place.
    /// </summary>
    static void OnDetailChanged(BindableObject bindable, object oldValue, object newValue)
    {
        try
        {
            var blink = (BlinkingCell)bindable;
            var value = (string)newValue;
            blink.DetailLabel.Text = value;
            AutomationProperties.SetHelpText(blink.StackLayout, value);
        }
        catch (Exception)
        {
        }
    }

    #endregion OnChanged

    #region Methods

    /// <summary>
    /// Gives visual feedback around the command. The grey is queued on the dispatcher, the command
    /// runs synchronously in between, and a second queued action puts the old background back.
    /// </summary>
    void RunCommandWithGreyBackground()
    {
        // The background is captured before grey is queued, so the restore returns the prior brush
        // rather than grey.
        var oldBackground = StackLayout.Background;
        StackLayout.Dispatcher.Dispatch(() => StackLayout.Background = Colors.Grey);
        ((Command)Command).Execute(CommandParameter);
        StackLayout.Dispatcher.Dispatch(async () =>
        {
            // The grey stays visible for about 200 ms after the restore action starts, even when
            // the command finishes instantly.
            await Task.Delay(200);
            StackLayout.Background = oldBackground;
        });
    }

    void OnTapped(object sender, TappedEventArgs e)
    {
        // Every tap runs the command and the flash. IsBusy is not consulted here.
        RunCommandWithGreyBackground();
    }

    #endregion
}
