// Replacement for the Valrabex web service that the app signs in to: Account/Login, Account/Logoff
// and Account/GetNotificationCount take JSON, Home/Index serves the user's web app page. Its users
// and their notifications are read from users.json beside it; sign-ins, device registrations and
// read marks are kept while it runs. Start: dotnet run --project stubs/Service -- --urls http://127.0.0.1:5080
using System.Collections.Concurrent;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;

// Every handler matches a user by exact UserName and Password against the list read once at start.
// Login keys the user under a fresh StartId in sessions, and under any deviceId in devices.
// Home/Index turns that StartId into a session cookie. Page marks the opened notification read, so
// later unread counts drop by one.
var app = WebApplication.Create(args);
var webVersion = app.Configuration.GetValue("WebVersion", 15);
var users = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "users.json")))!.AsArray()
    .Select(u => u!.AsObject()).ToList();
var devices = new ConcurrentDictionary<string, JsonObject>();
var sessions = new ConcurrentDictionary<string, JsonObject>();
var asWritten = new JsonSerializerOptions();

JsonObject? Find(JsonNode? request) => users.FirstOrDefault(u =>
    (string?)u["UserName"] == (string?)request?["userName"] && (string?)u["Password"] == (string?)request?["password"]);
IEnumerable<JsonObject> Notifications(JsonObject user) => user["Notifications"]!.AsArray().Select(n => n!.AsObject());
string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}";

app.MapPost("/Account/Login", async (HttpRequest request) =>
{
    var body = await JsonNode.ParseAsync(request.Body);
    var user = Find(body);
    if (user == null)
        return Results.Unauthorized();
    if (body?["deviceId"] is JsonNode deviceId)
        devices[(string)deviceId!] = user;
    var startId = Guid.NewGuid().ToString("N");
    sessions[startId] = user;
    return Results.Json(new { Success = true, WebVersion = webVersion, StartUrl = BaseUrl(request) + "/Home/Index", MainUrl = BaseUrl(request), StartId = startId }, asWritten);
});

app.MapPost("/Account/Logoff", async (HttpRequest request) =>
    Results.Json(new { Success = devices.TryRemove((string?)(await JsonNode.ParseAsync(request.Body))?["id"] ?? "", out _) }, asWritten));

app.MapPost("/Account/GetNotificationCount", async (HttpRequest request) =>
    Find(await JsonNode.ParseAsync(request.Body)) is JsonObject user
        ? Results.Json(new { Count = Notifications(user).Count(n => !(bool)n["Read"]!) }, asWritten)
        : Results.Unauthorized());

// The app posts the StartId form here; the session cookie then opens the user's pages.
app.MapPost("/Home/Index", (HttpContext context) =>
{
    var form = context.Request.Form;
    if (!sessions.TryGetValue(form["id"].ToString(), out var user))
        return Results.Unauthorized();
    context.Response.Cookies.Append("session", form["id"].ToString());
    return Page(user, Guid.TryParse(form["notificationId"], out var notificationId) ? notificationId.ToString() : null);
});

app.MapGet("/Home/Index/{id?}", (HttpContext context, string? id) =>
    sessions.TryGetValue(context.Request.Cookies["session"] ?? "", out var user) ? Page(user, id) : Results.Unauthorized());

IResult Page(JsonObject user, string? notificationId)
{
    var shown = Notifications(user).FirstOrDefault(n => (string?)n["Id"] == notificationId);
    if (shown != null)
        shown["Read"] = true;
    Func<string, string> text = WebUtility.HtmlEncode;
    var html = $"""
        <html><head><script>function DeviceBackPressed() {"{"} history.back(); {"}"}</script></head><body>
        <h1>{text((string)user["UserName"]!)}</h1>
        {(shown == null ? "" : $"<h2>{text((string)shown["Title"]!)}</h2><p>{text((string)shown["Body"]!)}</p>")}
        <ul>{string.Concat(Notifications(user).Select(n => $"<li><a href=\"/Home/Index/{n["Id"]}\">{((bool)n["Read"]! ? "" : "* ")}{text((string)n["Title"]!)}</a></li>"))}</ul>
        <a href="callnative?m=Toast&amp;message=Merhaba">Toast</a> <a href="callnative?m=Alert&amp;title=Bilgi&amp;message=Merhaba">Alert</a>
        <a href="callnative?m=ShowLoading">ShowLoading</a> <a href="callnative?m=HideLoading">HideLoading</a>
        <a href="callnative?m=ClearNotifications">ClearNotifications</a> <a href="callnative?m=CallNumber&amp;number=4440000">CallNumber</a>
        <a href="callnative?m=CurrentUrl&amp;url=%2FHome%2FIndex">CurrentUrl</a> <a href="callnative?m=ReLogin">ReLogin</a>
        <a href="callnative?m=Logoff">Logoff</a> <a href="callnative?m=Close">Close</a>
        <button onclick="jsBridge.invokeAction('m=Toast&message=Merhaba')">Toast</button>
        </body></html>
        """;
    return Results.Content(html, "text/html; charset=utf-8");
}

app.Run();
