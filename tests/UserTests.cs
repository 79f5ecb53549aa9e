/*
 * Tests the user endpoints: token validation, reading claims through Me, and admin-token
 * operations that add, search, edit, change roles of and delete users. AddUser creates a user
 * whose email and username derive from a unique last name and returns the new id. UserInfo reads
 * that user back by id without a token. The edit, role and delete tests each first check that a
 * tokenless call is refused, then make the change and confirm it through UserInfo. Finally, each
 * checks that the same call against id 1 or an already deleted user reports failure.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace DigicertIntegration.Tests;

public class UserTests : ApiTest
{
    public UserTests(ApiFixture fixture) : base(fixture)
    {
    }

    private async Task<int> AddUser(string lastName)
    {
        // Role id 3 is requested under the Accesss_Roles key, and UserInfo later reports it under
        // access_roles.
        var result = await Call(HttpMethod.Post, "/api/v1/User/AddUser",
            new { first_name = "Carl", last_name = lastName, email = lastName + "@example.com", username = lastName, Accesss_Roles = new[] { new { Id = 3 } } },
            await Token("admin@example.com"));
        return (int)Success(result)["id"];
    }

    /// <summary>
    /// The id goes in the query string and no token is sent. For a deleted user, the result holds
    /// an errors array with code not_found instead of user fields.
    /// </summary>
    private async Task<JToken> UserInfo(int id) => Success(await Call(HttpMethod.Get, "/api/v1/User/UserInfoById?id=" + id));

    [Fact]
    public async Task ValidateToken_RefusesAMissingTokenAndAcceptsASignedOne()
    {
        // Send gives the raw response so that the 401 status itself can be checked. The response
        // is disposed when the test ends.
        using var refused = await Send(HttpMethod.Get, "/api/v1/User/ValidateToken");
        Assert.Equal(401, (int)refused.StatusCode);

        var result = await Call(HttpMethod.Get, "/api/v1/User/ValidateToken", token: await Token("ann@example.com"));
        // With a valid token, the payload is just the boolean true.
        Assert.True((bool)Success(result));
    }

    [Fact]
    public async Task Me_ReadsTheTokensClaims()
    {
        var me = Success(await Call(HttpMethod.Get, "/api/v1/User/Me", token: await Token("me@example.com")));
        Assert.Equal("me@example.com", (string)me["data"]["user_Email"]);
        // The id claim comes back as the string 42, not a number, and the first role is customer.
        Assert.Equal("42", (string)me["data"]["id"]);
        Assert.Equal("customer", (string)me["roles"][0]);
    }

    [Fact]
    public async Task AddUser_ThenUserInfoByIdReadsItBack()
    {
        var lastName = Unique("add");
        var user = await UserInfo(await AddUser(lastName));
        Assert.Equal(lastName + "@example.com", (string)user["email"]);
        Assert.Equal(3, (int)user["access_roles"][0]["id"]);

        // A body with only a first name is refused even with the admin token.
        var refused = await Call(HttpMethod.Post, "/api/v1/User/AddUser", new { first_name = "Carl" }, await Token("admin@example.com"));
        Assert.False((bool)refused["isSuccess"]);
    }

    [Fact]
    public async Task AllUsers_FiltersBySearch()
    {
        var lastName = Unique("search");
        var id = await AddUser(lastName);
        await AddUser(Unique("other"));

        // The search text is the unique last name, so exactly one user must match; the other added
        // user shows that non-matching names are filtered out.
        var users = Success(await Call(HttpMethod.Get, "/api/v1/User?text=" + lastName))["users"];
        Assert.Equal(id, (int)Assert.Single(users)["id"]);
    }

    [Fact]
    public async Task EditUser_ChangesTheGivenFields()
    {
        var id = await AddUser(Unique("edit"));
        await RefusedWithoutToken(HttpMethod.Put, "/api/v1/User/EditUser?id=" + id, new { first_name = "Mallory" });
        var token = await Token("admin@example.com");
        // first_name and job_title are changed in one call, and both are checked after the user is
        // read back.
        Success(await Call(HttpMethod.Put, "/api/v1/User/EditUser?id=" + id, new { first_name = "Carlos", job_title = "Engineer" }, token));
        var user = await UserInfo(id);
        Assert.Equal("Carlos", (string)user["first_name"]);
        Assert.Equal("Engineer", (string)user["job_title"]);
        // Editing id 1 with the admin token must report failure.
        Assert.False((bool)(await Call(HttpMethod.Put, "/api/v1/User/EditUser?id=1", new { first_name = "Carlos" }, token))["isSuccess"]);
    }

    [Fact]
    public async Task ChangeUserRole_ReplacesTheRoles()
    {
        var id = await AddUser(Unique("role"));
        await RefusedWithoutToken(HttpMethod.Put, "/api/v1/User/ChangeUserRole?id=" + id, new { Id = 1 });
        var token = await Token("admin@example.com");
        Success(await Call(HttpMethod.Put, "/api/v1/User/ChangeUserRole?id=" + id, new { Id = 5 }, token));
        // Assert.Single shows the roles were replaced rather than appended: role 3 from AddUser is
        // gone and only 5 remains.
        Assert.Equal(5, (int)Assert.Single((await UserInfo(id))["access_roles"])["id"]);
        Assert.False((bool)(await Call(HttpMethod.Put, "/api/v1/User/ChangeUserRole?id=1", new { Id = 5 }, token))["isSuccess"]);
    }

    [Fact]
    public async Task DeleteUser_RemovesIt()
    {
        var id = await AddUser(Unique("delete"));
        await RefusedWithoutToken(HttpMethod.Delete, "/api/v1/User/DeleteUser?id=" + id);
        var token = await Token("admin@example.com");
        Success(await Call(HttpMethod.Delete, "/api/v1/User/DeleteUser?id=" + id, token: token));
        Assert.Equal("not_found", (string)(await UserInfo(id))["errors"][0]["code"]);
        // Deleting the same id a second time must report failure.
        Assert.False((bool)(await Call(HttpMethod.Delete, "/api/v1/User/DeleteUser?id=" + id, token: token))["isSuccess"]);
    }
}
