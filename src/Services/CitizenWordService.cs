/*
 * Loads the citizen words for one category from the REST service's subjects route and converts
 * each received CommonWord into a CitizenWord.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TyckTill.Models;
using TyckTill.Interfaces;

namespace TyckTill.Services;

public class CitizenWordService : ICitizenWordService
{
    private readonly IRestService _restService;
    private IReadOnlyList<CitizenWord> _cache = Enumerable.Empty<CitizenWord>().ToList();

    public CitizenWordService(IRestService restService)
    {
        _restService = restService;
    }

    public async Task<IReadOnlyList<CitizenWord>> GetByCategory(string category)
    {
        // The category value is placed as given into the last segment of the request route.
        var titles = await _restService.GetAsync<IEnumerable<CommonWord>>($"TyckTill/Subjects/{category}");
        return titles.Select(CitizenWord.Create).ToList();
    }
}
