/*
 * Fetches a certificate for an order from an external service. The constructor reads the host and
 * key from configuration once. DownloadCertificateByOrderId builds the URL, sends a GET with the
 * key header, and wraps the outcome in an APIResult.
 */
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.DTOs.OrderDto;
using DigicertIntegration.Repositories.ICertificateRepository;
using Microsoft.Extensions.Configuration;
using ZENTEREX.Services.ExternalAPI.Interfaces;

namespace DigicertIntegration.Services.CertificateService
{
    public class CertificateRepository : ICertificateRepository
    {
        private readonly IExternalAPIService _externalAPIService;
        private List<KeyValuePair<string, string>> _digiHeader;
        private readonly string _digicertHost;

        public CertificateRepository(IExternalAPIService externalAPIService, IConfiguration configuration)
        {
            _externalAPIService = externalAPIService;
            // Built once and reused on every call. If the config entry is missing, the header
            // value is null.
            _digiHeader = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("X-DC-DEVKEY", configuration["DigicertKey"]) };
            _digicertHost = configuration["DigicertSystemHost"];
        }

        public async Task<APIResult> DownloadCertificateByOrderId(int? orderId, string lang)
        {
            APIResult result = new APIResult();
            try
            {
                // A null orderId formats as an empty string, giving a URL ending in /order/. An
                // orderId of 42 gives host + /services/v2/certificate/download/order/42.
                var externalCheck = await _externalAPIService.CallAsync("GET", string.Format(_digicertHost + "/services/v2/certificate/download/order/{0}", orderId), _digiHeader);
                // The external call's Value is passed through unchanged as the success payload.
                return result.SuccessMe(1, "Success", true, APIResult.RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                // Any exception from the call is swallowed and reported as code -1 with a null
                // payload.
                return result.FailMe(-1, "Failed to check", false, APIResult.RESPONSE_CODE.ERROR, null);
            }
        }
    }

}
