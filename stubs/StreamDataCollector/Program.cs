// Stand-in for the Monq stream data collector API, for running the plug-in on this machine.
// Takes the plug-in's pushes (POST /api/stream-data?streamKey=..., body a JSON array of events), answers 400
// without a stream key, and appends each event with its stream key and userspace id as one JSON line to the
// file given as --out (default events.jsonl), printing each line too.
// Run: dotnet run --project stubs/StreamDataCollector -- --urls http://127.0.0.1:5090 --out events.jsonl
using System.Text.Json.Nodes;

var app = WebApplication.Create(args);
var output = app.Configuration["out"] ?? "events.jsonl";

app.MapPost("/api/stream-data", async (HttpRequest request) =>
{
    string streamKey = request.Query["streamKey"];
    if (string.IsNullOrEmpty(streamKey))
    {
        return Results.BadRequest("streamKey is required");
    }

    var events = (await JsonNode.ParseAsync(request.Body)).AsArray();
    var lines = events.Select(x => new JsonObject
    {
        ["streamKey"] = streamKey,
        ["userspaceId"] = request.Headers["X-Userspace-Id"].ToString(),
        ["event"] = x.DeepClone(),
    }.ToJsonString()).ToList();

    lines.ForEach(Console.WriteLine);
    await File.AppendAllLinesAsync(output, lines);
    return Results.Ok();
});
app.Run();
