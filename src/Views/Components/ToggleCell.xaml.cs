/*
 * Builds a reusable row from a text label, a switch and a busy indicator. Each bindable property's
 * change callback pushes the new value into a child control: Text goes to the label and the row's
 * accessible name, AutomationId to the label, IsBusy to the indicator and Active to the switch.
 * When the switch is toggled, the bound Command runs only if the switch now disagrees with Active.
 * This check lets the row tell switch flips that still need handling apart from flips caused by
 * setting Active.
 */
using System.Diagnostics.CodeAnalysis;

using Microsoft.Maui.Controls.Shapes;
using TyckTill.Views;
namespace TyckTill.Views.Components;

public partial class ToggleCell : ContentView
{
    public static readonly BindableProperty AutomationIdProperty =
        BindableProperty.Create(
            nameof(AutomationId),
            typeof(string),
            typeof(ToggleCell),
            propertyChanged: OnAutomationIdChanged);

    /// <summary>
    /// Defaults to false, so the indicator starts stopped until a binding sets it.
    /// </summary>
    public static readonly BindableProperty IsBusyProperty =
        BindableProperty.Create(
            nameof(IsBusy),
            typeof(bool),
            typeof(ToggleCell),
            false,
            propertyChanged: OnBusyChanged);

    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(
            nameof(Text),
            typeof(string),
            typeof(Label),
            propertyChanged: OnTextChanged);

    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(
            nameof(Command),
            typeof(Command),
            typeof(ToggleCell));

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(
          nameof(CommandParameter),
          typeof(string),
          typeof(BlinkingCell));
    public static readonly BindableProperty ActiveProperty =
       BindableProperty.Create(
           nameof(Active),
           typeof(bool),
           typeof(Switch),
           propertyChanged: OnActiveChanged);

    public ToggleCell()
    {
        InitializeComponent();
    }

    static void OnAutomationIdChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((ToggleCell)bindable).TextLabel.AutomationId = (string)newValue;
    }

    public object AutomationId
    {
        get => GetValue(AutomationIdProperty);
        set => SetValue(AutomationIdProperty, value);
    }

    /// <summary>
    /// The Toggled handler casts this value to Command before executing it.
    /// </summary>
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

    static void OnBusyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((ToggleCell)bindable).BusyIndicator.IsRunning = (bool)newValue;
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

    public bool Active
    {
        get => (bool)GetValue(ActiveProperty);
        set => SetValue(ActiveProperty, value);
    }

    static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var instance = (ToggleCell)bindable;
        instance.TextLabel.Text = (string)newValue;
        // Gives the whole row the same accessible name as the label's text.
        AutomationProperties.SetName(instance.StackLayout, (string)newValue);
    }

    static void OnActiveChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((ToggleCell)bindable).ActiveCheckbox.IsToggled = (bool)newValue;
    }

    /// <summary>
    /// Runs the bound Command, if one is bound yet, with the Switch itself as the argument. Toggled
    /// also fires when Active changes IsToggled from code or a binding; the switch then already
    /// agrees with Active, and the command is not run.
    /// </summary>
    private void ActiveCheckbox_Toggled(object sender, ToggledEventArgs e)
    {
        // Example: Active is false and the switch is flipped on, so e.Value is true, differs from
        // Active, and the command runs with the Switch as its argument. This handler does not
        // write Active, so Active keeps its old value until something else sets it.
        if (e.Value != Active)
            ((Command)Command)?.Execute(sender);
    }
}
