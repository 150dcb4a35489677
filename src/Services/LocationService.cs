/*
 * Wraps the map service for place search, geocoding, nearest-address lookup and issue map
 * features. Most calls pass straight through to that service. GetFeaturesByCitizenWord reads and
 * fills an in-memory per-word cache, and PurgeCache empties it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TyckTill.Models;

namespace TyckTill.Services;

public class LocationService : ILocationService
{
    private readonly IMeapService _meapService;
    /// <summary>
    /// Keyed by CitizenWord.Key. Entries stay until PurgeCache is called.
    /// </summary>
    private readonly IDictionary<string, IReadOnlyList<TinyMapFeature>> _features =
        new Dictionary<string, IReadOnlyList<TinyMapFeature>>();

    public LocationService(IMeapService meapService)
    {
        _meapService = meapService;
    }

    public async Task<IReadOnlyList<PlaceSuggestion>> GetPlaceSuggestionsAsync(string searchString)
    {
        var suggestions = await _meapService.GetPlaceSuggestionsAsync(searchString);
        return suggestions.ToList();
    }

    public async Task<GeoPlace> GetLocation(PlaceSuggestion suggestion)
    {
        return await _meapService.GetLocationAsync(suggestion);
    }

    public async Task<GeoPlace> GetNearestAddress(double lat, double lng)
    {
        return await _meapService.GetNearestAddressAsync(lat, lng);
    }

    public async Task<IReadOnlyList<TinyMapFeature>> GetFeaturesByCitizenWord(CitizenWord word)
    {
        // A null word returns a new empty list and makes no service call.
        if (word is null)
        {
            return new List<TinyMapFeature>();
        }

        // A key that is already cached returns the stored list, so each word triggers one service
        // call until the cache is purged.
        if (_features.ContainsKey(word.Key))
        {
            return _features[word.Key];
        }
        try
        {
            var features = await _meapService.GetTinyMapFeaturesByCommonWordAsync(word.Key);
            _features[word.Key] = features.ToList();
            return _features[word.Key];
        }
        catch (Exception)
        {
            // Failures are not cached, so the next request for the same word tries the service
            // again.
            return new List<TinyMapFeature>();
        }
    }

    public async Task<MapFeature> GetMapFeature(string issueNumber)
    {
        return await _meapService.GetMapFeatureAsync(issueNumber);
    }

    public void PurgeCache()
    {
        _features.Clear();
    }
}
