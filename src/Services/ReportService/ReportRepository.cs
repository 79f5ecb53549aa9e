/*
 * Wraps the DigiCert report endpoints. Each method builds one route under the host from the
 * DigicertReportHost setting and sends it through the injected external API service with the
 * shared developer-key header. It then wraps whatever value comes back in an APIResult. Every
 * method follows the same pattern: it returns code 1 with RESPONSE_CODE.OK when the call returns,
 * and code -1 with RESPONSE_CODE.ERROR and null data when anything throws. Nothing is changed
 * after construction, so the methods can be called in any order.
 */
using System.IO.Compression;
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.DTOs.ReportDto;
using DigicertIntegration.Repositories.IReportRepository;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ZENTEREX.Services.ExternalAPI.Interfaces;
using static DigicertIntegration.DTOs.CommonDto.APIResult;

namespace DigicertIntegration.Services.ReportService
{
    /// <summary>
    /// Each public method makes exactly one HTTP call. None of them writes to a field, so every
    /// call reuses the host and header list set in the constructor.
    /// </summary>
    public class ReportRepository : IReportRepository
    {
        readonly IExternalAPIService _externalAPIService;
        /// <summary>
        /// Holds a single header carrying the value of the DigicertKey setting, and the same list
        /// instance is passed to every call. If that setting is missing, the indexer yields null
        /// and the header value is null.
        /// </summary>
        private List<KeyValuePair<string, string>> _digiHeader;
        /// <summary>
        /// Base URL for every report route. It comes from DigicertReportHost rather than the
        /// DigicertSystemHost setting the user and request repositories use, so the two can be
        /// configured independently.
        /// </summary>
        private readonly string _digicertHost;
        private readonly string _mainSystemHost;

        public ReportRepository(IExternalAPIService externalAPIService, IConfiguration configuration)
        {
            _externalAPIService = externalAPIService;
            _digiHeader = new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string, string>("X-DC-DEVKEY", configuration["DigicertKey"])
            };
            _digicertHost = configuration["DigicertReportHost"];
            _mainSystemHost = configuration["MainSystemHost"];
        }

        public async Task<APIResult> CreateReport(ReportPostDto reportPostDto, string lang)
        {
            var result = new APIResult();
            try
            {
                // The DTO serves as both the request body and the expected response type, and
                // whatever the service hands back in Value becomes the result data. The HTTP
                // status is not examined, so only an exception leads to the failure branch.
                var externalCheck = await _externalAPIService.CallAsync<ReportPostDto, ReportPostDto>("POST", _digicertHost + "/reports/v1/report", reportPostDto, _digiHeader);
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);

            }
            catch
            {
                // Any exception, including one from reading Value on a null response, is swallowed
                // here. The caller gets only a generic message and null data.
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR, null);
            }
        }


        public async Task<APIResult> EditReport(ReportPostDto reportPostDto, int id, string lang)
        {
            var result = new APIResult();
            try
            {
                // The id is appended as the last path segment, so id 42 gives
                // {host}/reports/v1/report/42, and the body is sent with PUT.
                var externalCheck = await _externalAPIService.CallAsync<ReportPostDto, ReportPostDto>("PUT", _digicertHost + "/reports/v1/report" + "/"+ id, reportPostDto, _digiHeader);
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);

            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR, null);
            }
        }

        public async Task<APIResult> ReportDetail(int id, string lang)
        {
            var result = new APIResult();
            try
            {
                // Uses the untyped overload with no body and no target type, and passes Value
                // through unchanged as the result data.
                var externalCheck = await _externalAPIService.CallAsync("GET", string.Format(_digicertHost + "/reports/v1/report/{0}",id), _digiHeader);
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR, null);
            }
        }

        public async Task<APIResult> StartReportRun(int id, string lang)
        {
            var result = new APIResult();
            try
            {
                // Starts a run by POSTing with no body to /report/{id}/run. The response value is
                // returned as it is.
                var externalCheck = await _externalAPIService.CallAsync("POST", string.Format(_digicertHost + "/reports/v1/report/{0}/run", id), _digiHeader);
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR, null);
            }
        }

        public async Task<APIResult> GetJSONReport(int reportId, int reportRunId, string lang)
        {
            var result = new APIResult();
            try
            {
                // Takes two ids in the order report then run, so 7 and 3 give
                // /reports/v1/report/7/3/json. Swapping them addresses a different run.
                var externalCheck = await _externalAPIService.CallAsync("GET", string.Format(_digicertHost + "/reports/v1/report/{0}/{1}/json", reportId, reportRunId), _digiHeader);
               return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR, null);
            }
        }

        public async Task<APIResult> ListReportHistory(string lang)
        {
            var result = new APIResult();
            try
            {
                // Fixed route with no parameters, so every call asks for the same history list.
                var externalCheck = await _externalAPIService.CallAsync("GET", _digicertHost + "/reports/v1/report/history", _digiHeader);
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR, null);
            }
        }


        public async Task<APIResult> DeleteScheduledReport(int reportId, string lang)
        {
            var result = new APIResult();
            try
            {
                // Scheduled reports sit under their own /scheduled/ segment, so this path differs
                // from the /report/{id} path DeleteReport uses for the same number.
                var externalCheck = await _externalAPIService.CallAsync("DELETE", string.Format(_digicertHost + "/reports/v1/report/scheduled/{0}", reportId), _digiHeader);
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR, null);
            }
        }

        public async Task<APIResult> DeleteReport(int reportId, string lang)
        {
            var result = new APIResult();
            try
            {
                // Same path as ReportDetail, sent with DELETE instead of GET.
                var externalCheck = await _externalAPIService.CallAsync("DELETE", string.Format(_digicertHost + "/reports/v1/report/{0}", reportId), _digiHeader);
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR, null);
            }
        }

        public async Task<APIResult> DeleteReportRun(int reportId, int reportRunId, string lang)
        {
            var result = new APIResult();
            try
            {
                // Same report-then-run path shape as GetJSONReport without the /json suffix, sent
                // with DELETE.
                var externalCheck = await _externalAPIService.CallAsync("DELETE", string.Format(_digicertHost + "/reports/v1/report/{0}/{1}", reportId, reportRunId), _digiHeader);
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR, null);
            }
        }

        public async Task<APIResult> ListReportTypes(string lang)
        {
            var result = new APIResult();
            try
            {
                // Parameterless lookup, so the result depends only on the configured host and key.
                var externalCheck = await _externalAPIService.CallAsync("GET", _digicertHost + "/reports/v1/report/types", _digiHeader);
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR, null);
            }
        }

        public async Task<APIResult> ListReportNames(string lang)
        {
            var result = new APIResult();
            try
            {
                var externalCheck = await _externalAPIService.CallAsync("GET", _digicertHost + "/reports/v1/report/names", _digiHeader);
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR, null);
            }
        }

        public async Task<APIResult> ListColumns(string reportType, string lang)
        {
            var result = new APIResult();
            try
            {
                // The reportType value is placed in the path as given, for example
                // /reports/v1/report/types/{reportType}/supported-columns.
                var externalCheck = await _externalAPIService.CallAsync("GET", string.Format(_digicertHost + "/reports/v1/report/types/{0}/supported-columns", reportType), _digiHeader);
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR, null);
            }
        }
    }
}
