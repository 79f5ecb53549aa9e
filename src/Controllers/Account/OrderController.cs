using DigicertIntegration.Repositories.IOrderRepository;
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.DTOs.OrderDto;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.OpenApi.Models;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Authorization;
using Swashbuckle.AspNetCore.Filters;
using static System.Net.WebRequestMethods;
using File = System.IO.File;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.AspNetCore.Hosting;
using System.IO;
using System;
using Microsoft.Net.Http.Headers;

namespace DigicertIntegration.Controllers.Account
{
    /// <summary>
    /// ApiController makes complex parameters bind from the body and returns 400 on its own when
    /// model validation fails, before any action runs.
    /// </summary>
    [ApiController]
    [Route("api/v1/[controller]")]
    public class OrderController : ControllerBase
    {
        /// <summary>
        /// Every action only forwards its inputs to this repository, so request handling and any
        /// errors live behind IOrderRepository.
        /// </summary>
        private readonly IOrderRepository _IOrderRepository;
        /// <summary>
        /// Instantiate required data
        /// </summary>
        /// <param name="iWebHostInviroment"></param>
        /// <param name="orderRepository"></param>

        public OrderController(IWebHostEnvironment iWebHostInviroment, IOrderRepository orderRepository)
        {
            _IOrderRepository = orderRepository;
        }

        /// <summary>
        /// List all orders
        /// </summary>
        /// <returns></returns>
        /// <url>/api/v1/Order/ListOrders</url>
        /// <param name="lang"></param>
        /// /// <response code="200">Returns all orders</response>
        /// <response code="400">Returns all orders Data Nulled</response>
        /// <response code="401">Returns No Authorization for this API</response>
        [HttpGet("ListOrders")]
        public async Task<IActionResult> ListOrders([FromHeader] string? lang)
        {
            // The result is always wrapped in Ok, so the HTTP status is 200 whatever the
            // repository reports; callers must read success or failure from the APIResult itself.
            // A missing lang header arrives here as null.
            var isRes = await _IOrderRepository.ListOrders(lang);
            return Ok(isRes);

        }

        /// <summary>
        /// Order Details
        /// </summary>
        /// <url>/api/v1/Order/OrderInfo</url>
        /// <returns></returns>
        /// <param name="lang"></param>
        /// <param name="orderId"></param>
        /// /// <response code="200">Returns Order detail</response>
        /// <response code="400">Returns order Data Nulled</response>
        /// <response code="401">Returns No Authorization for this API</response>
        [HttpGet("OrderInfo")]
        public async Task<IActionResult> OrderInfo([FromQuery] int orderId, [FromHeader] string? lang)
        {
            // Only the order id is forwarded; the lang header is accepted but not passed on.
            var isRes = await _IOrderRepository.OrderInfo(orderId);
            return Ok(isRes);

        }

        /// <summary>
        /// Order by Id
        /// </summary>
        /// <url>/api/v1/Order/OrderById</url>
        /// <returns></returns>
        /// <param name="lang"></param>
        /// <param name="token"></param>
        /// /// <response code="200">Returns order</response>
        /// <response code="400">Returns all orders Data Nulled</response>
        /// <response code="401">Returns No Authorization for this API</response>
        [HttpGet("OrderById")]
        public async Task<IActionResult> OrderById([FromHeader] string? token, [FromHeader] string? lang)
        {
            return Ok();
        }

        /// <summary>
        /// Add a note
        /// </summary>
        /// <url>/api/v1/Order/AddNote</url> 
        /// <returns></returns>
        /// <param name="lang"></param>
        /// <param name="token"></param>
        /// /// <response code="200">Created a note</response>
        /// <response code="400">Created a note Data Nulled</response>
        /// <response code="401">Returns No Authorization for this API</response>
        [HttpPost("AddNote")]
        public async Task<IActionResult> AddNote([FromHeader] string? token, [FromHeader] string? lang)
        {
            return Ok();
        }

        /// <summary>
        /// View a note
        /// </summary>
        /// <url>/api/v1/Order/ViewNote</url> 
        /// <returns></returns>
        /// <param name="lang"></param>
        /// <param name="token"></param>
        /// /// <response code="200">Get a note</response>
        /// <response code="400">Get a note Data Nulled</response>
        /// <response code="401">Returns No Authorization for this API</response>
        [HttpGet("ViewNote")]
        public async Task<IActionResult> ViewNote([FromHeader] string? token, [FromHeader] string? lang)
        {
            return Ok();
        }

        /// <summary>
        /// Change DCV
        /// </summary>
        /// <url>/api/v1/Order/ChangeDCVMethod</url> 
        /// <returns></returns> 
        /// <param name="orderId"></param>
        /// <param name="lang"></param>
        /// <param name="DcvPostDto"></param>
        /// /// <response code="200">Changed method</response>
        /// <response code="400">Method Data is Null</response>
        /// <response code="401">Returns No Authorization for this API</response>
        [HttpPut("ChangeDCVMethod")]
        public async Task<IActionResult> ChangeDCVMethod([FromBody] DcvPostDto DcvPostDto, [FromQuery] int orderId, [FromHeader] string? lang)
        {
            // orderId is a non-nullable int from the query, so leaving it out does not fail
            // binding; the repository then receives 0.
            var result = await _IOrderRepository.ChangeDCVMethod(DcvPostDto, orderId, lang);
            return Ok(result);
        }

        /// <summary>
        /// /// Reissue a certificate
        /// </summary>
        /// <url>/api/v1/Order/ReissueCertificate</url> 
        /// <returns></returns>
        /// <param name="orderId"></param>
        /// <param name="lang"></param>
        /// <param name="certificateDto"></param>
        /// /// <response code="200">Reissue done</response>
        /// <response code="400">Reissue Data is Null</response>
        /// <response code="401">Returns No Authorization for this API</response>
        [HttpPost("ReissueCertificate")]
        public async Task<IActionResult> ReissueCertificate([FromBody] CertificatePostDto certificateDto, [FromQuery] int orderId, [FromHeader] string? lang)
        {
            // As with ChangeDCVMethod, a missing orderId reaches the repository as 0.
            var result = await _IOrderRepository.ReissueCertificate(certificateDto, orderId, lang);
            return Ok(result);
        }

        /// <summary>
        /// Duplicate a certificate
        /// </summary>
        /// <url>/api/v1/Order/DuplicateCertificate</url> 
        /// <returns></returns> 
        /// <param name="id"></param>
        /// <param name="lang"></param>
        /// <param name="certificateDto"></param>
        /// /// <response code="200">Done</response>
        /// <response code="400">Data is Null</response>
        /// <response code="401">Returns No Authorization for this API</response>
        [HttpPost("DuplicateCertificate")]
        public async Task<IActionResult> DuplicateCertificate([FromBody] CertificateDto certificateDto, [FromQuery] int id, [FromHeader] string? lang)
        {
            // The query value named id is passed in the position the interface also calls id,
            // alongside the certificate body.
            var result = await _IOrderRepository.DuplicateCertificate(certificateDto, id, lang);
            return Ok(result);
        }

        /// <summary>
        /// Validation status
        /// </summary>
        /// <url>/api/v1/Order/ValidationStatus</url> 
        /// <returns></returns>
        /// <param name="lang"></param>
        /// <param name="id"></param>
        /// /// <response code="200">Retrieved it</response>
        /// <response code="400">Retrieve Data is Null</response>
        /// <response code="401">Returns No Authorization for this API</response>
        [HttpGet("ValidationStatus")]
        public async Task<IActionResult> ValidationStatus([FromQuery] int id, [FromHeader] string? lang)
        {
            var result = await _IOrderRepository.ValidationStatus(id, lang);
            return Ok(result);
        }

        /// <summary>
        /// Revoke Order Certificates
        /// </summary>
        /// <url>/api/v1/Order/RevokeOrderCertificates</url> 
        /// <returns></returns> 
        /// <param name="certId"></param>
        /// <param name="lang"></param>
        /// <param name="revokePostDto"></param>
        /// /// <response code="200">Revoked</response>
        /// <response code="400">Data is Null</response>
        /// <response code="401">Returns No Authorization for this API</response>
        [Authorize(AuthenticationSchemes = "Bearer")]
        [HttpPut("RevokeOrderCertificates")]
        public async Task<IActionResult> RevokeOrderCertificates([FromBody] RevokePostDto revokePostDto, [FromQuery] int certId, [FromHeader] string? lang)
        {
            // This action requires a Bearer-authenticated caller; certId from the query is passed
            // as the repository's id argument.
            var result = await _IOrderRepository.RevokeOrderCertificates(revokePostDto, certId, lang);
            return Ok(result);
        }

        /// <summary>
        ///  Update CSR
        /// </summary>
        /// <url>/api/v1/Order/UpdateCSR</url>
        /// <returns></returns>
        /// <param name="id"></param>
        /// <param name="lang"></param> 
        /// <param name="csrPostDto"></param> 
        /// /// <response code="200">Updated it</response>
        /// <response code="400">Data is Null</response>
        /// <response code="401">Returns No Authorization for this API</response>
        [HttpPost("UpdateCSR")]
        public async Task<IActionResult> UpdateCSR([FromBody] CsrPostDto csrPostDto, [FromQuery] int id, [FromHeader] string? lang)
        {
            // A missing id in the query reaches the repository as 0, as with the other int query
            // parameters here.
            var result = await _IOrderRepository.UpdateCSR(csrPostDto, id, lang);
            return Ok(result);
        }

        /// <summary>
        ///  Order Reissues
        /// </summary>
        /// <url>/api/v1/Order/ListReissues</url>
        /// <returns></returns>
        /// <param name="orderId"></param> 
        /// /// <response code="200">Get</response>
        /// <response code="400">Data is Null</response>
        /// <response code="401">Returns No Authorization for this API</response>
        [HttpGet("ListReissues")]
        public async Task<IActionResult> ListReissues([FromQuery] int orderId)
        {
            var result = await _IOrderRepository.ListReissues(orderId);
            return Ok(result);
        }


        /// <summary>
        /// Order Duplicates
        /// </summary>
        /// <url>/api/v1/Order/ListDuplicates </url>
        /// <returns></returns> 
        /// <param name="lang"></param>
        /// <param name="orderId"></param>
        /// /// <response code="200">Retrieved it</response>
        /// <response code="400">Data is Null</response>
        /// <response code="401">Returns No Authorization for this API</response>
        [HttpGet("ListDuplicates")]
        public async Task<IActionResult> ListDuplicates([FromQuery] int orderId, [FromHeader] string? lang)
        {
            var result = await _IOrderRepository.ListDuplicates(orderId, lang);
            return Ok(result);
        }

        /// <summary>
        /// Same email orders
        /// </summary>
        /// <url>/api/v1/Order/MyOrders</url>
        /// <param name="searchOrderDTO"></param>
        /// <returns></returns>
        ///   
        [Authorize(AuthenticationSchemes = "Bearer")]

        [HttpPost("MyOrders")]
        public async Task<IActionResult> MyOrders(SearchOrderDTO searchOrderDTO)
        {
            // The repository receives the raw token rather than claims, so the scheme prefix is
            // stripped, e.g. "Bearer abc.def" becomes "abc.def". The match is case-sensitive and
            // removes every occurrence, and a missing header gives an empty string.
            string _bearer_token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");

            // The search filters and the caller's token go together, so the repository can limit
            // results to the caller.
            var result = await _IOrderRepository.MyOrders(searchOrderDTO, _bearer_token);
            return Ok(result);
        }

        /// <summary>
        /// Woocommerce order
        /// </summary> 
        /// <url>/api/v1/Order/WoocommerceOrder</url>
        /// <returns></returns>
        /// <param name="lang"></param>
        /// <param name="wooOrderPostDto"></param> 
        /// /// <response code="200">Retrieved it</response>
        /// <response code="400">Data is Null</response>
        /// <response code="401">Returns No Authorization for this API</response>      
        [HttpPost("WoocommerceOrder")]
        public async Task<IActionResult> NewOrder([FromBody] WooOrderPostDto wooOrderPostDto, [FromHeader] string lang = "ar")
        {
            // Unlike most actions here, lang is non-nullable and falls back to "ar" when the
            // header is absent.
            var result = await _IOrderRepository.WooCommerceOrder(wooOrderPostDto, lang);

            return Ok(result);
        }

        /// <summary>
        /// New Order
        /// </summary>
        ///  
        /// <responses>
        /// type will be digicert / comodo / sawakh / symentec/assequarodc
        /// </responses>
        /// <returns></returns>  
        /// <param name="type"></param>
        /// <param name="orderPostDto"></param>
        /// <param name="lang"></param>
        /// >
        /// <response code="200">Returns newly created order</response>
        /// <response code="400">Returns OrderDto Nulled</response>
        /// <response code="401">Returns No Authorization for this API</response>
        [HttpPost("{type}")]
        public async Task<IActionResult> CreateOrder([FromBody] CertificateOrderPostDto orderPostDto, [FromRoute] string type, [FromHeader] string lang = "ar")
        {
            // Literal routes such as WoocommerceOrder or AddNote take precedence over the {type}
            // template, so only POSTs to other single segments land here. The segment is passed on
            // as type without any check in this controller. lang defaults to "ar".
            var result = await _IOrderRepository.OrderCertificate(orderPostDto, type, lang);

            return Ok(result);
        }

        /// <summary>
        /// This action requires a Bearer-authenticated caller and returns raw file content instead
        /// of an APIResult.
        /// </summary>
        [Authorize(AuthenticationSchemes = "Bearer")]
        [HttpGet("DownloadCertificate")]
        public async Task<FileContentResult> DownloadCertificate([FromQuery] int certificateId)
        {
            // certificateId is passed to the parameter the interface names orderId.
            var result = await _IOrderRepository.DownloadCertificate(certificateId);

            // File here binds to ControllerBase.File, not to the System.IO.File alias, because
            // inherited members are found before using aliases. Key carries the bytes and Value
            // the content type, and since no file name is given, no download name is suggested to
            // the client.
            return File(result.Key, result.Value);
        }

        /// <summary>
        /// domain and organizationId come from the query, and the list of addresses to send to
        /// comes from the body; all three go to ResendEmails.
        /// </summary>
        [HttpPost("SendValidationEmail")]
        public async Task<IActionResult> SendValidationEmail([FromQuery] string domain, [FromQuery] int organizationId, [FromBody] EmailsArrayPostDto emails)
        {
            var res = await _IOrderRepository.ResendEmails(domain, organizationId, emails);

            return Ok(res);
        }

        /// <summary>
        /// The domain and organization pair identify which addresses the repository looks up;
        /// nothing is sent here.
        /// </summary>
        [HttpGet("DomainEmails")]
        public async Task<IActionResult> DomainEmails([FromQuery] string domain, [FromQuery] int organizationId)
        {
            var res = await _IOrderRepository.DomainEmails(domain, organizationId);

            return Ok(res);
        }
    }
}
