/*
 * Backs a place-picking page with a map: it starts the map at a stored address, the device
 * position or a fixed central point, loads map features for the stored citizen word, and turns
 * typed text, chosen suggestions, a tapped position or the device location into CaseLocation. The
 * map view is driven through the MapRefresh, UserLocationRequest and InvalidPositionSet events,
 * while Region carries the span to show. Saving writes CaseLocation to local storage and passes it
 * back as JSON to the previous page. Tapping a feature loads its details, and an issue can be
 * followed by email, with followed ids kept in local storage.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using TyckTill.Helpers;
using TyckTill.Models;
using TyckTill.Services;

namespace TyckTill.ViewModels;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Maps;

public class LocationViewModel : BaseViewModel
{
    private readonly ILocationService _locationService;
    private readonly ILocalStorage _localStorage;
    private readonly IMeapService _meapService;

    private CitizenWord _citizenWord;
    /// <summary>
    /// Ids of issues followed on this device; read once from local storage as a JSON list in the
    /// constructor and written back whole each time FollowIssue adds one.
    /// </summary>
    private readonly List<string> _followedIssues;

    private string _atgard;
    private GeoPlace _caseLocation;
    private string _emailAddress;
    private string _inkommen;
    private bool _isIssueFollowed;
    private bool _isLocationAvailable;
    private bool _issueCanBeFollowed;
    private string _issueId;
    private string _kommentar;
    private ObservableCollection<PlaceSuggestion> _placeSuggestions;
    private string _query;
    private MapSpan _region;
    private PlaceSuggestion _selectedPlaceSuggestion;
    private string _status;
    private ObservableCollection<TinyMapFeature> _tinyMapFeatures;

    /// <summary>
    /// Supplies the token for the device position request in Initialize; a new source is made on
    /// each call.
    /// </summary>
    private CancellationTokenSource _cancelTokenSource;
    public Command GetLocationCommand { get; set; }
    public Command SaveCommand { get; set; }
    public Command FollowCommand { get; set; }

    public MapSpan Region
    {
        get => _region;
        set => SetProperty(ref _region, value);
    }

    /// <summary>
    /// Tells the Query setter whether a change came from typing; code that sets Query itself clears
    /// this first so that no search is started.
    /// </summary>
    public bool IsSearchFocused { get; set; }

    public bool IsLocationAvailable
    {
        get => _isLocationAvailable;
        set
        {
            SetProperty(ref _isLocationAvailable, value);
            // GetLocationCommand can run only while a position is available, so its state is
            // re-checked on every change.
            GetLocationCommand.ChangeCanExecute();
        }
    }

    public event EventHandler InvalidPositionSet;

    public string Query
    {
        get => _query;
        set
        {
            // Suggestions are looked up only for text typed into the focused search field.
            if (IsSearchFocused)
            {
                OnSearchQueryChanged(_query, value);
            }
            SetProperty(ref _query, value);
        }
    }

    public event EventHandler<bool> MapRefresh;

    public string EmailAddress
    {
        get => _emailAddress;
        set
        {
            SetProperty(ref _emailAddress, value);
            // FollowCommand is enabled only for an address EmailUtil accepts, so each change
            // re-checks it.
            FollowCommand.ChangeCanExecute();
        }
    }

    public string IssueId
    {
        get => _issueId;
        set => SetProperty(ref _issueId, value);
    }

    public string Atgard
    {
        get => _atgard;
        set => SetProperty(ref _atgard, value);
    }

    public string Status
    {
        get => _status;
        set => SetProperty(ref _status, value);
    }

    public bool IsIssueFollowed
    {
        get => _isIssueFollowed;
        set
        {
            SetProperty(ref _isIssueFollowed, value);
            // Raised by hand because ShowFollowIssuePanel is computed and has no setter of its own
            // to notify.
            OnPropertyChanged(nameof(ShowFollowIssuePanel));
        }
    }

    public bool IssueCanBeFollowed
    {
        get => _issueCanBeFollowed;
        set
        {
            SetProperty(ref _issueCanBeFollowed, value);
            OnPropertyChanged(nameof(ShowFollowIssuePanel));
        }
    }

    /// <summary>
    /// Shown only for an issue that can still be followed and isn't followed yet; a status of
    /// "Klar" or a successful follow hides it.
    /// </summary>
    public bool ShowFollowIssuePanel => IssueCanBeFollowed && !IsIssueFollowed;

    public string Inkommen
    {
        get => _inkommen;
        set => SetProperty(ref _inkommen, value);
    }

    public string Kommentar
    {
        get => _kommentar;
        set => SetProperty(ref _kommentar, value);
    }


    public GeoPlace CaseLocation
    {
        get => _caseLocation;
        set
        {
            SetProperty(ref _caseLocation, value);
            // Saving needs a location, so the command and IsDirty follow whether one is set; a
            // null location disables Save.
            SaveCommand.ChangeCanExecute();
            IsDirty = CanSave();
        }
    }

    public ObservableCollection<TinyMapFeature> TinyMapFeatures
    {
        get => _tinyMapFeatures;
        set => SetProperty(ref _tinyMapFeatures, value);
    }

    public PlaceSuggestion SelectedPlaceSuggestion
    {
        get => _selectedPlaceSuggestion;
        set
        {
            // The list sets its selection to null when it drops it, for example after its items are
            // replaced; there is no place to show then.
            if (value == null)
                return;

            // Cleared before Query is set so that the place name written there starts no new
            // suggestion search.
            IsSearchFocused = false; // Hide suggestions
            Query = value.Name;
            // Not awaited: the place is looked up in the background, and CaseLocation and Region
            // are set when it returns.
            GetMapSpan(value);
            // Stored without a change notice; the list is then emptied after the choice is made.
            _selectedPlaceSuggestion = value;
            PlaceSuggestions = new ObservableCollection<PlaceSuggestion>();
        }
    }

    public ObservableCollection<PlaceSuggestion> PlaceSuggestions
    {
        get => _placeSuggestions;
        set => SetProperty(ref _placeSuggestions, value);
    }

    public event EventHandler<MapSpan> UserLocationRequest;




    public LocationViewModel(ILocationService locationService, ILocalStorage localStorage, IMeapService meapService)
        : base(PageType.HelpPage_Location)
    {
        _meapService = meapService;
        _locationService = locationService;
        _localStorage = localStorage;

        TinyMapFeatures = new ObservableCollection<TinyMapFeature>();

        Title = "Välj plats";

        // Until Initialize runs, the map shows a small span around Constants.StockholmCentral.
        Region = new MapSpan(Constants.StockholmCentral, 0.003, 0.003);

        GetLocationCommand = new Command(MoveToUserLocation, () => IsLocationAvailable);
        SaveCommand = new Command(GoBackWithSaving, CanSave);
        FollowCommand = new Command(FollowIssue, () => EmailUtil.IsValidEmailAddress(EmailAddress));

        // An empty or missing stored value leaves the list empty.
        var stored = _localStorage.GetValue<string>(StorageType.FollowedIssues);

        _followedIssues = new List<string>();
        if (!string.IsNullOrEmpty(stored))
        {
            _followedIssues = JsonConvert.DeserializeObject<List<string>>(stored);
        }
    }

    public async Task Initialize()
    {
        // Nothing is loaded when the shell's current page is of a type named HelpPage.
        if (Shell.Current.CurrentPage.GetType().Name == "HelpPage") return;

        Location currentLocation = null;
        var status = await CheckAndRequestLocationPermission();
        if (status == PermissionStatus.Granted)
        {
            try
            {
                _cancelTokenSource = new CancellationTokenSource();
                // Medium accuracy with a five-second limit; a timeout, error or null result marks
                // location as unavailable, but Initialize carries on.
                currentLocation = await Geolocation.Default.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(5)), _cancelTokenSource.Token);
                IsLocationAvailable = currentLocation != null;
            }
            catch (Exception)
            {
                IsLocationAvailable = false;
            }
        }

        // A stored address comes first, then the device position, then Constants.StockholmCentral;
        // setting CaseLocation also updates SaveCommand and IsDirty.
        CaseLocation = _localStorage.GetValue<GeoPlace>(StorageType.Address);
    
        Location currentPosition;
        if (CaseLocation != null)
        {
            Query = CaseLocation.Name;
            currentPosition = new Location(CaseLocation.Lat, CaseLocation.Lng);
        }
        else
        {
            currentPosition = currentLocation != null && IsLocationAvailable ? new Location(currentLocation.Latitude, currentLocation.Longitude) : new Location(Constants.StockholmCentral.Latitude, Constants.StockholmCentral.Longitude);
        }

        Region = new MapSpan(currentPosition, 0.003, 0.003);


        _citizenWord = _localStorage.GetValue<CitizenWord>(StorageType.CitizenWord);

        // Features are fetched for the citizen word kept in local storage.
        var features = await _locationService.GetFeaturesByCitizenWord(_citizenWord);

        // The same collection is cleared and refilled rather than replaced, so views bound to it
        // see the item changes.
        TinyMapFeatures.Clear();

        foreach (var tinyMapFeature in features)
        {
            TinyMapFeatures.Add(tinyMapFeature);
        }

        // Listeners are asked to add a custom pin only when a stored address was found.
        OnMapRefresh(CaseLocation != null);
    }

    /// <summary>
    /// Loads an issue's details by id; exceptions from the service are not caught here. When no
    /// feature is found, the previous details stay and IsBusy is left as it was.
    /// </summary>
    public async Task GetIssueInfoAsync(string issueId)
    {
        var feature = await _locationService.GetMapFeature(issueId);

        if (feature == null)
        {
            return;
        }

        IssueId = issueId;
        // Falls back to Medborgarord when Atgard is null or empty.
        Atgard = string.IsNullOrEmpty(feature.Atgard) ? feature.Medborgarord : feature.Atgard;
        Status = feature.Status;
        // The yyyy-MM-dd format drops the time of day.
        Inkommen = Convert.ToDateTime(feature.Inkommen).ToString("yyyy-MM-dd");
        Kommentar = feature.Kommentar;

        IsIssueFollowed = _followedIssues?.Contains(issueId) ?? false;
        // Issues whose status is "Klar" can't be followed.
        IssueCanBeFollowed = Status != "Klar";

        IsBusy = false;
    }

    /// <summary>
    /// Works like the id overload, but for a tapped map feature, and it also puts the given address
    /// into the search text.
    /// </summary>
    public async Task GetIssueInfoAsync(TinyMapFeature tinyMapFeature, string address)
    {
        // The fetched feature is cached on the map feature so tapping the same marker again does
        // no network call; a failed request is handled as a missing feature.
        MapFeature feature = null;
        try
        {
            feature = tinyMapFeature.CachedFeature = tinyMapFeature.CachedFeature ?? await _locationService.GetMapFeature(tinyMapFeature.Id);
        }
        catch (Exception)
        {
        }

        if (feature == null)
        {
            return;
        }

        Query = address;
        IssueId = tinyMapFeature.Id;
        Atgard = string.IsNullOrEmpty(feature.Atgard) ? feature.Medborgarord : feature.Atgard;
        Status = feature.Status;
        Inkommen = Convert.ToDateTime(feature.Inkommen).ToString("yyyy-MM-dd");
        Kommentar = feature.Kommentar;

        IsIssueFollowed = _followedIssues?.Contains(IssueId) ?? false;
        IssueCanBeFollowed = Status != "Klar";

        IsBusy = false;
    }

    /// <summary>
    /// Runs from FollowCommand and does nothing without an issue id or when the issue is already
    /// followed.
    /// </summary>
    private async void FollowIssue()
    {
        if (string.IsNullOrEmpty(IssueId) || IsIssueFollowed)
        {
            return;
        }

        IsBusy = true;

        try
        {
            // The service's answer decides the followed state; an exception leaves that state
            // unchanged and only shows an alert.
            IsIssueFollowed = await _meapService.FollowIssueAsync(IssueId, EmailAddress);

            if (IsIssueFollowed)
            {
                // The id is added once, and the whole list is saved as JSON so that it is read
                // back by the constructor next time.
                if (!_followedIssues.Contains(IssueId))
                {
                    _followedIssues.Add(IssueId);
                    var newValue = JsonConvert.SerializeObject(_followedIssues);
                    await _localStorage.SetValue(StorageType.FollowedIssues, newValue);
                }
            }
            else
            {
                await Shell.Current.DisplayAlert("Fel", "Vi har för tillfället tekniska problem, testa igen senare.", "Ok");
                // A refused follow hides the follow panel for this issue.
                IssueCanBeFollowed = false; // GUI will be updated
            }
        }
        catch
        {
            await Shell.Current.DisplayAlert("Fel", "Vi får inte kontakt med servern just nu, testa igen senare.", "Ok");
        }
        finally
        {
            IsBusy = false;
        }
    }


    private bool CanSave()
    {
        return CaseLocation != null;
    }

    protected override async void GoBackWithSaving()
    {
        // IsDirty is cleared before the location is stored and the page is left.
        IsDirty = false;

        // Initialize reads this stored value next time; the same location also goes back as JSON
        // in the caselocation query value.
        await _localStorage.SetValue(StorageType.Address, CaseLocation);

        var returnValue = JsonConvert.SerializeObject(CaseLocation);

        await Shell.Current.GoToAsync($"..?caselocation={returnValue}", true);
    }

    private async Task<PermissionStatus> CheckAndRequestLocationPermission()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

        if (status == PermissionStatus.Granted) return status;

        // iOS shows the permission prompt only once, so a denial there is returned without asking
        // again; on other platforms the user is asked.
        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            return status;
        }

        status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

        return status;
    }

    /// <summary>
    /// Resolves a chosen suggestion to a GeoPlace and, when one is found, centres the map on it and
    /// asks for a custom pin.
    /// </summary>
    private async void GetMapSpan(PlaceSuggestion place)
    {
        // Setting CaseLocation, even to null, updates SaveCommand and IsDirty.
        CaseLocation = await _locationService.GetLocation(place);
        // A place that can't be looked up, or a failed request, gives no location to show.
        if (CaseLocation == null)
            return;

        Region = new MapSpan(new Location(CaseLocation.Lat, CaseLocation.Lng), 0.003, 0.003);
        OnMapRefresh(true);
    }

    /// <summary>
    /// Called from the Query setter before the new value is stored; writing _query first lets the
    /// reply check below compare against the latest text.
    /// </summary>
    private async void OnSearchQueryChanged(string oldValue, string newValue)
    {
        _query = newValue;
        // Fewer than three characters clear the list: "Ka" gives no suggestions, while "Kat" sends
        // a request.
        if (string.IsNullOrWhiteSpace(newValue) || newValue.Length < 3)
        {
            PlaceSuggestions = new ObservableCollection<PlaceSuggestion>();
        }
        else
        {
            IsBusy = true;
            try
            {
                var suggestions = await _locationService.GetPlaceSuggestionsAsync(newValue);
                // A reply to an earlier text, which may arrive after a later one, is dropped.
                if (_query == newValue)
                    PlaceSuggestions = new ObservableCollection<PlaceSuggestion>(suggestions);
            }
            catch (Exception)
            {
                // A failed search leaves the list as it was.
            }
            finally
            {
                IsBusy = false;
            }
        }
    }


    /// <summary>
    /// Resolves a position to an address name for the map, or returns null when the lookup fails or
    /// the place lies outside the municipality "Stockholm".
    /// </summary>
    public async Task<string> GetAddressAsync(Location position)
    {
        GeoPlace nearest;
        try
        {
            nearest = await _locationService.GetNearestAddress(position.Latitude, position.Longitude);
        }
        catch (Exception)
        {
            // Without an answer the position is neither taken nor refused as outside the city.
            return null;
        }

        // A null result also takes this branch, because its Municipality reads as null; the alert
        // then names no municipality.
        if (nearest?.Municipality != "Stockholm")
        {
            // The reset and alert are queued for the main thread and may run after null is
            // returned; clearing CaseLocation there disables Save.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                IsSearchFocused = false;
                Query = null;
                InvalidPositionSet.Invoke(this, null);
                CaseLocation = null;
                // Platsen är utanför Stockholm!
                Shell.Current.DisplayAlert("Annan kommun", $"Du kan endast rapportera ärenden som ligger inom Stockholm Stad.{Environment.NewLine + Environment.NewLine}Du har angett en position som ligger i {nearest?.Municipality}.", "Ok");
            });
            return null;
        }

        // Focus is cleared in both branches so that setting Query starts no suggestion search; an
        // address without a name shows "Positionsmarkör".
        if (!string.IsNullOrEmpty(nearest?.Name))
        {
            IsSearchFocused = false;
            Query = nearest.Name;
        }
        else
        {
            IsSearchFocused = false;
            Query = "Positionsmarkör";
        }

        // Callers get the same text that was put into Query.
        return string.IsNullOrEmpty(nearest?.Name) ? "Positionsmarkör" : nearest.Name;
    }

    /// <summary>
    /// Runs from GetLocationCommand: it centres the map on a fresh device position, tells the view
    /// through UserLocationRequest, then turns that position into CaseLocation.
    /// </summary>
    private async void MoveToUserLocation()
    {
        Location currentLocation = null;
        try
        {
            currentLocation = await Geolocation.GetLocationAsync();
        }
        catch (Exception)
        {
        }

        // As in Initialize, no position or a failed lookup marks location unavailable.
        IsLocationAvailable = currentLocation != null;
        if (!IsLocationAvailable)
            return;

        var position = new Location(currentLocation.Latitude, currentLocation.Longitude);
        Region = new MapSpan(position, 0.003, 0.003);
        UserLocationRequest?.Invoke(this, Region);

        await RefreshMyCaseLocationAsync(position);
    }

    /// <summary>
    /// A null address, from a failed lookup or a position outside "Stockholm", sets CaseLocation to
    /// null; otherwise CaseLocation holds the position and name, with Municipality set to
    /// "Stockholm".
    /// </summary>
    public async Task RefreshMyCaseLocationAsync(Location position)
    {
        var address = await GetAddressAsync(position);
        CaseLocation = !string.IsNullOrEmpty(address) ? new GeoPlace() { Name = address, Lat = position.Latitude, Lng = position.Longitude, Municipality = "Stockholm" } : null;
    }

    /// <summary>
    /// The flag tells MapRefresh listeners whether to add a custom pin.
    /// </summary>
    private void OnMapRefresh(bool addCustomPin = false)
    {
        MapRefresh?.Invoke(this, addCustomPin);
    }

}
