/*
 * Reads the endpoint and API key from a JSON file embedded as a resource.
 */
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using TyckTill.Interfaces;

namespace TyckTill.Services;

public class Configuration : IConfiguration
{
    public string Endpoint { get; init; }
    public string ApiKey { get; init; }

    public static Configuration Initialize()
    {
        const string path = "TyckTill.appsettings.dev.json";
        // The resource is looked up in the assembly that called Initialize, so that assembly has
        // to embed it under exactly this name.
        Assembly assembly = Assembly.GetCallingAssembly();
        using Stream stream = assembly.GetManifestResourceStream(path);
        using StreamReader streamReader = new StreamReader(stream);
        var json = streamReader.ReadToEnd();
        return JsonConvert.DeserializeObject<Configuration>(json);
    }
}
