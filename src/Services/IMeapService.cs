/*
 * Server API contract covering liveness and settings checks, help text, place search, map
 * features, issue creation, following and attachments; every member is asynchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TyckTill.Models;

namespace TyckTill.Services
{

  public interface IMeapService
  {
    Task<bool> GetIsServerAlive();
    Task<AppSettings> GetAppSettings(string appVersion);
    /// <summary>
    /// Takes the page type as a string rather than the PageType enum.
    /// </summary>
    Task<string> GetHelpContentAsync(string pageType);
    Task<IEnumerable<PlaceSuggestion>> GetPlaceSuggestionsAsync(string searchString);
    Task<GeoPlace> GetLocationAsync(PlaceSuggestion placeSuggestion);
    Task<IEnumerable<TinyMapFeature>> GetTinyMapFeaturesByCommonWordAsync(string word);
    Task<MapFeature> GetMapFeatureAsync(string issueNumber);

    Task<GeoPlace> GetNearestAddressAsync(double lat, double lng);
    Task<bool> FollowIssueAsync(string issueNumber, string email);
    /// <summary>
    /// Both creation calls return ApiPostResponse, the same type IRestService.PostAsync returns.
    /// </summary>
    Task<ApiPostResponse> CreateIssueAsync(ApiIssue apiIssue);
    Task<ApiPostResponse> AddAttachmentAsync(ApiAttachment apiAttachment);
  }
}
