/*
 * Turns each request from the app into a call on the injected REST service: the method builds a
 * relative path under "TyckTill/" from its arguments, sends one GET, PUT or POST, and returns the
 * deserialized result. The only shared state is that REST service, so the methods are independent
 * and need no call order. Some methods replace a null result with an empty string or empty list.
 * GetLocationAsync turns any exception into null, while the other methods let exceptions reach the
 * caller.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using TyckTill.Interfaces;
using TyckTill.Models;

namespace TyckTill.Services
{
    public class MeapService : IMeapService
    {
        /// <summary>
        /// Set once in the constructor and used by every request method.
        /// </summary>
        private readonly IRestService _restService;

        public MeapService(IRestService restService)
        {
            _restService = restService;
        }


        public async Task<bool> GetIsServerAlive()
        {
            return await _restService.GetAsync<bool>("TyckTill/IsAlive");
        }

        public async Task<AppSettings> GetAppSettings(string appVersion)
        {
            return await _restService.GetAsync<AppSettings>("TyckTill/AppSettings/" + appVersion);
        }

        public async Task<string> GetHelpContentAsync(string pageType)
        {
            var helpText = await _restService.GetAsync<HelpText>("TyckTill/Texts/" + pageType);
            // No text object or a null Value gives an empty string, so callers never get null text.
            return helpText?.Value ?? string.Empty;
        }

        public async Task<IEnumerable<PlaceSuggestion>> GetPlaceSuggestionsAsync(string searchString)
        {
            // Extra underscore added as otherwise "end of path" will be missed by MVC controller in case we are searching for a specific number.
            // The text is escaped, so that a '/', '?' or '#' in it stays part of the search.
            string searchWithUnderscoreSeparator = Uri.EscapeDataString(searchString.Trim()) + "_";

            // For example, a search of " 12 " is trimmed and escaped to "12", gets the underscore,
            // and gives the path "TyckTill/Places/12_/20".
            var placeSuggestions = await _restService.GetAsync<List<PlaceSuggestion>>("TyckTill/Places/" + searchWithUnderscoreSeparator + "/20");

            // A null response becomes an empty list, so callers can enumerate the result without a
            // null check.
            if (placeSuggestions == null)
                return new List<PlaceSuggestion>();

            return placeSuggestions;
        }

        public async Task<GeoPlace?> GetLocationAsync(PlaceSuggestion placeSuggestion)
        {
            GeoPlace? geoPlace;
            try
            {
                geoPlace = await _restService.GetAsync<GeoPlace>("TyckTill/Places/" + placeSuggestion.Name + "/" + placeSuggestion.Type);
            }
            catch (Exception)
            {
                geoPlace = null;
            }

            return geoPlace;

        }

        public async Task<GeoPlace?> GetNearestAddressAsync(double lat, double lng)
        {
            // Invariant culture keeps '.' as the decimal separator, so 59.33 is sent as "59.33"
            // even where the device culture would write "59,33".
            return await _restService.GetAsync<GeoPlace>("TyckTill/Address/" + lat.ToString(System.Globalization.CultureInfo.InvariantCulture) + "/" + lng.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public async Task<IEnumerable<TinyMapFeature>> GetTinyMapFeaturesByCommonWordAsync(string word)
        {
            var tinyMapFeatures = await _restService.GetAsync<List<TinyMapFeature>>("TyckTill/TinyMapFeatures/" + word);
            return tinyMapFeatures ?? new List<TinyMapFeature>();
        }

        public async Task<MapFeature?> GetMapFeatureAsync(string issueNumber)
        {
            // Unlike the list lookups, a null result is passed through unchanged.
            return await _restService.GetAsync<MapFeature>("TyckTill/MapFeatures/" + issueNumber);
        }

        public async Task<bool> FollowIssueAsync(string issueNumber, string email)
        {
            // The issue number and email become the PUT body, and the method returns the bool from
            // PutAsync.
            var follower = new Follower
            {
                IssueNumber = issueNumber,
                Email = email
            };

            return await _restService.PutAsync("TyckTill/Followers", follower);
        }

        public async Task<ApiPostResponse> CreateIssueAsync(ApiIssue apiIssue)
        {
            return await _restService.PostAsync("TyckTill/Issues", apiIssue);
        }

        public async Task<ApiPostResponse> AddAttachmentAsync(ApiAttachment apiAttachment)
        {
            return await _restService.PostAsync("TyckTill/Attachments", apiAttachment);
        }
    }
}
