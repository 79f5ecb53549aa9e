/*
 * Declares one endpoint under api/v1/Request, ListRequests, which binds limit and offset from
 * request headers and lang from the query string. It then answers with an empty 200 response
 * carrying no APIResult, so the reply is the same whatever those inputs hold.
 */
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.Repositories.IRequestRepository;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Hosting;

namespace DigicertIntegration.Controllers.Requests
{
    [ApiController]
    [Route("api/v1/[controller]")]
    public class RequestController : ControllerBase
    {
        private readonly IRequestRepository _IRequestRepository;
        public RequestController(IWebHostEnvironment iWebHostInviroment, IRequestRepository iRequestRepository)
        {
            _IRequestRepository = iRequestRepository;
        }

        /// <summary>
        /// List Requests.
        /// https://dev.digicert.com/en/certcentral-apis/report-api/get-outstanding-requests-report.html 
        /// </summary>
        /// <returns>List Requests.</returns>
        [HttpGet("ListRequests")]
        public async Task<IActionResult> ListRequests([FromHeader] int limit, [FromHeader] int offset, string lang)
        {
            return Ok();
        }
    }
}
