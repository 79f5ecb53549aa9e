/*
 * Exposes report endpoints under api/v1/Report, each a pass-through that hands its inputs to
 * IReportRepository and returns the APIResult in a 200 response. Report and run ids are read from
 * request headers as non-nullable ints, so a missing header arrives as 0. lang has no binding
 * attribute, so [ApiController] infers it from the query string. GetJSONReport and DeleteReportRun
 * need both a report id and a run id, so a run is always named together with its report, and the
 * controller keeps no state between calls.
 */
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.Repositories.IReportRepository;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Hosting;
using DigicertIntegration.DTOs.ReportDto;

namespace DigicertIntegration.Controllers.Report
{
    [ApiController]
    [Route("api/v1/[controller]")]
    public class ReportController : ControllerBase
    {
        private readonly IReportRepository _IReportRepository;
        public ReportController(IWebHostEnvironment iWebHostInviroment, IReportRepository iReportRepository)
        {
            _IReportRepository = iReportRepository;
        }

        /// <summary>
        /// Create Report.
        /// https://dev.digicert.com/en/certcentral-apis/report-api/create-a-report.html
        /// </summary>
        /// <returns>Report created.</returns>
        [HttpPost("CreateReport")]
        public async Task<IActionResult> CreateReport([FromBody] ReportPostDto reportPostDto, string lang)
        {
            // A caller must send lang as ?lang=..., because a lang header is not read by any
            // action in this controller.
            APIResult _APIResult = await _IReportRepository.CreateReport(reportPostDto, lang);
            return Ok(_APIResult);
        }

        /// <summary>
        /// Edit Report.
        /// https://dev.digicert.com/en/certcentral-apis/report-api/modify-a-report.html
        /// </summary>
        /// <returns>Report updated.</returns>
        [HttpPut("EditReport")]
        public async Task<IActionResult> EditReport([FromBody] ReportPostDto reportPostDto, [FromHeader] int id, string lang)
        {
            // The body reuses ReportPostDto, so an edit sends the same shape as a create. The
            // report to change is picked by the id header.
            APIResult _APIResult = await _IReportRepository.EditReport(reportPostDto, id, lang);
            return Ok(_APIResult);
        }

        /// <summary>
        /// Report Detail.
        /// https://dev.digicert.com/en/certcentral-apis/report-api/get-a-report.html
        /// </summary>
        /// <returns>Report by ID.</returns>
        [HttpGet("ReportDetail")]
        public async Task<IActionResult> ReportDetail([FromHeader] int id, string lang)
        {
            // The id header alone selects the report, and no body is read.
            APIResult _APIResult = await _IReportRepository.ReportDetail(id, lang);
            return Ok(_APIResult);
        }

        /// <summary>
        /// Run Report.
        /// https://dev.digicert.com/en/certcentral-apis/report-api/run-a-report.html
        /// </summary>
        /// <returns>Generate a report and a new run will be triggered.</returns>
        [HttpPost("StartReportRun")]
        public async Task<IActionResult> StartReportRun([FromHeader] int id, string lang)
        {
            // No body is sent: the id header alone names the report that gets a new run.
            APIResult _APIResult = await _IReportRepository.StartReportRun(id, lang);
            return Ok(_APIResult);
        }

        /// <summary>
        /// Get JSON Report.
        /// https://dev.digicert.com/en/certcentral-apis/report-api/get-a-runs-json-report.html
        /// </summary>
        /// <returns>Download report from last run in a JSON format.</returns>
        [HttpGet("GetJSONReport")]
        public async Task<IActionResult> GetJSONReport([FromHeader] int reportId, [FromHeader] int reportRunId, string lang)
        {
            // reportRunId picks one run of the report named by reportId, and both travel as
            // headers.
            APIResult _APIResult = await _IReportRepository.GetJSONReport(reportId, reportRunId, lang);
            return Ok(_APIResult);
        }

        /// <summary>
        /// List Report History.
        /// https://dev.digicert.com/en/certcentral-apis/report-api/list-a-reports-previous-runs.html
        /// </summary>
        /// <returns>Gets report run measures.</returns>
        [HttpGet("ListReportHistory")]
        public async Task<IActionResult> ListReportHistory(string lang)
        {
            // No id is bound here, so this controller does not narrow the history to one report.
            APIResult _APIResult = await _IReportRepository.ListReportHistory(lang);
            return Ok(_APIResult);
        }

        /// <summary>
        /// Delete Scheduled Report.
        /// https://dev.digicert.com/en/certcentral-apis/report-api/delete-report-schedules.html
        /// </summary>
        /// <returns>Delete a report's schedule.</returns>
        [HttpDelete("DeleteScheduledReport")]
        public async Task<IActionResult> DeleteScheduledReport([FromHeader] int reportId, string lang)
        {
            // DeleteScheduledReport and DeleteReport bind the same reportId header and differ only
            // in which repository call they make.
            APIResult _APIResult = await _IReportRepository.DeleteScheduledReport(reportId, lang);
            return Ok(_APIResult);
        }

        /// <summary>
        /// Delete Report.
        /// https://dev.digicert.com/en/certcentral-apis/report-api/delete-a-report.html
        /// </summary>
        /// <returns>Delete a report.</returns>
        [HttpDelete("DeleteReport")]
        public async Task<IActionResult> DeleteReport([FromHeader] int reportId, string lang)
        {
            APIResult _APIResult = await _IReportRepository.DeleteReport(reportId, lang);
            return Ok(_APIResult);
        }

        /// <summary>
        /// Delete Report Run.
        /// https://dev.digicert.com/en/certcentral-apis/report-api/delete-a-re.html
        /// </summary>
        /// <returns>Delete a report run using the ID.</returns>
        [HttpDelete("DeleteReportRun")]
        public async Task<IActionResult> DeleteReportRun([FromHeader] int reportId, [FromHeader] int reportRunId, string lang)
        {
            // Unlike the other two deletes, this one also needs reportRunId to name the run inside
            // the report.
            APIResult _APIResult = await _IReportRepository.DeleteReportRun(reportId, reportRunId, lang);
            return Ok(_APIResult);
        }

        /// <summary>
        /// List Report Names.
        /// https://dev.digicert.com/en/certcentral-apis/report-api/get-a-report-Names.html
        /// </summary>
        /// <returns>Get Report names list.</returns>
        [HttpGet("ListReportNames")]
        public async Task<IActionResult> ListReportNames(string lang)
        {
            APIResult _APIResult = await _IReportRepository.ListReportNames(lang);
            return Ok(_APIResult);
        }

        /// <summary>
        /// List Report Types.
        /// https://dev.digicert.com/en/certcentral-apis/report-api/get-a-report-Types.html
        /// </summary>
        /// <returns>Get Report types list.</returns>
        [HttpGet("ListReportTypes")]
        public async Task<IActionResult> ListReportTypes(string lang)
        {
            APIResult _APIResult = await _IReportRepository.ListReportTypes(lang);
            return Ok(_APIResult);
        }

        /// <summary>
        /// List Columns.
        /// https://dev.digicert.com/en/certcentral-apis/report-api/get-report-column.html
        /// </summary>
        /// <returns>Get column details.</returns>
        [HttpGet("ListColumns")]
        public async Task<IActionResult> ListColumns(string reportType, string lang)
        {
            // reportType is a query string value forwarded as given, and this action does not
            // check it against ListReportTypes.
            APIResult _APIResult = await _IReportRepository.ListColumns(reportType, lang);
            return Ok(_APIResult);
        }
    }
}
