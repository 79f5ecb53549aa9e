/*
 * Exposes one bearer-protected endpoint under api/v1/Certificate that passes an optional order id
 * and the lang header to ICertificateRepository. It returns the resulting APIResult inside a 200
 * response, whatever that result holds.
 */
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.Repositories.ICertificateRepository;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Hosting;

namespace DigicertIntegration.Controllers.Certificates
{
    [ApiController]
    [Route("api/v1/[controller]")]
    public class CertificateController : ControllerBase
    {
        private readonly ICertificateRepository _ICertificateRepository;
        public CertificateController(IWebHostEnvironment iWebHostInviroment, ICertificateRepository iCertificateRepository)
        {
            _ICertificateRepository = iCertificateRepository;
        }

        /// <summary>
        /// Download Certificate By Order ID. 
        /// https://dev.digicert.com/en/certificate-services/certificate-management-service/certificate-manager-api/download-order-certificate-by-order-id.html
        /// </summary>
        /// <returns>Download Certificate</returns>
        [Authorize(AuthenticationSchemes = "Bearer")]
        [HttpGet("DownloadCertificateByOrderId")]
        public async Task<IActionResult> DownloadCertificateByOrderId([FromQuery] int? orderId, [FromHeader] string lang)
        {
            // orderId is nullable, so an omitted query parameter reaches the repository as null
            // rather than failing binding.
            APIResult _APIResult = await _ICertificateRepository.DownloadCertificateByOrderId(orderId, lang);
            return Ok(_APIResult);
        }
    }
}
