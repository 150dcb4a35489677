/*
 * Asynchronously returns a read-only list of CitizenWord items for one category string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TyckTill.Models;

namespace TyckTill.Services;

public interface ICitizenWordService
{
  Task<IReadOnlyList<CitizenWord>> GetByCategory(string category);
}
