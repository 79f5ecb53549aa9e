/*
 * Declares report operations: creating or editing a report definition, starting runs, fetching a
 * run's JSON output, listing history, types, names and columns, and deleting reports, schedules or
 * single runs.
 */
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.DTOs.ReportDto;

namespace DigicertIntegration.Repositories.IReportRepository
{
    public interface IReportRepository
    {
        Task<APIResult> CreateReport(ReportPostDto reportPostDto, string lang);
        Task<APIResult> EditReport(ReportPostDto reportPostDto, int id, string lang);
        Task<APIResult> ReportDetail(int id, string lang);
        Task<APIResult> StartReportRun(int id, string lang);
        /// <summary>
        /// A single run is addressed by both its report id and its run id, as in DeleteReportRun.
        /// </summary>
        Task<APIResult> GetJSONReport(int reportId, int reportRunId, string lang);
        Task<APIResult> ListReportHistory(string lang);
        Task<APIResult> DeleteScheduledReport(int reportId, string lang);
        Task<APIResult> DeleteReport(int reportId, string lang);
        Task<APIResult> DeleteReportRun(int reportId, int reportRunId, string lang);
        Task<APIResult> ListReportTypes(string lang);
        Task<APIResult> ListReportNames(string lang);
        Task<APIResult> ListColumns(string reportType, string lang);
    }
}
