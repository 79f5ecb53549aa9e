/*
 * Reads voucher order 501 and checks its name and that it carries exactly two codes, which relies
 * on that voucher existing on the server.
 */
using Xunit;

namespace DigicertIntegration.Tests;

public class VoucherTests : ApiTest
{
    public VoucherTests(ApiFixture fixture) : base(fixture)
    {
    }

    [Fact]
    public async Task GetVoucherOrderDetails_ReturnsTheVoucherOrder()
    {
        var voucher = Success(await Call(HttpMethod.Get, "/api/v1/Voucher/GetVoucherOrderDetails", headers: ("id", 501)));
        Assert.Equal("Partner SSL bundle", (string)voucher["name"]);
        Assert.Equal(2, voucher["codes"].Count());
    }
}
