/*
 * Serves three hard-coded citizen words, standing in for the REST-backed service. GetByCategory
 * filters the result of Get, so both work on the same fixed set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TyckTill.Models;

namespace TyckTill.Services;

public class CitizenWordServiceStub : ICitizenWordService
{
    public Task<IReadOnlyList<CitizenWord>> Get()
    {
        // The three entries differ in which of photos, description and location are marked
        // mandatory.
        IReadOnlyList<CitizenWord> citizenWords = new List<CitizenWord>
        {
            CitizenWord.Create(new CommonWord { Name = "Klotter", Value = "Klotter", Category = "Felanmälan", PhotosMandatory = true, DescriptionMandatory = true, LocationMandatory = true }),
            CitizenWord.Create(new CommonWord { Name = "Plogning", Value = "Plogning", Category = "Fråga", DescriptionMandatory = true, PhotosMandatory = false, LocationMandatory = false }),
            CitizenWord.Create(new CommonWord { Name = "Soptunna", Value = "Soptunna", Category = "Beröm", DescriptionMandatory = false, PhotosMandatory = false, LocationMandatory = false }),
        };
        return Task.FromResult(citizenWords);
    }

    public async Task<IReadOnlyList<CitizenWord>> GetByCategory(string category)
    {
        var citizenWords = await Get();

        // A word whose Category is null, empty or whitespace matches every requested category. Any
        // other word matches only when its Category equals the requested one exactly, including
        // case.
        return citizenWords
            .Where(x => string.IsNullOrWhiteSpace(x.Category) || x.Category == category)
            .ToList();
    }
}
