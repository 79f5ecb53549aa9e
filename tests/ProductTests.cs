/*
 * Checks the product catalogue endpoints against fixed expectations: a basic SSL price of 175,
 * exactly two product slugs in a set order, and the variations of product 11 in id order.
 */
using Xunit;

namespace DigicertIntegration.Tests;

public class ProductTests : ApiTest
{
    public ProductTests(ApiFixture fixture) : base(fixture)
    {
    }

    [Fact]
    public async Task ListProductsPrice_ReturnsThePriceList()
    {
        var prices = Success(await Call(HttpMethod.Get, "/api/v1/Product/ListProductsPrice"))["standard_prices"];
        var basic = prices.Single(p => (string)p["name_id"] == "ssl_basic");
        Assert.Equal(175, (int)basic["prices"][0]["cost"]);
    }

    [Fact]
    public async Task Products_KeepsOnlyListedSslProductsWithoutTheProWildcard()
    {
        // Exactly these two slugs must come back, in this order. Any other product in the response
        // fails the test.
        var slugs = Success(await Call(HttpMethod.Get, "/api/v1/Product/Products")).Select(p => (string)p["slug"]).ToList();
        Assert.Equal(new[] { "digicert-basic-ssl", "digicert-secure-site-pro" }, slugs);
    }

    [Fact]
    public async Task ProductVariations_AreOrderedWithTheirAttributes()
    {
        var variations = Success(await Call(HttpMethod.Get, "/api/v1/Product/ProductVariations?prodId=11"));
        Assert.Equal(new[] { 111, 112 }, variations.Select(v => (int)v["id"]));
        // The second variation, id 112, carries the 2 years option in its first attribute.
        Assert.Equal("2 years", (string)variations[1]["attributes"][0]["option"]);
    }
}
