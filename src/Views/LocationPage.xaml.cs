/*
 * Runs a map page where the user picks a location for a case. Each MapRefresh from the view model
 * rebuilds a CustomMap with one red pin per map feature, and keeps those features keyed by issue
 * id so that pin clicks can load their details. A single green user pin (CurrentIssuePin) marks
 * the chosen spot. Tap, long press, map click, drag and user-location requests move that pin and
 * have the view model resolve the position into a case location. Clicking a feature pin fades in
 * an info panel, and most map gestures close that panel before they do anything else.
 */
using TyckTill.CustomControls;
using TyckTill.ViewModels;
using TyckTill.Converters;
using TyckTill.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Maps;

namespace TyckTill.Views
{
    public partial class LocationPage
    {
        private readonly LocationViewModel _viewModel;
        private CustomMap _mauiMap;
        /// <summary>
        /// Filled in RefreshMap and read by the marker handlers. Add throws if two features share
        /// an Id.
        /// </summary>
        private Dictionary<string, TinyMapFeature> TinyMapFeatureByIssueId = new Dictionary<string, TinyMapFeature>();

        public LocationPage()
        {
            InitializeComponent();
            _viewModel = App.GetViewModel<LocationViewModel>();

            BindingContext = _viewModel;

            // These handlers use _mauiMap, which is only assigned in RefreshMap, so MapRefresh
            // must be raised before InvalidPositionSet or UserLocationRequest.
            _viewModel.MapRefresh += RefreshMap;
            _viewModel.InvalidPositionSet += ClearUserPin;
            _viewModel.UserLocationRequest += MoveToUserLocation;

            // Focusing the search box closes the info panel with the default argument, which also
            // clears the view model's Query.
            searchBox.Focused += async (sender, e) =>
            {
                _viewModel.IsSearchFocused = true;
                await HideInfoAsync();
            };

            this.ApplyCustomBackButtonBehaviourBeforePageLoad();
        }

        /// <summary>
        /// Checks the when-in-use location permission, asks for it if it is not granted, then
        /// checks again. It returns true only if the permission is granted after that, and any
        /// exception gives false.
        /// </summary>
        private async Task<bool> GetLocationPermissionAsync()
        {
            try
            {
                var status =
                    await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                if (status != PermissionStatus.Granted)
                {
                    await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }

                status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                if (status == PermissionStatus.Granted) return true;
            }
            catch (Exception)
            {
                // ignored
            }
            
            return false;
        }

        /// <summary>
        /// async void, so Initialize runs after OnAppearing has already returned to the framework.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            _viewModel.ApplyCustomBackButtonBehaviourAfterPageLoad();

            await _viewModel.Initialize();
        }

        protected override bool OnBackButtonPressed()
        {
            _viewModel.BackCommand.Execute(null);
            // Returning true consumes the hardware back press, so BackCommand alone decides the
            // navigation.
            return true;
        }

        private void RefreshMap(object sender, bool addPin)
        {
            // A new map instance is built on every refresh and replaces the previous one as
            // mapView's content once it is fully populated.
            _mauiMap = new CustomMap(_viewModel.Region)
            {
                IsShowingUser = true
            };

            _mauiMap.LongPress += MapOnLongPress;
            _mauiMap.Tap += MapOnTap;

            // Cleared before repopulating so the Add below does not meet keys left from an earlier
            // refresh.
            TinyMapFeatureByIssueId.Clear();
            _mauiMap.Pins.Clear();
            
            // Marker clicks are wired per platform: on Android through one awaitable delegate on
            // the map, on iOS through each pin's MarkerClicked event.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                _mauiMap.AwaitableMarkerClick = AndroidPin_MarkerClickedAsync;
            }

            foreach (var issue in _viewModel.TinyMapFeatures)
            {
                var mauiPin = new CustomPin
                {
                    IssueId = issue.Id,
                    Label = issue.Status,
                    Location = issue.Position,
                    Type = PinType.SearchResult,
                    Color = PinColor.Red,
                };

                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    mauiPin.MarkerClicked += iOsPin_MarkerClicked;
                }

                _mauiMap.Pins.Add(mauiPin);
                TinyMapFeatureByIssueId.Add(mauiPin.IssueId, issue);
            }

            // Re-adds the user pin if the new map already carries one.
            if (_mauiMap.CurrentIssuePin != null)
            {
                _mauiMap.Pins.Add(_mauiMap.CurrentIssuePin);
            }

            // When addPin is set, the user pin is placed at the centre of the view model's region.
            if (addPin)
            {
                SetCustomPin(_viewModel.Region.Center);
            }

            _mauiMap.PinDragged += OnPinDragged;

            _mauiMap.MapClicked += MauiMap_MapClicked;

            mapView.Content = _mauiMap;
        }

        /// <summary>
        /// Looks up the address for a pin that has none and stores it on the pin. A feature pin
        /// then fades the panel in and loads its issue info. Clicking the user pin while the panel
        /// is open closes it and puts the pin's address into Query instead. IsBusy covers the whole
        /// sequence.
        /// </summary>
        private async Task AndroidPin_MarkerClickedAsync(object sender, MarkerClickEventArgs e)
        {
            if (e.CustomPin == null) return;

            _viewModel.IsBusy = true;

            if (string.IsNullOrEmpty(e.CustomPin.Address))
            {
                e.CustomPin.Address = await _viewModel.GetAddressAsync(e.CustomPin.Location);
            }

            if (e.CustomPin != _mauiMap.CurrentIssuePin)
            {
                if (InfoContainer.IsVisible == false)
                {
                    InfoContainer.IsVisible = true;
                }

                if (InfoContainer.Opacity == 0)
                {
                    await InfoContainer.FadeTo(1, 250);
                }

                // Only feature pins reach this line, because the user pin is excluded above, and
                // feature pins are the ones keyed in the dictionary.
                await _viewModel.GetIssueInfoAsync(TinyMapFeatureByIssueId[e.CustomPin.IssueId], e.CustomPin.Address);
            }
            else if (InfoContainer.IsVisible)
            {
                await HideInfoAsync(_mauiMap.CurrentIssuePin.Address);
            }

            _viewModel.IsBusy = false;
        }

        /// <summary>
        /// If the panel is hidden, a long press moves the user pin and refreshes the case location.
        /// If it is open, the press only closes it, so the pin does not move.
        /// </summary>
        private async void MapOnLongPress(object sender, Location position)
        {
            if (InfoContainer.IsVisible == false)
            {
                SetCustomPin(position);

                await _viewModel.RefreshMyCaseLocationAsync(position);

                // Checked again after the await, because ClearUserPin may have removed the pin
                // while the location was being resolved.
                if (_mauiMap.CurrentIssuePin != null)
                {
                    _mauiMap.CurrentIssuePin.Address = _viewModel.CaseLocation?.Name;
                }
            }
            else
            {
                await HideInfoAsync();
            }
        }

        /// <summary>
        /// Same behaviour as MapOnLongPress, for a single tap.
        /// </summary>
        private async void MapOnTap(object sender, Location position)
        {
            if (InfoContainer.IsVisible == false)
            {
                SetCustomPin(position);

                await _viewModel.RefreshMyCaseLocationAsync(position);

                if (_mauiMap.CurrentIssuePin != null)
                {
                    _mauiMap.CurrentIssuePin.Address = _viewModel.CaseLocation?.Name;
                }
            }
            else
            {
                await HideInfoAsync();
            }
        }

        /// <summary>
        /// Drops the previous user pin from the map before creating a new one, so at most one user
        /// pin is shown.
        /// </summary>
        private void SetCustomPin(Location position)
        {
            if (_mauiMap.CurrentIssuePin != null)
            {
                _mauiMap.Pins.Remove(_mauiMap.CurrentIssuePin);
            }

            _mauiMap.CurrentIssuePin = new CustomPin
            {
                IsForUser = true,
                Label = "Din synpunkt",
                Type = PinType.SavedPin,
                Color = PinColor.Green,
                Location = position
            };

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                _mauiMap.CurrentIssuePin.MarkerClicked += iOsPin_MarkerClicked;
            }

            _mauiMap.Pins.Add(_mauiMap.CurrentIssuePin);
        }

        /// <summary>
        /// Shows the panel for any CustomPin sender, without the address lookup or the user-pin
        /// check that ShowInfoContainerAsync does.
        /// </summary>
        private async void Pin_InfoWindowClicked(object sender, Microsoft.Maui.Controls.Maps.PinClickedEventArgs e)
        {
            if (sender is not CustomPin mauiPin) return;

            _viewModel.IsBusy = true;

            if (InfoContainer.IsVisible == false)
            {
                InfoContainer.IsVisible = true;
            }

            if (InfoContainer.Opacity == 0)
            {
                await InfoContainer.FadeTo(1, 250);
            }

            await _viewModel.GetIssueInfoAsync(TinyMapFeatureByIssueId[mauiPin.IssueId], mauiPin.Address);
            _viewModel.IsBusy = false;
        }

        /// <summary>
        /// The iOS counterpart of AndroidPin_MarkerClickedAsync. Senders that are not a CustomPin
        /// are ignored.
        /// </summary>
        private async void iOsPin_MarkerClicked(object sender, Microsoft.Maui.Controls.Maps.PinClickedEventArgs e)
        {
            if (sender is not CustomPin customPin) return;

            await ShowInfoContainerAsync(customPin);
        }

        /// <summary>
        /// Same flow as the Android handler: fill in the address if it is missing, then show
        /// feature info or close the panel for the user pin.
        /// </summary>
        private async Task ShowInfoContainerAsync(CustomPin customPin)
        {
            _viewModel.IsBusy = true;

            if (string.IsNullOrEmpty(customPin.Address))
            {
                customPin.Address = await _viewModel.GetAddressAsync(customPin.Location);
            }

            if (customPin != _mauiMap.CurrentIssuePin)
            {
                if (InfoContainer.IsVisible == false)
                {
                    InfoContainer.IsVisible = true;
                }

                if (InfoContainer.Opacity == 0)
                {
                    await InfoContainer.FadeTo(1, 250);
                }

                await _viewModel.GetIssueInfoAsync(TinyMapFeatureByIssueId[customPin.IssueId], customPin.Address);
            }
            else if (InfoContainer.IsVisible)
            {
                await HideInfoAsync(_mauiMap.CurrentIssuePin.Address);
            }

            _viewModel.IsBusy = false;
        }

        /// <summary>
        /// If the panel is open, a click only closes it. Otherwise the user pin moves to the
        /// clicked point and its address is refreshed.
        /// </summary>
        private async void MauiMap_MapClicked(object sender, Microsoft.Maui.Controls.Maps.MapClickedEventArgs e)
        {
            if (InfoContainer.IsVisible)
            {
                await HideInfoAsync();
            }
            else
            {
                SetMauiMapPin(e.Location);
                await _viewModel.RefreshMyCaseLocationAsync(e.Location);

                if (_mauiMap.CurrentIssuePin != null)
                {
                    _mauiMap.CurrentIssuePin.Address = _viewModel.CaseLocation?.Name;
                }
            }
        }

        /// <summary>
        /// Unlike SetCustomPin, this removes the old pin only if it is still in the map's Pins
        /// collection.
        /// </summary>
        private void SetMauiMapPin(Location position)
        {
            if (_mauiMap.CurrentIssuePin != null && _mauiMap.Pins.Contains(_mauiMap.CurrentIssuePin))
            {
                _mauiMap.Pins.Remove(_mauiMap.CurrentIssuePin);
            }

            _mauiMap.CurrentIssuePin = new CustomPin
            {
                IsForUser = true,
                Label = "Din synpunkt",
                Type = PinType.SavedPin,
                Location = position,
                Color = PinColor.Green
            };

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                _mauiMap.CurrentIssuePin.MarkerClicked += iOsPin_MarkerClicked;
            }

            _mauiMap.Pins.Add(_mauiMap.CurrentIssuePin);
        }

        /// <summary>
        /// Dragging moves the existing pin in place rather than replacing it, then resolves the new
        /// position.
        /// </summary>
        private async void OnPinDragged(object sender, Location position)
        {
            if (_mauiMap.CurrentIssuePin == null) return;

            _mauiMap.CurrentIssuePin.Location = position;
            await _viewModel.RefreshMyCaseLocationAsync(position);

            // Checked again after the await, as in MapOnLongPress.
            if (_mauiMap.CurrentIssuePin != null)
            {
                _mauiMap.CurrentIssuePin.Address = _viewModel.CaseLocation?.Name;
            }
        }

        private void ClearUserPin(object sender, EventArgs e)
        {
            if (_mauiMap.CurrentIssuePin != null && _mauiMap.Pins.Contains(_mauiMap.CurrentIssuePin))
            {
                _mauiMap.Pins.Remove(_mauiMap.CurrentIssuePin);
            }

            // Setting the pin to null makes the tap, drag and marker code treat the map as having
            // no user pin.
            _mauiMap.CurrentIssuePin = null;
        }

        /// <summary>
        /// The camera moves to the given span first, then the user pin is set at its centre and
        /// resolved like a tap there.
        /// </summary>
        private async void MoveToUserLocation(object sender, MapSpan userLocation)
        {
            _mauiMap.MoveToRegion(userLocation);
            SetMauiMapPin(userLocation.Center);

            await _viewModel.RefreshMyCaseLocationAsync(userLocation.Center);

            if (_mauiMap.CurrentIssuePin != null)
            {
                _mauiMap.CurrentIssuePin.Address = _viewModel.CaseLocation?.Name;
            }
        }

        private async void OnMapClicked(object sender, Microsoft.Maui.Controls.Maps.MapClickedEventArgs e)
        {
            await HideInfoAsync();
        }

        /// <summary>
        /// Does nothing if the panel is already hidden. Otherwise it writes searchFieldText into
        /// Query, fades the panel out over 250 ms and only then collapses it. The show paths rely
        /// on the opacity of 0 left here to decide when to fade back in.
        /// </summary>
        private async Task HideInfoAsync(string searchFieldText = "")
        {
            if (InfoContainer.IsVisible == false)
            {
                return;
            }

            _viewModel.Query = searchFieldText;

            await InfoContainer.FadeTo(0, 250);
            InfoContainer.IsVisible = false;
        }
    }
}
