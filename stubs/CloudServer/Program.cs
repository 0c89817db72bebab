// Stand-in for the battery cloud (https://www.battery-cloud.example/): the endpoints that Ace's CloudService calls, on 127.0.0.1.
// Usage: CloudServer [port (default 5080)] [data folder (default ./cloud-data)]; reports go to <data>/reports/<id>.json,
// photos to <data>/media/<id>/<file>. Sign-in accepts the pin codes of accounts.json; the token it answers opens the rest.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;

var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
var dataFolder = Path.GetFullPath(args.Length > 1 ? args[1] : "cloud-data");
var reportsFolder = Directory.CreateDirectory(Path.Combine(dataFolder, "reports")).FullName;
var mediaFolder = Directory.CreateDirectory(Path.Combine(dataFolder, "media")).FullName;
var accounts = JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json")),
    new JsonSerializerOptions(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip });
var sessions = new ConcurrentDictionary<string, Account>(); // token -> the account that signed in with it

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
var app = builder.Build();

// One line per request, and the token check: every endpoint but sign-in wants a token that sign-in handed out,
// sent as "Authorization: Bearer <token>" or as the KBSID cookie (the app sends both).
app.Use(async (context, next) =>
{
    var request = context.Request;
    var header = request.Headers.Authorization.ToString();
    var token = header.StartsWith("Bearer ") ? header.Substring(7) : request.Cookies["KBSID"];
    if (request.Path != "/rest/authorize" && (token == null || !sessions.ContainsKey(token)))
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
    else
        await next();
    Console.WriteLine($"{request.Method} {request.Path.Value}{Uri.UnescapeDataString(request.QueryString.Value ?? "")} -> {context.Response.StatusCode}");
});

// Sign-in: form field otp = pin code -> AuthResult (authCode is the token).
app.MapPost("/rest/authorize", async (HttpRequest request) =>
{
    var pin = request.HasFormContentType ? (await request.ReadFormAsync())["otp"].ToString() : null;
    var account = accounts.FirstOrDefault(a => a.Pin == pin);
    if (account == null)
        return Results.Unauthorized();
    var token = Guid.NewGuid().ToString("N");
    sessions[token] = account;
    return Results.Json(new { authCode = token, customerName = account.CustomerName, name = account.Name });
});

// Upload of a report (the site JSON, lower-case names); stored as received under its "id", replacing an earlier upload.
app.MapPut("/rest/warehouse/installsite", async (HttpRequest request) =>
{
    var text = await new StreamReader(request.Body).ReadToEndAsync();
    JsonNode report;
    try { report = JsonNode.Parse(text); }
    catch (JsonException) { return Results.BadRequest(); }
    if (!(report is JsonObject site && site["id"] is JsonValue value && value.TryGetValue(out string idText) && Guid.TryParse(idText, out var id)))
        return Results.BadRequest();
    await File.WriteAllTextAsync(ReportFile(id), text);
    File.SetLastWriteTimeUtc(ReportFile(id), DateTime.UtcNow); // the upload time ("timestamp"), finer than the file system's clock
    return Results.Ok();
});

// Listing and search: sort=asc|desc:timestamp (time of upload), limit=N, "a.b.c"=eq$'value' keeps reports holding value at that path.
app.MapGet("/rest/warehouse/installsite", (HttpRequest request) =>
{
    IEnumerable<FileInfo> files = new DirectoryInfo(reportsFolder).GetFiles("*.json").OrderBy(f => f.LastWriteTimeUtc);
    if (request.Query["sort"] == "desc:timestamp")
        files = files.Reverse();
    var reports = files.Select(f => JsonNode.Parse(File.ReadAllText(f.FullName)));
    foreach (var (key, condition) in request.Query.Where(q => q.Key.StartsWith('"')))
    {
        var path = key.Trim('"').Split('.');
        var wanted = condition.ToString();
        if (!wanted.StartsWith("eq$"))
            return Results.BadRequest();
        wanted = wanted.Substring(3).Trim('\'');
        reports = reports.Where(r => Values(r, path).Contains(wanted));
    }
    if (int.TryParse(request.Query["limit"], out var limit))
        reports = reports.Take(limit);
    return Results.Text(new JsonArray(reports.ToArray()).ToJsonString(), "application/json");
});

app.MapDelete("/rest/warehouse/installsite/id/{id:guid}", (Guid id) =>
{
    if (!File.Exists(ReportFile(id)))
        return Results.NotFound();
    File.Delete(ReportFile(id));
    return Results.Ok();
});

// Photo of a report: multipart/form-data whose first part is the image.
app.MapPost("/rest/media/installsite/{id:guid}/{file}", async (Guid id, string file, HttpRequest request) =>
{
    var boundary = MediaTypeHeaderValue.TryParse(request.ContentType, out var type) ? HeaderUtilities.RemoveQuotes(type.Boundary).Value : null;
    if (string.IsNullOrEmpty(boundary))
        return Results.BadRequest();
    var section = await new MultipartReader(boundary, request.Body).ReadNextSectionAsync();
    if (section == null)
        return Results.BadRequest();
    var folder = Directory.CreateDirectory(Path.Combine(mediaFolder, id.ToString())).FullName;
    var name = string.Concat(file.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
    await using (var stream = File.Create(Path.Combine(folder, name)))
        await section.Body.CopyToAsync(stream);
    return Results.Ok();
});

app.Urls.Add($"http://127.0.0.1:{port}");
app.Start();
Console.WriteLine($"Battery cloud stand-in listening on {app.Urls.First()}/ (data: {dataFolder})");
app.WaitForShutdown();

string ReportFile(Guid id) => Path.Combine(reportsFolder, $"{id}.json");

static IEnumerable<string> Values(JsonNode node, string[] path) => node switch
{
    JsonArray array => array.SelectMany(item => Values(item, path)),
    JsonObject obj when path.Length > 0 => obj.TryGetPropertyValue(path[0], out var child) && child != null ? Values(child, path[1..]) : [],
    JsonValue value when path.Length == 0 => [value.ToString()],
    _ => []
};

record Account(string Pin, string CustomerName, string Name);
