using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using TyckTill.Interfaces;
using TyckTill.Models;

namespace TyckTill.Services;

/// <summary>
/// Talks JSON to the MEAP server at the configured Endpoint, with the ApiKey on every request. A failed
/// GET throws; the callers catch.
/// </summary>
public class RestService : IRestService
{
    private readonly HttpClient _httpClient;

    public RestService()
    {
        var configuration = Configuration.Initialize();
        _httpClient = new HttpClient { BaseAddress = new Uri(configuration.Endpoint) };
        _httpClient.DefaultRequestHeaders.Add("ApiKey", configuration.ApiKey);
    }

    public async Task<T> GetAsync<T>(string request)
    {
        var response = await _httpClient.GetAsync(request);
        response.EnsureSuccessStatusCode();
        return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// The server answers a refused post with an ApiPostResponse too, so the body is read whatever the status.
    /// </summary>
    public async Task<ApiPostResponse> PostAsync(string request, object body)
    {
        var response = await _httpClient.PostAsync(request, ToJson(body));
        return JsonConvert.DeserializeObject<ApiPostResponse>(await response.Content.ReadAsStringAsync());
    }

    public async Task<bool> PutAsync(string request, object body)
    {
        var response = await _httpClient.PutAsync(request, ToJson(body));
        return response.IsSuccessStatusCode;
    }

    private static StringContent ToJson(object body) =>
        new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
}
