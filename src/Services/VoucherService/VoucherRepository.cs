/*
 * Looks up a voucher order on the configured host and wraps it in an APIResult. The constructor
 * reads the X-DC-DEVKEY header value and the host from configuration once; each lookup sends a GET
 * with that header.
 */
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.DTOs.VoucherDto;
using DigicertIntegration.Repositories.IVoucherRepository;
using ZENTEREX.Services.ExternalAPI.Interfaces;
using static DigicertIntegration.DTOs.CommonDto.APIResult;

namespace DigicertIntegration.Services.VoucherService
{
    public class VoucherRepository : IVoucherRepository
    {
        readonly IExternalAPIService _externalAPIService;
        private List<KeyValuePair<string, string>> _digiHeader;
        private readonly string _digicertHost;

        public VoucherRepository(IExternalAPIService externalAPIService, IConfiguration configuration)
        {
            _externalAPIService = externalAPIService;
            _digiHeader = new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string, string>("X-DC-DEVKEY", configuration["DigicertKey"])
            };
            _digicertHost = configuration["DigicertSystemHost"];
        }

        public async Task<APIResult> GetVoucherOrderDetails(int id, string lang)
        {
            var result = new APIResult();
            try
            {
                var externalCheck = await _externalAPIService.CallAsync<VoucherOrderDto>("GET", string.Format(_digicertHost + "/services/v2/voucher/{0}", id), _digiHeader);
                // Reported as success whatever the HTTP status, since CallAsync returns error
                // statuses inside the JsonResult; Value is the body read as VoucherOrderDto, or
                // null if the body was empty.
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                // Reached when sending fails or the body cannot be read as VoucherOrderDto; the
                // exception is dropped.
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR, null);
            }
        }
    }
}
