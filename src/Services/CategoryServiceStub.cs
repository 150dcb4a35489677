/*
 * Returns a fixed, in-memory category list without any network call, standing in for the
 * REST-backed category service.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TyckTill.Models;

namespace TyckTill.Services;

public class CategoryServiceStub : ICategoryService
{
    public Task<IReadOnlyList<Category>> Get()
    {
        // Each name becomes both Title and Key, and a new list is built on every call.
        IReadOnlyList<Category> categories = new List<string>
        {
            "Beröm",
            "Felanmälan",
            "Fråga",
            "Idé",
            "Klagomål",
            "Ordningsstörning",
        }.Select(x => new Category { Title = x, Key = x }).ToList();

        return Task.FromResult(categories);
    }
}
