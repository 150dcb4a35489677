using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Microsoft.Maui.Devices.Sensors;
using PhoneStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TyckTill.Tests;

/// <summary>
/// The MEAP server replacement on the app's endpoint, started in this process unless asked not to, and the app
/// started from MauiProgram on the phone stand-in, with a device folder of its own and, where given, the device's position.
/// </summary>
public sealed class RunningApp : IDisposable
{
    private WebApplication _server;
    private readonly string _dataFile;

    public RunningApp(Action<JsonNode> changeData = null, bool startPhone = true, Location position = null, bool startServer = true)
    {
        Device = Directory.CreateTempSubdirectory("tycktill-").FullName;
        if (changeData != null)
        {
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "meap-data.json")));
            changeData(data);
            _dataFile = Path.Combine(Device, "meap-data.json");
            File.WriteAllText(_dataFile, data.ToJsonString());
        }

        if (startServer)
            StartServer();
        if (startPhone)
        {
            Phone = new Phone(Path.Combine(Device, "phone"), Path.Combine(AppContext.BaseDirectory, "gallery"), position);
            Screen = Phone.Start();
        }
    }

    public string Device { get; }
    public Phone Phone { get; }

    /// <summary>What the last command printed, ending in the shown page.</summary>
    public string Screen { get; private set; }

    public string Cache => Path.Combine(Device, "phone", "cache");

    /// <summary>Types the commands into the phone one by one; returns what the last one printed.</summary>
    public string Do(params string[] commands)
    {
        foreach (var command in commands)
            Screen = Phone.Command(command);
        return Screen;
    }

    public string Do(Action action) => Screen = Phone.Command(action);

    public void StartServer()
    {
        var args = new List<string> { "--urls", "http://localhost:5080" };
        if (_dataFile != null)
            args.AddRange(new[] { "--data", _dataFile });
        _server = MeapServer.Build(args.ToArray());
        _server.Start();
    }

    public void StopServer()
    {
        _server.StopAsync().Wait();
        _server.DisposeAsync().AsTask().Wait();
        _server = null;
    }

    public static JsonObject LastIssue => MeapServer.Issues.Last();

    public static JsonObject IssueById(string id) => MeapServer.Issues.Single(i => (string)i["Id"] == id);

    public void Dispose()
    {
        if (_server != null)
            StopServer();
        Directory.Delete(Device, recursive: true);
    }
}
