/*
 * Asynchronously fetches categories as a read-only list; Get takes no filter arguments.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TyckTill.Models;

namespace TyckTill.Services;

public interface ICategoryService
{
  Task<IReadOnlyList<Category>> Get();
}
