/*
 * Request-string based contract where GET returns a caller-chosen type T, POST an ApiPostResponse
 * and PUT a bool, all asynchronously.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TyckTill.Helpers;
using TyckTill.Models;
using TyckTill.Services;

namespace TyckTill.Interfaces;

public interface IRestService
{
  Task<T> GetAsync<T>(string request);
  Task<ApiPostResponse> PostAsync(string request, object body);
  Task<bool> PutAsync(string request, object body);
}
