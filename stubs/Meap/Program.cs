// Stand-in for the city's MEAP server: a working replacement of the paths under TyckTill/ that the app
// calls, answering from meap-data.json and from what it is sent (kept in memory while it runs).
// Start: dotnet run --project stubs/Meap -- --urls http://localhost:5080 [--data other-data.json]
using System.Globalization;
using System.Text.Json.Nodes;

MeapServer.Build(args).Run();

public static class MeapServer
{
    /// <summary>The issues of the server last built: those of the data file, then those sent to it.</summary>
    public static List<JsonObject> Issues { get; private set; }

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
        var dataFile = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "meap-data.json");
        var data = JsonNode.Parse(File.ReadAllText(dataFile))!;
        var issues = Issues = data["Issues"]!.AsArray().Select(i => i!.DeepClone().AsObject()).ToList();
        var nextId = 1001 + issues.Count;

        var app = builder.Build();
        app.Use(async (context, next) =>
        {
            if (context.Request.Headers["ApiKey"] != (string)data["ApiKey"])
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            await next();
        });

        var api = app.MapGroup("/TyckTill");
        api.MapGet("/IsAlive", () => true);

        api.MapGet("/AppSettings/{version}", (string version) => new
        {
            HasAccess = Version.TryParse(version, out var asked) && asked >= Version.Parse((string)data["LowestVersionWithAccess"]),
            Message = (string)data["Message"],
        });

        api.MapGet("/Texts/{pageType}", (string pageType) =>
            data["Texts"]![pageType] is JsonNode text ? Results.Ok(new { Value = (string)text }) : Results.NotFound());

        api.MapGet("/Categories", () => data["Categories"]!.AsArray().Select(c => new { Title = (string)c, Key = (string)c }));

        api.MapGet("/Subjects/{category}", (string category) =>
            data["Subjects"]!.AsArray().Where(s => (string)s!["Category"] == category));

        var places = data["Places"]!.AsArray();
        object GeoPlace(JsonNode place) => new
        {
            Name = (string)place["Name"],
            Lat = (double)place["Lat"],
            Lng = (double)place["Lng"],
            Municipality = (string)place["Municipality"],
        };

        // The app ends a search with "_" and asks for at most {max} suggestions; any other pair is a place's name and type.
        api.MapGet("/Places/{first}/{second}", (string first, string second) =>
        {
            if (first.EndsWith('_') && int.TryParse(second, out var max))
            {
                var search = first.TrimEnd('_');
                return Results.Ok(places
                    .Where(p => ((string)p!["Name"]).Contains(search, StringComparison.CurrentCultureIgnoreCase))
                    .Take(max)
                    .Select(p => new { Name = (string)p!["Name"], Type = (string)p["Type"], DisplayType = $"{p["Type"]}, {p["Municipality"]}" }));
            }

            var place = places.FirstOrDefault(p => (string)p!["Name"] == first && (string)p["Type"] == second);
            return place == null ? Results.NotFound() : Results.Ok(GeoPlace(place));
        });

        api.MapGet("/Address/{lat}/{lng}", (string lat, string lng) =>
        {
            var latitude = double.Parse(lat, CultureInfo.InvariantCulture);
            var longitude = double.Parse(lng, CultureInfo.InvariantCulture);
            var nearest = places.MinBy(p =>
                Math.Pow((double)p!["Lat"] - latitude, 2) +
                Math.Pow(((double)p["Lng"] - longitude) * Math.Cos(latitude * Math.PI / 180), 2));
            return GeoPlace(nearest);
        });

        JsonObject FindIssue(string id) => issues.FirstOrDefault(i => (string)i["Id"] == id);

        api.MapPost("/Issues", (JsonObject issue) =>
        {
            if (string.IsNullOrWhiteSpace((string)issue["Category"]) || string.IsNullOrWhiteSpace((string)issue["CommonWord"]))
                return Results.BadRequest(new { Status = "error", Message = "Ärendet saknar kategori eller ämne" });

            var id = $"TT-{nextId++}";
            var scope = (string)data["ScopeLists"]![(string)issue["Category"]];
            issue["Id"] = id;
            issue["Status"] = "Inkommen";
            issue["Inkommen"] = DateTime.Now.ToString("s");
            issue["Attachments"] = new JsonArray();
            issue["Followers"] = new JsonArray();
            issues.Add(issue);
            return Results.Ok(new { IssueId = id, Message = "Ärendet är registrerat", ScopeListName = scope, Status = "ok" });
        });

        api.MapPost("/Attachments", (JsonObject attachment) =>
        {
            var issue = FindIssue((string)attachment["IssueId"]);
            if (issue == null || attachment["ImageData"] == null)
                return Results.BadRequest(new { Status = "error", Message = "Okänt ärende" });

            issue["Attachments"]!.AsArray().Add(new JsonObject
            {
                ["PhotoId"] = (string)attachment["PhotoId"],
                ["FileName"] = (string)attachment["FileName"],
                ["ImageData"] = (string)attachment["ImageData"],
            });
            return Results.Ok(new { IssueId = (string)issue["Id"], Message = "Bilden är sparad", ScopeListName = (string)attachment["ScopeListName"], Status = "ok" });
        });

        api.MapGet("/TinyMapFeatures/{word}", (string word) => issues
            .Where(i => (string)i["CommonWord"] == word)
            .Select(i => new { Id = (string)i["Id"], Status = (string)i["Status"], Position = new { Latitude = (double)i["Lat"], Longitude = (double)i["Lng"] } }));

        api.MapGet("/MapFeatures/{id}", (string id) =>
        {
            var issue = FindIssue(id);
            if (issue == null)
                return Results.NotFound();

            var subject = data["Subjects"]!.AsArray().FirstOrDefault(s => (string)s!["Value"] == (string)issue["CommonWord"]);
            return Results.Ok(new
            {
                Atgard = (string)issue["Atgard"],
                Medborgarord = (string)subject?["Name"] ?? (string)issue["CommonWord"],
                Status = (string)issue["Status"],
                Inkommen = (string)issue["Inkommen"],
                Kommentar = (string)issue["Kommentar"],
            });
        });

        api.MapPut("/Followers", (JsonObject follower) =>
        {
            var issue = FindIssue((string)follower["IssueNumber"]);
            if (issue == null || string.IsNullOrWhiteSpace((string)follower["Email"]))
                return Results.NotFound();

            issue["Followers"] ??= new JsonArray();
            issue["Followers"]!.AsArray().Add((string)follower["Email"]);
            return Results.Ok();
        });

        return app;
    }
}
