/*
 * Request shape for creating a scheduled report. ReportPostDto groups a display name, a
 * ScheduleDto for timing, output formats, notification emails and ReportMetadata. ReportMetadata
 * describes columns, filters and sources. The nullable members let optional schedule parts stay
 * null.
 */
using System.Collections.Generic;

namespace DigicertIntegration.DTOs.ReportDto
{
    public class ReportPostDto
    {
        public string display_name{ get; set; }
        public ScheduleDto schedule { get; set; }
        public List<string> format { get; set; }
        public List<NotificationEmails> notification_emails { get; set; }
        public ReportMetadata report_metadata { get; set; }
    }

    public class ReportMetadata
    {
        public string report_type { get; set; }
        public List<Column> columns { get; set; }
        public List<Filter> filters { get; set; }
        /// <summary>
        /// A single Source object despite the plural key, so it serializes as an object, not an
        /// array.
        /// </summary>
        public Source sources { get; set; }

    }

    public class Column
    {
        public string identifier { get; set; }
    }

    public class Filter
    {
        public string filter_identifier { get; set; }
        public string column_identifier { get; set; }
        public List<string> values { get; set; }
    }

    public class Source
    {
        public string division_filter_type { get; set; }
        public string sub_account_filter_type { get; set; }
    }

    public class ScheduleDto
    {
        public string frequency { get; set; }
        public string weekday_to_run { get; set; }
        public string weekday_frequency { get; set; }
        public string run_until { get; set; }
        /// <summary>
        /// Nullable, so a schedule that does not repeat by interval can leave it null.
        /// </summary>
        public int? repeat_every { get; set; }
        public string repeat_on { get; set; }
        public RepeatOnDate repeat_on_date { get; set; }
    }

    public class RepeatOnDate
    {
        /// <summary>
        /// Both members are nullable, so a schedule can give a specific date, the month-end flag,
        /// or neither.
        /// </summary>
        public int? date { get; set; }
        public bool? last_day_of_the_month { get; set; }
    }
}
