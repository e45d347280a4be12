// Stand-in for the Kubernetes API server, for running the plug-in on this machine.
// Serves the list paths the plug-in reads (/api/v1/{kind}, /apis/apps/v1/{kind}) from one JSON file of items
// per kind ({kind}.json, a JSON array, read on each request) in the folder given as --data, paged with limit/continue.
// 404 for a kind with no file; started with --token, 401 for a request whose bearer differs.
// Run: dotnet run --project stubs/KubernetesApi -- --urls http://127.0.0.1:5080 --data examples/RunTask/data
using System.Text.Json.Nodes;

var app = WebApplication.Create(args);
var data = app.Configuration["data"] ?? ".";
var token = app.Configuration["token"];

IResult List(string kind, HttpRequest request)
{
    if (!string.IsNullOrEmpty(token) && request.Headers.Authorization != $"Bearer {token}")
    {
        return Results.Unauthorized();
    }

    var file = Path.Combine(data, $"{kind}.json");
    if (!File.Exists(file))
    {
        return Results.NotFound();
    }

    var items = JsonNode.Parse(File.ReadAllText(file)).AsArray();
    var start = int.TryParse(request.Query["continue"], out var from) ? from : 0;
    var limit = int.TryParse(request.Query["limit"], out var count) && count > 0 ? count : items.Count;
    var next = start + limit < items.Count ? (start + limit).ToString() : "";

    var list = new JsonObject
    {
        ["kind"] = "List",
        ["metadata"] = new JsonObject { ["continue"] = next },
        ["items"] = new JsonArray(items.Skip(start).Take(limit).Select(x => x.DeepClone()).ToArray()),
    };
    return Results.Text(list.ToJsonString(), "application/json");
}

app.MapGet("/api/v1/{kind}", List);
app.MapGet("/apis/apps/v1/{kind}", List);
app.Run();
