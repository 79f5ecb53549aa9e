using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CertCentralStandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DigicertIntegration.Tests;

/// <summary>Starts the stand-in on a free loopback port and the API through Program, pointed at it.</summary>
public class ApiFixture : IAsyncLifetime
{
    public WebApplication StandIn { get; private set; }
    public string StandInUrl { get; private set; }
    public HttpClient Client { get; private set; }
    private WebApplicationFactory<Program> _factory;

    public async Task InitializeAsync()
    {
        // Walks up from the test output folder until it finds the folder holding the solution
        // file, so the tests must run from a build output inside the repository.
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "DigicertIntegration.slnx")))
            root = Path.GetDirectoryName(root);
        StandIn = StandInServer.Create(new[] { "--contentRoot", Path.Combine(root, "stubs", "CertCentralStandIn"), "--urls", "http://127.0.0.1:0" });
        await StandIn.StartAsync();
        // Read only after StartAsync, when the listening address carries the port that was
        // actually bound rather than 0.
        StandInUrl = StandIn.Urls.First();
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
        {
            foreach (var host in new[] { "DigicertSystemHost", "DigicertReportHost", "SslMain", "MainSystemHost" })
                builder.UseSetting(host, StandInUrl);
        });
        Client = _factory.CreateClient();
    }

    public async Task DisposeAsync()
    {
        await _factory.DisposeAsync();
        await StandIn.DisposeAsync();
    }
}

/// <summary>
/// xUnit runs the tests within one collection one after another, so tests here share state but
/// never overlap; that is why counts taken before a call stay valid.
/// </summary>
[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFixture>
{
}

[Collection("api")]
public abstract class ApiTest
{
    protected readonly ApiFixture Fixture;

    protected ApiTest(ApiFixture fixture)
    {
        Fixture = fixture;
    }

    /// <summary>
    /// Appends the first 8 hex digits of a new GUID, so Unique("Org") gives something like
    /// "Org3f9a0c1b", which keeps each test's data distinct in the shared store.
    /// </summary>
    protected static string Unique(string name) => name + Guid.NewGuid().ToString("N")[..8];

    /// <summary>Calls the API and returns the APIResult it answered, after checking that its status is 200.</summary>
    protected async Task<JObject> Call(HttpMethod method, string path, object body = null, string token = null, params (string Name, object Value)[] headers)
    {
        using var response = await Send(method, path, body, token, headers);
        // Only the HTTP status is checked here; the API answers failures with 200 as well, so
        // callers check isSuccess and message themselves.
        Assert.Equal(200, (int)response.StatusCode);
        return JObject.Parse(await response.Content.ReadAsStringAsync());
    }

    protected async Task<HttpResponseMessage> Send(HttpMethod method, string path, object body = null, string token = null, params (string Name, object Value)[] headers)
    {
        var request = new HttpRequestMessage(method, path);
        if (body != null)
            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        if (token != null)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // Header values are sent as their ToString text.
        foreach (var (name, value) in headers)
            request.Headers.Add(name, value.ToString());
        return await Fixture.Client.SendAsync(request);
    }

    protected async Task RefusedWithoutToken(HttpMethod method, string path, object body = null, params (string Name, object Value)[] headers)
    {
        // A null token means no Authorization header is sent, which the API must answer with 401.
        using var response = await Send(method, path, body, null, headers);
        Assert.Equal(401, (int)response.StatusCode);
    }

    protected static JToken Success(JObject result)
    {
        // The whole result is passed as the assertion message, so a failure shows the API's own
        // message.
        Assert.True((bool)result["isSuccess"], result.ToString());
        return result["result"];
    }

    /// <summary>Signs in at the stand-in's sign-in route.</summary>
    protected async Task<string> Token(string email)
    {
        using var client = new HttpClient();
        // Every token has id 42 and the customer role; only the email varies, and it decides which
        // organizations and orders the API treats as the user's.
        var answer = await client.PostAsync(Fixture.StandInUrl + "/signin",
            new StringContent(JsonConvert.SerializeObject(new { id = "42", email, name = "Test User", roles = new[] { "customer" } }), Encoding.UTF8, "application/json"));
        return (string)JObject.Parse(await answer.Content.ReadAsStringAsync())["token"];
    }

    protected static string Csr(string commonName)
    {
        // Each call makes a new 2048-bit RSA key and then drops it, so two CSRs for the same name
        // still differ.
        using var key = RSA.Create(2048);
        return new CertificateRequest("CN=" + commonName, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSigningRequestPem();
    }

    protected async Task<int> CreateOrganization(string name, string email)
    {
        var result = await Call(HttpMethod.Post, "/api/v1/Organization/CreateOrganization", new
        {
            name,
            country = "us",
            organization_contact = new { first_name = "Ann", last_name = "Lee", email, telephone = "555-0100" }
        });
        return (int)Success(result)["id"];
    }

    /// <summary>
    /// The organization object is either { id, contacts } for an existing organization or { name,
    /// country, contacts } for a new one; by default the body asks for variation 111 with quantity
    /// 2 and a CSR made for the common name.
    /// </summary>
    protected static object OrderBody(object organization, string commonName, string csr = null, int variationId = 111) => new
    {
        certificate = new { common_name = commonName, dns_names = new[] { "mail." + commonName }, csr = csr ?? Csr(commonName) },
        order_validity = new { years = 1 },
        organization,
        line_items = new { product_id = 11, variation_id = variationId, quantity = 2 },
        shipping_lines = new { method_id = "free_shipping", method_title = "Free", total = "0.00" }
    };

    protected static object Contact(string email) => new[] { new { first_name = "Ann", last_name = "Lee", email, contact_type = "verified_contact" } };

    /// <summary>Places an order for an existing organization and returns the order's id.</summary>
    protected async Task<int> PlaceOrder(int organizationId, string commonName, string email = "orders@example.com")
    {
        var result = await Call(HttpMethod.Post, "/api/v1/Order/digicert-basic-ssl", OrderBody(new { id = organizationId, contacts = Contact(email) }, commonName));
        Success(result);
        // The order's id is read from the top level of the answer, not from its result payload.
        return (int)result["id"];
    }

    protected async Task<JObject> OrderInfo(int orderId) =>
        (JObject)Success(await Call(HttpMethod.Get, "/api/v1/Order/OrderInfo?orderId=" + orderId));
}
