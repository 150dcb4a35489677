/*
 * Fetches the category list from the REST service's categories route and returns it as a read-only
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TyckTill.Models;
using TyckTill.Interfaces;

namespace TyckTill.Services;

public class CategoryService : ICategoryService
{
    private readonly IRestService _restService;
    private IReadOnlyList<Category> _cache = Enumerable.Empty<Category>().ToList();

    public CategoryService(IRestService restService)
    {
        _restService = restService;
    }

    public async Task<IReadOnlyList<Category>> Get()
    {
        // The awaited sequence is copied into a List, and that List is returned as the
        // IReadOnlyList result.
        return (await _restService.GetAsync<IEnumerable<Category>>("TyckTill/Categories")).ToList();
    }
}
