/*
 * Supplies change notification and back navigation for view models. Setters call SetProperty,
 * which stores a new value and raises PropertyChanged only when the value differs, so bindings
 * refresh. The constructor wires HelpCommand to the help route for the given page type and
 * BackCommand to GoBack. When IsDirty is set, GoBack asks the user and then calls one of two
 * overridable exits.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using Microsoft.Maui.Controls;

using Newtonsoft.Json;

using TyckTill.Helpers;
using TyckTill.Views;
namespace TyckTill.ViewModels;

public class BaseViewModel : INotifyPropertyChanged
{
    private string _title = string.Empty;
    private bool _isBusy;
    public event PropertyChangedEventHandler? PropertyChanged;

    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    /// <summary>
    /// Plain auto-property: setting it raises no PropertyChanged and only steers the branch GoBack
    /// takes.
    /// </summary>
    public bool IsDirty { get; set; } = false;

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public BaseViewModel(PageType pageType)
    {
        HelpCommand = new Command(() => Shell.Current.GoToAsync($"{nameof(HelpPage)}?pageType={pageType}"));

        BackCommand = new Command(GoBack);
    }

    public Command BackCommand { get; set; }

    public Command HelpCommand { get; set; }

    /// <summary>
    /// Returns false and raises nothing when the new value equals the stored one; otherwise
    /// onChanged runs before the event, so handlers already see its effects.
    /// </summary>
    protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action? onChanged = null)
    {
        if (EqualityComparer<T>.Default.Equals(backingStore, value))
        {
            return false;
        }

        backingStore = value;
        onChanged?.Invoke();
        OnPropertyChanged(propertyName);
        return true;
    }

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Both exits by default only pop one Shell level; overrides add the saving or discarding work.
    /// </summary>
    protected virtual async void GoBackWithSaving()
    {
        await Shell.Current.GoToAsync("..", true);
    }

    protected virtual async void GoBackWithoutSaving()
    {
        await Shell.Current.GoToAsync("..", true);
    }

    protected virtual async void GoBack()
    {
        if (IsDirty)
        {
            var result = await Shell.Current.DisplayAlert("Osparade förändringar", "Du håller på att lämna sidan, vill du spara dina förändringar?", "Ångra förändringar", "Spara");
            // DisplayAlert returns true for its first button, so that choice leaves without
            // saving.
            if (result)
            {
                GoBackWithoutSaving();
            }
            else
            {
                GoBackWithSaving();
            }
        }
        else
        {
            await Shell.Current.GoToAsync("..", true);
        }
    }
}
