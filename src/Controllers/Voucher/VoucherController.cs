/*
 * Exposes one endpoint under api/v1/Voucher that reads an id and lang from request headers. It
 * asks IVoucherRepository for that voucher's order details and returns the APIResult in a 200
 * response.
 */
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.Repositories.IVoucherRepository;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Hosting;

namespace DigicertIntegration.Controllers.Voucher
{
    [ApiController]
    [Route("api/v1/[controller]")]
    public class VoucherController : ControllerBase
    {
        private readonly IVoucherRepository _IVoucherRepository;
        public VoucherController(IWebHostEnvironment iWebHostInviroment, IVoucherRepository iVoucherRepository)
        {
            _IVoucherRepository = iVoucherRepository;
        }

        /// <summary>
        /// List Orders. 
        /// https://dev.digicert.com/en/certcentral-apis/reporting-api/get-orders-generic.html 
        /// </summary>
        /// <returns>The list of Orders</returns>
        [HttpGet("GetVoucherOrderDetails")]
        public async Task<IActionResult> ListOrders([FromHeader] int id,
            [FromHeader] string lang)
        {
            // Clients reach this action through the route GetVoucherOrderDetails, not the method
            // name ListOrders. A missing id header binds as 0.
            APIResult _APIResult = await _IVoucherRepository.GetVoucherOrderDetails(id, lang);
            return Ok(_APIResult);
        }
    }
}
