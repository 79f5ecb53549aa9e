using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using CertCentralStandIn;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DigicertIntegration.Tests;

public class OrderTests : ApiTest
{
    public OrderTests(ApiFixture fixture) : base(fixture)
    {
    }

    private Store StandInStore => Fixture.StandIn.Services.GetRequiredService<Store>();

    private int ShopOrderCount()
    {
        // The routes lock this same object, so the count cannot be read while a request is adding
        // a shop order.
        lock (StandInStore)
            return StandInStore.ShopOrders.Count;
    }

    private async Task<(int Organization, int Order, string CommonName)> NewOrder(string email = "orders@example.com")
    {
        var organization = await CreateOrganization(Unique("Org"), email);
        var commonName = Unique("www.") + ".example.test";
        // The same email serves as the organization's contact and as the order's contact.
        return (organization, await PlaceOrder(organization, commonName, email), commonName);
    }

    /// <summary>Adds a pending request that the provider holds for no order yet.</summary>
    private void AddRequest(string commonName, int? organization, string requester)
    {
        lock (StandInStore)
            StandInStore.Requests.Add(new JsonObject
            {
                ["id"] = StandInStore.NextId(),
                ["date"] = "2026-12-01T00:00:00+00:00",
                ["status"] = "pending",
                ["order"] = new JsonObject
                {
                    ["id"] = StandInStore.NextId(),
                    ["certificate"] = new JsonObject { ["common_name"] = commonName },
                    ["organization"] = organization == null ? null : new JsonObject { ["id"] = organization, ["name"] = "Org" },
                    ["product"] = new JsonObject { ["name"] = "Basic OV SSL" }
                },
                ["requester"] = new JsonObject { ["email"] = requester }
            });
    }

    private static X509Certificate2 Pem(string pem) => X509Certificate2.CreateFromPem(pem);

    [Fact]
    public async Task CreateOrder_ForAnExistingOrganization_PlacesItAndPostsTheShopOrder()
    {
        // Counted first because earlier tests have already added shop orders to the shared store.
        var shopOrders = ShopOrderCount();
        var (organization, order, commonName) = await NewOrder();

        var info = await OrderInfo(order);
        Assert.Equal(organization, (int)info["organization"]["id"]);
        Assert.Equal("Basic OV SSL", (string)info["product"]["name"]);
        Assert.Equal(shopOrders + 1, ShopOrderCount());
        lock (StandInStore)
            Assert.Equal("350.00", (string)StandInStore.ShopOrders.Last()["total"]);
    }

    [Fact]
    public async Task CreateOrder_ForANewOrganizationByName_CreatesTheOrganization()
    {
        var name = Unique("New Org ");
        var email = Unique("new") + "@example.com";
        // The organization is given by name instead of id, so the API has to create it before
        // placing the order.
        var result = await Call(HttpMethod.Post, "/api/v1/Order/digicert-basic-ev", OrderBody(new { name, country = "us", contacts = Contact(email) }, "www.new.example.test"));
        Success(result);

        // The email is unique, so the user's organization list must hold exactly the organization
        // just created.
        var organizations = Success(await Call(HttpMethod.Get, "/api/v1/Organization", token: await Token(email)));
        Assert.Equal(name, (string)Assert.Single(organizations)["name"]);
        Assert.Equal(name, (string)(await OrderInfo((int)result["id"]))["organization"]["name"]);
    }

    [Fact]
    public async Task ListOrders_HoldsThePlacedOrder()
    {
        var (_, order, commonName) = await NewOrder();
        var orders = Success(await Call(HttpMethod.Get, "/api/v1/Order/ListOrders"))["orders"];
        // The list also holds other tests' orders, so this order is picked out by its id.
        Assert.Equal(commonName, (string)orders.Single(o => (int)o["id"] == order)["certificate"]["common_name"]);
    }

    [Fact]
    public async Task OrderInfo_ReturnsTheCertificateOfTheOrder()
    {
        var (_, order, commonName) = await NewOrder();
        var certificate = (await OrderInfo(order))["certificate"];
        Assert.Equal(commonName, (string)certificate["common_name"]);
        // The common name comes first, followed by the "mail." name that OrderBody adds.
        Assert.Equal(new[] { commonName, "mail." + commonName }, certificate["dns_names"].Select(n => (string)n));
    }

    [Fact]
    public async Task ChangeDCVMethod_StoresTheMethod()
    {
        var (_, order, _) = await NewOrder();
        Success(await Call(HttpMethod.Put, "/api/v1/Order/ChangeDCVMethod?orderId=" + order, new { dcv_method = "dns-txt-token" }));
        Assert.Equal("dns-txt-token", (string)(await OrderInfo(order))["dcv_method"]);
    }

    [Fact]
    public async Task ValidationStatus_ListsTheOrdersDomainsWithTheMethod()
    {
        var (_, order, commonName) = await NewOrder();
        var status = Success(await Call(HttpMethod.Get, "/api/v1/Order/ValidationStatus?id=" + order));
        // OrderBody names no validation method, so "email" is what the order ends up with.
        Assert.Equal("email", (string)status["dcv_method"]);
        Assert.Equal(new[] { commonName, "mail." + commonName }, status["domains"].Select(d => (string)d["name"]));
    }

    [Fact]
    public async Task ReissueCertificate_ThenListReissues()
    {
        var (_, order, commonName) = await NewOrder();
        var reissue = Success(await Call(HttpMethod.Post, "/api/v1/Order/ReissueCertificate?orderId=" + order, new { common_name = commonName, csr = Csr(commonName) }));

        var reissues = Success(await Call(HttpMethod.Get, "/api/v1/Order/ListReissues?orderId=" + order));
        var listed = Assert.Single(reissues);
        Assert.Equal((int)reissue["id"], (int)listed["certificateId"]);
        // Two SANs: the common name and the "mail." name.
        Assert.Equal(2, (int)listed["sans"]);
        // After the reissue, the order reports the reissued certificate as its current one.
        Assert.Equal((int)reissue["id"], (int)(await OrderInfo(order))["certificate"]["id"]);
    }

    [Fact]
    public async Task DuplicateCertificate_ThenListDuplicates()
    {
        var (_, order, commonName) = await NewOrder();
        var duplicate = Success(await Call(HttpMethod.Post, "/api/v1/Order/DuplicateCertificate?id=" + order, new { csr = Csr("other.name") }));
        // The refused duplicate must not appear in the list: Single below would fail on two
        // entries.
        Assert.False((bool)(await Call(HttpMethod.Post, "/api/v1/Order/DuplicateCertificate?id=" + order, new { csr = "not a csr" }))["isSuccess"]);

        var duplicates = Success(await Call(HttpMethod.Get, "/api/v1/Order/ListDuplicates?orderId=" + order))["certificates"];
        var listed = Assert.Single(duplicates);
        Assert.Equal((int)duplicate["id"], (int)listed["id"]);
        // The duplicate carries the order's common name, not the "other.name" its CSR was made
        // for.
        Assert.Equal(commonName, (string)listed["common_name"]);
    }

    [Fact]
    public async Task RevokeOrderCertificates_RevokesOnceAndRefusesAgain()
    {
        var (_, order, _) = await NewOrder();
        var certificate = (int)(await OrderInfo(order))["certificate"]["id"];

        await RefusedWithoutToken(HttpMethod.Put, "/api/v1/Order/RevokeOrderCertificates?certId=" + certificate, new { revocation_reason = "key_compromise" });
        // The refused call must leave the certificate unrevoked.
        Assert.Equal("issued", (string)(await OrderInfo(order))["status"]);
        var token = await Token("orders@example.com");
        Success(await Call(HttpMethod.Put, "/api/v1/Order/RevokeOrderCertificates?certId=" + certificate, new { revocation_reason = "key_compromise" }, token));
        Assert.Equal("revoked", (string)(await OrderInfo(order))["status"]);
        var again = await Call(HttpMethod.Put, "/api/v1/Order/RevokeOrderCertificates?certId=" + certificate, new { revocation_reason = "key_compromise" }, token);
        // A second revocation is answered with 200 and this message instead of changing anything.
        Assert.Equal($"Certificate {certificate} is already revoked.", (string)again["message"]);
    }

    [Fact]
    public async Task UpdateCSR_ReplacesTheOrdersCsr()
    {
        var (_, order, commonName) = await NewOrder();
        var csr = Csr(commonName);
        Success(await Call(HttpMethod.Post, "/api/v1/Order/UpdateCSR?id=" + order, new { csr }));
        // The CSR must come back exactly as it was sent.
        Assert.Equal(csr, (string)(await OrderInfo(order))["certificate"]["csr"]);

        var refused = await Call(HttpMethod.Post, "/api/v1/Order/UpdateCSR?id=" + order, new { csr = "not a csr" });
        Assert.False((bool)refused["isSuccess"]);
        Assert.Equal("The CSR could not be parsed.", (string)refused["message"]);
    }

    [Fact]
    public async Task MyOrders_KeepsTheUsersOrdersMatchingTheSearch()
    {
        var email = Unique("my") + "@example.com";
        var (organization, order, commonName) = await NewOrder(email);
        // A second order for the same user under another name, so the search below must keep only
        // one of the two.
        await PlaceOrder(organization, Unique("api.") + ".example.test", email);

        var orders = Success(await Call(HttpMethod.Post, "/api/v1/Order/MyOrders", new { Search = commonName }, await Token(email)));
        var mine = Assert.Single(orders);
        Assert.Equal(order, (int)mine["orderId"]);
        Assert.Equal("Basic OV SSL", (string)mine["product"]);

        var pending = Unique("queued.") + ".example.test";
        // The requester is a different email; the request can only match this user through its
        // organization.
        AddRequest(pending, organization, "someone@example.com");
        var requested = Assert.Single(Success(await Call(HttpMethod.Post, "/api/v1/Order/MyOrders", new { Search = pending }, await Token(email))));
        Assert.Equal("Waiting admin approval", (string)requested["currentStage"]);
    }

    [Fact]
    public async Task MyOrders_ForAUserWithoutOrganizationIsEmpty()
    {
        // Leaves at least one order in the store that belongs to a different user.
        await NewOrder();
        var email = Unique("none") + "@example.com";
        Assert.Empty(Success(await Call(HttpMethod.Post, "/api/v1/Order/MyOrders", new { }, await Token(email))));

        var pending = Unique("own.") + ".example.test";
        // With no organization, the request can only reach the user through its requester email.
        AddRequest(pending, null, email);
        Assert.Equal(pending, (string)Assert.Single(Success(await Call(HttpMethod.Post, "/api/v1/Order/MyOrders", new { }, await Token(email))))["certificateName"]);
    }

    [Fact]
    public async Task WoocommerceOrder_PostsTheShopOrderWithItsTotal()
    {
        // Sent straight to the shop route with no certificate: quantity 3 of variation 112.
        var result = await Call(HttpMethod.Post, "/api/v1/Order/WoocommerceOrder", new { line_items = new[] { new { product_id = 11, variation_id = 112, quantity = 3 } } });
        var id = (int)Success(result)["id"];
        lock (StandInStore)
            Assert.Equal("990.00", (string)StandInStore.ShopOrders.Single(o => (int)o["id"] == id)["total"]);
    }

    [Fact]
    public async Task DownloadCertificate_IsAPemForTheCommonName()
    {
        var (_, order, commonName) = await NewOrder();
        await RefusedWithoutToken(HttpMethod.Get, "/api/v1/Order/DownloadCertificate?certificateId=" + order);
        using var response = await Send(HttpMethod.Get, "/api/v1/Order/DownloadCertificate?certificateId=" + order, token: await Token("orders@example.com"));
        Assert.Equal("application/x-pem-file", response.Content.Headers.ContentType.MediaType);
        Assert.Equal("CN=" + commonName, Pem(await response.Content.ReadAsStringAsync()).Subject);
    }

    [Fact]
    public async Task DownloadCertificateByOrderId_ReturnsThePem()
    {
        var (_, order, commonName) = await NewOrder();
        await RefusedWithoutToken(HttpMethod.Get, "/api/v1/Certificate/DownloadCertificateByOrderId?orderId=" + order);
        var pem = (string)Success(await Call(HttpMethod.Get, "/api/v1/Certificate/DownloadCertificateByOrderId?orderId=" + order, token: await Token("orders@example.com")));
        Assert.Equal("CN=" + commonName, Pem(pem).Subject);
    }

    [Fact]
    public async Task SendValidationEmail_ThenDomainEmailsReadsThemBack()
    {
        var (organization, _, commonName) = await NewOrder();
        var emails = new[] { "admin@" + commonName, "hostmaster@" + commonName };
        // The emails are stored for this domain and organization pair, and DomainEmails reads the
        // same pair back.
        Success(await Call(HttpMethod.Post, $"/api/v1/Order/SendValidationEmail?domain={commonName}&organizationId={organization}", new { email_array = emails }));

        var stored = Success(await Call(HttpMethod.Get, $"/api/v1/Order/DomainEmails?domain={commonName}&organizationId={organization}"));
        Assert.Equal(emails, stored["email_array"].Select(e => (string)e));

        // Two more orders of the same organization; emails sent for the second domain must not
        // show up under the first.
        var first = Unique("first") + ".com.sa";
        var second = Unique("second") + ".com.sa";
        await PlaceOrder(organization, first);
        await PlaceOrder(organization, second);
        Success(await Call(HttpMethod.Post, $"/api/v1/Order/SendValidationEmail?domain={second}&organizationId={organization}", new { email_array = new[] { "admin@" + second } }));
        Assert.Empty(Success(await Call(HttpMethod.Get, $"/api/v1/Order/DomainEmails?domain={first}&organizationId={organization}"))["email_array"]);
    }

    [Fact]
    public async Task SendValidationEmail_ForAnotherOrganizationsDomainFails()
    {
        var (_, _, commonName) = await NewOrder();
        var other = await CreateOrganization(Unique("Other"), "other@example.com");
        var result = await Call(HttpMethod.Post, $"/api/v1/Order/SendValidationEmail?domain={commonName}&organizationId={other}", new { email_array = new[] { "a@b.test" } });
        // The domain belongs to another organization, so sending the validation emails fails.
        Assert.Equal("Failed to resend", (string)result["message"]);
    }

    [Fact]
    public async Task CreateOrder_OfAnUnknownTypeFails()
    {
        var organization = await CreateOrganization(Unique("Org"), "orders@example.com");
        // No certificate type has this name, so the order is refused.
        var result = await Call(HttpMethod.Post, "/api/v1/Order/no-such-certificate", OrderBody(new { id = organization, contacts = Contact("a@b.test") }, "www.unknown.test"));
        Assert.Equal("Failed to create the order", (string)result["message"]);
    }

    [Fact]
    public async Task CreateOrder_WithARefusedCsrFailsWithoutAShopOrder()
    {
        var organization = await CreateOrganization(Unique("Org"), "orders@example.com");
        var shopOrders = ShopOrderCount();
        var result = await Call(HttpMethod.Post, "/api/v1/Order/digicert-basic-ssl", OrderBody(new { id = organization, contacts = Contact("a@b.test") }, "www.bad.test", "not a csr"));
        Assert.False((bool)result["isSuccess"]);
        // The CSR is refused before any shop order is posted, so the count stays the same.
        Assert.Equal(shopOrders, ShopOrderCount());
    }

    [Fact]
    public async Task CreateOrder_WithALineItemTheShopRefusesReturnsItsMessage()
    {
        var organization = await CreateOrganization(Unique("Org"), "orders@example.com");
        // Variation 999 is not in the seed, so the shop answers 400.
        var result = await Call(HttpMethod.Post, "/api/v1/Order/digicert-basic-ssl", OrderBody(new { id = organization, contacts = Contact("a@b.test") }, "www.item.test", variationId: 999));
        Assert.False((bool)result["isSuccess"]);
        // The shop's message reaches the caller unchanged; "1" is the position of the line item it
        // refused.
        Assert.Equal("Line item 1 names no known product and variation.", (string)result["message"]);
    }
}
