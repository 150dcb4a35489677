/*
 * Location lookups: a search string yields PlaceSuggestion items, which GetLocation resolves into
 * a GeoPlace, and coordinates resolve to a nearest-address GeoPlace.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TyckTill.Models;

namespace TyckTill.Services;

public interface ILocationService
{
  Task<IReadOnlyList<PlaceSuggestion>> GetPlaceSuggestionsAsync(string searchString);
  Task<GeoPlace> GetLocation(PlaceSuggestion suggestion);
  Task<GeoPlace> GetNearestAddress(double lat, double lng);
  /// <summary>
  /// Takes a whole CitizenWord, while IMeapService's matching call takes a plain word string.
  /// </summary>
  Task<IReadOnlyList<TinyMapFeature>> GetFeaturesByCitizenWord(CitizenWord word);
  Task<MapFeature> GetMapFeature(string issueNumber);

  void PurgeCache();
}
