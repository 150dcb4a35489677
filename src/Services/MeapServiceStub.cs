/*
 * Stands in for the map service with canned results: the server is always alive, access is
 * granted, and place search and tiny-feature lookups return empty sequences. Follow and
 * mark-as-important always succeed. The two posting methods wait two seconds before answering, and
 * GetLocationAsync and GetMapFeatureAsync throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TyckTill.Models;

namespace TyckTill.Services;

public class MeapServiceStub : IMeapService
{
    /// <summary>
    /// This single Random instance is shared by both posting methods and supplies the numeric
    /// suffix of each fake issue id.
    /// </summary>
    private readonly Random _random = new();

    public Task<bool> GetIsServerAlive()
    {
        return Task.FromResult(true);
    }

    public Task<AppSettings> GetAppSettings(string appVersion)
    {
        AppSettings appSettings = new AppSettings() { HasAccess = true, Message = string.Empty };
        return Task.FromResult(appSettings);
    }

    public Task<string> GetHelpContentAsync(string pageType)
    {
        return Task.FromResult($"Help text for page {pageType}");
    }

    public Task<IEnumerable<PlaceSuggestion>> GetPlaceSuggestionsAsync(string searchString)
    {
        return Task.FromResult(Enumerable.Empty<PlaceSuggestion>());
    }

    public Task<GeoPlace> GetLocationAsync(PlaceSuggestion placeSuggestion)
    {
        throw new NotSupportedException();
    }

    public Task<IEnumerable<TinyMapFeature>> GetTinyMapFeaturesByCommonWordAsync(string word)
    {
        return Task.FromResult(Enumerable.Empty<TinyMapFeature>());
    }

    public Task<MapFeature> GetMapFeatureAsync(string issueNumber)
    {
        throw new NotSupportedException();
    }

    public Task<GeoPlace> GetNearestAddressAsync(double lat, double lng)
    {
        // Echoes the given coordinates back with a fixed street name and municipality.
        return Task.FromResult(
            new GeoPlace
            {
                Name = "Slottsbacken 1",
                Lat = lat,
                Lng = lng,
                Municipality = "Stockholm",
            }
        );
    }

    public Task<bool> FollowIssueAsync(string issueNumber, string email)
    {
        return Task.FromResult(true);
    }

    public Task<bool> MarkAsImportantAsync(string issueNumber, string email)
    {
        return Task.FromResult(true);
    }

    public async Task<ApiPostResponse> CreateIssueAsync(ApiIssue apiIssue)
    {
        // Waits two seconds, then returns an id whose suffix comes from Random.Next, a
        // non-negative number such as MockIssue12345, so ids usually differ between calls.
        await Task.Delay(TimeSpan.FromSeconds(2));
        return new ApiPostResponse()
        {
            IssueId = $"MockIssue{_random.Next()}",
            Message = "A-OK",
            ScopeListName = "Some_scope",
            Status = "ok",
        };
    }

    public async Task<ApiPostResponse> AddAttachmentAsync(ApiAttachment apiAttachment)
    {
        await Task.Delay(TimeSpan.FromSeconds(2));
        // Behaves like CreateIssueAsync, including the delay and a new random id, and ignores the
        // attachment it is given.
        return new ApiPostResponse()
        {
            IssueId = $"MockIssue{_random.Next()}",
            Message = "A-OK",
            ScopeListName = "Some_scope",
            Status = "ok",
        };
    }
}
