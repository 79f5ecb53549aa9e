// STAND-IN: not the real services. One small in-memory server that plays the certificate authority's
// services and reports APIs, the WooCommerce shop's REST API and the main site's sign-in, so that the
// API's jobs run on this machine. Only the routes that the API's repositories call are served.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.IdentityModel.Tokens;

namespace CertCentralStandIn;

public static class StandInServer
{
    public static void Main(string[] args) => Create(args).Run();

    /// <summary>Builds the stand-in; its settings and seed.json are read from the content root.</summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var store = new Store(JsonNode.Parse(File.ReadAllText(Path.Combine(builder.Environment.ContentRootPath, "seed.json")))!.AsObject());
        builder.Services.AddSingleton(store);
        var app = builder.Build();
        var config = app.Configuration;
        var shopAuthorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(config["Woocommerce:Key"] + ":" + config["Woocommerce:Secret"]));

        app.Use(async (context, next) =>
        {
            var path = context.Request.Path.Value ?? "";
            if ((path.StartsWith("/services/") || path.StartsWith("/reports/")) && context.Request.Headers["X-DC-DEVKEY"] != config["DigicertKey"])
            {
                await Json.Error(401, "access_denied", "Invalid API key.").ExecuteAsync(context);
                return;
            }
            if (path.StartsWith("/wp-json/wc/") && context.Request.Headers.Authorization != shopAuthorization)
            {
                await Json.Error(401, "woocommerce_rest_cannot_view", "Invalid consumer key or secret.").ExecuteAsync(context);
                return;
            }
            await next();
        });

        // Sign-in: an HS256 token signed with the jwt settings, carrying the claims given in the body.
        app.MapPost("/signin", async (HttpRequest request) =>
        {
            var body = await Json.Body(request);
            var claims = new List<Claim>
            {
                new Claim("id", Json.Text(body["id"]) ?? ""),
                new Claim("email", Json.Text(body["email"]) ?? ""),
                new Claim("name", Json.Text(body["name"]) ?? "")
            };
            var roles = body["roles"] as JsonArray ?? new JsonArray(body["roles"]?.DeepClone());
            claims.AddRange(roles.Where(r => r != null).Select(r => new Claim("roles", Json.Text(r))));
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(config["jwt:Key"]!));
            var token = new JwtSecurityToken(config["jwt:Issuer"], null, claims, DateTime.UtcNow, DateTime.UtcNow.AddHours(1),
                new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
            return Results.Json(new JsonObject { ["token"] = new JwtSecurityTokenHandler().WriteToken(token) });
        });

        ServicesApi.Map(app, store);
        ReportsApi.Map(app, store);
        ShopApi.Map(app, store);
        return app;
    }
}

/// <summary>The stand-in's state, kept in memory; every route locks it while it reads or changes it.</summary>
public class Store
{
    private int _lastId = 100;
    public readonly JsonObject Seed;
    public readonly CertificateAuthority Authority = new CertificateAuthority();
    public readonly Dictionary<int, JsonObject> Organizations = new();
    public readonly Dictionary<int, JsonObject> Orders = new();
    public readonly Dictionary<int, IssuedCertificate> Certificates = new();
    public readonly List<JsonObject> Requests = new();
    public readonly Dictionary<int, JsonObject> Domains = new();
    public readonly Dictionary<int, JsonObject> Users = new();
    public readonly Dictionary<int, JsonObject> Reports = new();
    public readonly Dictionary<int, JsonObject> ReportRuns = new();
    public readonly List<JsonObject> ShopOrders = new();

    public Store(JsonObject seed)
    {
        Seed = seed;
    }

    public int NextId() => ++_lastId;

    /// <summary>Runs the action on the item with this id under the store's lock, or answers 404 naming what is missing.</summary>
    public IResult With(Dictionary<int, JsonObject> items, int id, string what, Func<JsonObject, IResult> action)
    {
        lock (this)
            return items.TryGetValue(id, out var item) ? action(item) : Json.NotFound(what);
    }

    public JsonArray SeedArray(string name) => Seed[name]!.AsArray();
}

public static class Json
{
    public static async Task<JsonObject> Body(HttpRequest request)
    {
        try
        {
            return await JsonNode.ParseAsync(request.Body) as JsonObject ?? new JsonObject();
        }
        catch (JsonException)
        {
            return new JsonObject();
        }
    }

    public static IResult Error(int status, string code, string message) =>
        Results.Json(new JsonObject { ["errors"] = new JsonArray(new JsonObject { ["code"] = code, ["message"] = message }) }, statusCode: status);

    public static IResult NotFound(string what) => Error(404, "not_found", what + " not found.");

    public static string Text(JsonNode node) => node?.ToString();

    public static int? Int(JsonNode node)
    {
        try
        {
            return node?.GetValue<int>();
        }
        catch (Exception e) when (e is InvalidOperationException or FormatException)
        {
            return int.TryParse(Text(node), out var value) ? value : null;
        }
    }

    public static string Date(DateTime date) => date.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss+00:00");

    public static JsonArray Array(IEnumerable<JsonNode> nodes) => new JsonArray(nodes.Select(n => n?.DeepClone()).ToArray());

    /// <summary>True where the query's value is empty or the text holds it, ignoring case.</summary>
    public static bool Matches(string query, params string[] texts) =>
        string.IsNullOrEmpty(query) || texts.Any(t => t != null && t.Contains(query, StringComparison.OrdinalIgnoreCase));
}
