// Replacement of the EVMETIA back end, written for this app: what EvmetiaRestService and ChatService call, plus
// the one thing a client's app does (post a request). data.json is loaded at start and kept in memory.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.FileProviders;

public static class EvmetiaServer
{
    public static void Main(string[] args) => Create(args, AppContext.BaseDirectory).Run();

    public static WebApplication Create(string[] args, string folder)
    {
        var data = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "data.json")))!;
        var users = data["users"]!.AsArray();
        var pharmacies = data["pharmacies"]!.AsArray();
        var requests = data["requests"]!.AsArray();
        var tokens = new ConcurrentDictionary<string, JsonNode>();

        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSignalR();
        var app = builder.Build();
        app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(folder, "uploads")), RequestPath = "/uploads" });
        app.MapHub<ChatHub>("/hubs/chat");

        string Token(HttpRequest request) => request.Headers.Authorization.ToString().Replace("Bearer ", "");
        JsonNode? Caller(HttpRequest request) => tokens.TryGetValue(Token(request), out var user) ? user : null;
        async Task<JsonNode> Body(HttpRequest request) =>
            JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync(), new JsonNodeOptions { PropertyNameCaseInsensitive = true })!;
        IResult Json(IEnumerable<JsonNode?> nodes)
        {
            lock (requests)
                return Results.Content(new JsonArray(nodes.Select(n => n!.DeepClone()).ToArray()).ToJsonString(), "application/json");
        }

        // A new random token per login or refresh. No subscriptions are kept, so no user is valid.
        IResult SignIn(JsonNode user)
        {
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = user;
            var signedIn = user.DeepClone().AsObject();
            signedIn.Remove("pin");
            signedIn["token"] = token;
            signedIn["isValid"] = false;
            return Results.Content(signedIn.ToJsonString(), "application/json");
        }

        app.MapPost("/api/Account/token", async (HttpRequest request) =>
        {
            var login = await Body(request);
            var user = users.FirstOrDefault(u => (string?)u!["username"] == (string?)login["username"] && (string?)u!["pin"] == (string?)login["password"]);
            return user == null ? Results.NotFound() : SignIn(user);
        });

        app.MapPost("/api/Account/refreshtoken", (HttpRequest request) =>
        {
            var user = Caller(request);
            if (user == null)
                return Results.Unauthorized();
            tokens.TryRemove(Token(request), out _);
            return SignIn(user);
        });

        app.MapGet("/api/RequestLocations", (HttpRequest request) =>
        {
            var user = Caller(request);
            return user == null ? Results.Unauthorized() : Json(requests.Where(r => (string?)r!["pharmacien"] == (string?)user["username"]));
        });

        app.MapPost("/api/ResponseLocations", async (HttpRequest request) =>
        {
            var user = Caller(request);
            if (user == null)
                return Results.Unauthorized();
            var response = await Body(request);
            lock (requests)
            {
                var answered = requests.FirstOrDefault(r => (int)r!["id"]! == (int?)response["requestLocationId"] && (string?)r["pharmacien"] == (string?)user["username"]);
                if (answered == null)
                    return Results.NotFound();
                answered["statut"] = 1;
                answered["response"] = response;
                return Results.Content(response.ToJsonString(), "application/json");
            }
        });

        app.MapGet("/api/PharmacieGardes/{ville}", (string ville) =>
            Json(pharmacies.Where(p => (string?)p!["ville"] == ville && (bool)p["garde"]!)));

        // What a client's app does: a new request for a pharmacist, announced to every hub client.
        app.MapPost("/api/RequestLocations", async (HttpRequest request, IHubContext<ChatHub> hub) =>
        {
            var posted = await Body(request);
            JsonObject created;
            lock (requests)
            {
                created = new JsonObject
                {
                    ["id"] = requests.Max(r => (int)r!["id"]!) + 1,
                    ["pharmacien"] = (string?)posted["pharmacien"],
                    ["dateRequete"] = DateTime.Now.ToString("s"),
                    ["statut"] = 0,
                    ["fileName"] = (string?)posted["fileName"],
                    ["comments"] = (string?)posted["comments"],
                    ["products"] = posted["products"]?.DeepClone() ?? new JsonArray()
                };
                requests.Add(created);
            }
            await hub.Clients.All.SendAsync("ReceiveMessage", "EVMETIA", $"Nouvelle demande {created["id"]}");
            return Json(new[] { created });
        });

        return app;
    }
}

public class ChatHub : Hub
{
    public Task SendMessage(string user, string message) => Clients.All.SendAsync("ReceiveMessage", user, message);
}
