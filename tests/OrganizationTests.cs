/*
 * Exercises the organization endpoints over HTTP through the shared ApiTest helpers. Each test
 * creates its own organization under a unique contact email, so results do not depend on other
 * tests. Listing is scoped by the token's email, so MyOrganizationIds is the check for creation,
 * deactivation and activation. The tests also pin down refusals: tokenless calls, an unknown or
 * missing id header, a create body holding only a country, and an empty contacts list.
 */
using Xunit;

namespace DigicertIntegration.Tests;

public class OrganizationTests : ApiTest
{
    public OrganizationTests(ApiFixture fixture) : base(fixture)
    {
    }

    /// <summary>
    /// Lists the organizations visible to a token issued for the given email and keeps only their
    /// ids. An email with no listed organizations yields an empty list, which the deactivate test
    /// relies on.
    /// </summary>
    private async Task<List<int>> MyOrganizationIds(string email) =>
        Success(await Call(HttpMethod.Get, "/api/v1/Organization", token: await Token(email))).Select(o => (int)o["id"]).ToList();

    [Fact]
    public async Task CreateOrganization_ReturnsTheNewId()
    {
        // A unique email keeps the listing down to exactly this organization, so the equality
        // check fails if ids from another test leak in.
        var email = Unique("create") + "@example.com";
        var id = await CreateOrganization(Unique("Org"), email);
        Assert.Equal(new[] { id }, await MyOrganizationIds(email));

        // Sent without a token and with only a country in the body. The test only requires
        // isSuccess to be false, not any particular message.
        var refused = await Call(HttpMethod.Post, "/api/v1/Organization/CreateOrganization", new { country = "us" });
        Assert.False((bool)refused["isSuccess"]);
    }

    [Fact]
    public async Task DeactivateAndActivate_ChangeWhetherItIsListed()
    {
        var email = Unique("state") + "@example.com";
        var id = await CreateOrganization(Unique("Org"), email);

        // Both toggles are first checked to refuse a tokenless call before the real token is
        // fetched.
        await RefusedWithoutToken(HttpMethod.Put, "/api/v1/Organization/DeactivateOrganization", headers: ("id", id));
        await RefusedWithoutToken(HttpMethod.Put, "/api/v1/Organization/ActivateOrganization", headers: ("id", id));
        var token = await Token(email);
        Success(await Call(HttpMethod.Put, "/api/v1/Organization/DeactivateOrganization", token: token, headers: ("id", id)));
        // A deactivated organization drops out of the owner's listing entirely, which is how the
        // state change is observed.
        Assert.Empty(await MyOrganizationIds(email));
        Success(await Call(HttpMethod.Put, "/api/v1/Organization/ActivateOrganization", token: token, headers: ("id", id)));
        Assert.Equal(new[] { id }, await MyOrganizationIds(email));

        // Activating id 1, an organization this test did not create, must come back with isSuccess
        // false.
        Assert.False((bool)(await Call(HttpMethod.Put, "/api/v1/Organization/ActivateOrganization", token: token, headers: ("id", 1)))["isSuccess"]);
        // Without the id header, the deactivate call must also come back with isSuccess false.
        Assert.False((bool)(await Call(HttpMethod.Put, "/api/v1/Organization/DeactivateOrganization", token: token))["isSuccess"]);
    }

    [Fact]
    public async Task GetOrganizations_KeepsThoseOfTheTokensEmail()
    {
        var email = Unique("mine") + "@example.com";
        var mine = await CreateOrganization(Unique("Mine"), email);
        // A second organization under another unique email must not appear in the first email's
        // listing.
        await CreateOrganization(Unique("Theirs"), Unique("theirs") + "@example.com");

        var organizations = Success(await Call(HttpMethod.Get, "/api/v1/Organization", token: await Token(email)));
        var organization = Assert.Single(organizations);
        Assert.Equal(mine, (int)organization["id"]);
        // The returned organization carries its contact under organization_contact, whose email
        // must match the token's.
        Assert.Equal(email, (string)organization["organization_contact"]["email"]);
    }

    [Fact]
    public async Task Contacts_AreReadAndReplaced()
    {
        // The contact email given at creation reappears as the technical contact, and this read is
        // made without a token.
        var id = await CreateOrganization(Unique("Org"), "first@example.com");
        Assert.Equal("first@example.com", (string)Success(await Call(HttpMethod.Get, $"/api/v1/Organization/{id}/contacts"))["technical_contact"]["email"]);

        // Replacing contacts needs a token for the creation email, so this tokenless attempt must
        // be refused.
        await RefusedWithoutToken(HttpMethod.Put, $"/api/v1/Organization/{id}/contacts", new { contacts = new[] { new { first_name = "Eve", email = "eve@example.com" } } });
        // After the replacement, the technical contact's email is that of the new contact.
        Success(await Call(HttpMethod.Put, $"/api/v1/Organization/{id}/contacts", new { contacts = new[] { new { first_name = "Dee", email = "dee@example.com" } } }, await Token("first@example.com")));
        Assert.Equal("dee@example.com", (string)Success(await Call(HttpMethod.Get, $"/api/v1/Organization/{id}/contacts"))["technical_contact"]["email"]);
    }

    [Fact]
    public async Task UpdateContacts_RefusedWithEmptyListReturnsTheMessage()
    {
        var id = await CreateOrganization(Unique("Org"), "first@example.com");
        // An empty contacts array is rejected with a fixed message that the assertion compares
        // exactly, so any change to the wording breaks this test.
        var result = await Call(HttpMethod.Put, $"/api/v1/Organization/{id}/contacts", new { contacts = new object[0] }, await Token("first@example.com"));
        Assert.False((bool)result["isSuccess"]);
        Assert.Equal("At least one contact is required.", (string)result["message"]);
    }
}
