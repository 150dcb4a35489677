/*
 * Backs the start page. On creation it wipes local storage and stored files, then loads app
 * settings in the background, which decide whether access is allowed and whether a notice is
 * shown. The login command checks that the server is reachable before navigating to HomePage, and
 * it shows an alert on failure.
 */
using TyckTill.Helpers;
using TyckTill.Models;
using TyckTill.Services;

namespace TyckTill.ViewModels;
    
public class LoginViewModel : BaseViewModel
{
    private readonly IMeapService _meapService;
    private readonly ICategoryService _categoryService;
    private readonly ICitizenWordService _citizenWordService;
    private readonly ILocalStorage _localStorage;

    private AppSettings _appSettings;

    public AppSettings AppSettings
    {
        get => _appSettings;
        // The three derived properties read from AppSettings, so each one is notified along with
        // it.
        set
        {
            _appSettings = value;
            OnPropertyChanged(nameof(AppSettings));
            OnPropertyChanged(nameof(TyckTillEnabled));
            OnPropertyChanged(nameof(TyckTillNotificationAvailable));
            OnPropertyChanged(nameof(TyckTillNotificationMessage));
        }
    }

    /// <summary>
    /// Defaults apply while AppSettings is null: access is allowed, no message is flagged and the
    /// text is empty.
    /// </summary>
    public bool TyckTillEnabled => AppSettings?.HasAccess ?? true;
    public bool TyckTillNotificationAvailable => AppSettings?.HasMessage ?? false;
    public string TyckTillNotificationMessage => AppSettings?.Message ?? string.Empty;
    /// <summary>
    /// Puts the word Version before the version string and the build string, which are joined by a
    /// dot.
    /// </summary>
    public string AppVersionInfo => $"Version {AppInfo.Current.VersionString}.{AppInfo.Current.BuildString}";

    public Command LoginCommand { get; }

    public LoginViewModel(IMeapService meapService, ICategoryService categoryService, ICitizenWordService citizenWordService, ILocalStorage localStorage)
        : base(PageType.HelpPage_Start)
    {
        _meapService = meapService;
        _categoryService = categoryService;
        _citizenWordService = citizenWordService;
        _localStorage = localStorage;

        // Each new instance starts from empty storage with no cached files.
        _localStorage.Clear();
        _localStorage.ClearFiles();

        // Not awaited: the page is shown at once and follows the settings when they arrive; until
        // then, or when they can't be had, access is allowed and no message is shown.
        GetSettings();

        // Disabled while busy; OnLoginClicked re-checks this after each change to IsBusy.
        LoginCommand = new Command(OnLoginClicked, () => !IsBusy);
    }

    private async Task GetSettings()
    {
        AppSettings = await _meapService.GetAppSettings(AppInfo.Current.VersionString);
    }

    private async void OnLoginClicked()
    {
        try
        {
            IsBusy = true;
            LoginCommand.ChangeCanExecute();

            // An unreachable server keeps the user on this page, while an exception shows the
            // general error alert instead.
            if ((await _meapService.GetIsServerAlive()) == false)
            {
                IsBusy = false;
                await Shell.Current.DisplayAlert("Fel", "Appen kommer just nu inte åt de bakomliggande systemen, vänligen försök igen senare", "Ok");
                return;
            }

            await Shell.Current.GoToAsync($"{nameof(HomePage)}");
        }
        catch (Exception e)
        {
            await Shell.Current.DisplayAlert("Fel", "Vi har för tillfället tekniska problem, testa igen senare.", "Ok");
        }
        finally
        {
            IsBusy = false;
            LoginCommand.ChangeCanExecute();
        }
    }

    public void CleanDirty()
    {
        // Storage is wiped only when it reports itself as dirty.
        if (_localStorage.IsDirty())
        {
            _localStorage.Clear();
            _localStorage.ClearFiles();
        }
    }

}
