/*
 * Drives the report lifecycle over HTTP: creating a report from a fixed monthly orders template,
 * then finding, editing, reading, running, listing history and deleting it. CreateReport does not
 * take the id from the create response; it looks the unique display name up in ListReportNames, so
 * every test needing an id depends on that listing. Report and run ids travel as headers. The run
 * test places an order first so the JSON report has a row to find, then checks that rows hold only
 * the requested columns.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace DigicertIntegration.Tests;

public class ReportTests : ApiTest
{
    public ReportTests(ApiFixture fixture) : base(fixture)
    {
    }

    /// <summary>
    /// Builds the body shared by all report tests: JSON format, a monthly schedule repeating every
    /// month, and an orders report with just the order_id and common_name columns.
    /// </summary>
    private static object Report(string name) => new
    {
        display_name = name,
        format = new[] { "json" },
        schedule = new { frequency = "monthly", repeat_every = 1 },
        report_metadata = new { report_type = "orders", columns = new[] { new { identifier = "order_id" }, new { identifier = "common_name" } } }
    };

    /// <summary>Creates a report and finds its id among the report names.</summary>
    private async Task<int> CreateReport(string name)
    {
        Success(await Call(HttpMethod.Post, "/api/v1/Report/CreateReport", Report(name)));
        // Single throws if the name is missing or listed twice, which is why callers pass names
        // made unique by Unique.
        return (int)(await Names()).Single(r => (string)r["display_name"] == name)["report_identifier"];
    }

    private async Task<JToken> Names() => Success(await Call(HttpMethod.Get, "/api/v1/Report/ListReportNames"))["reports"];

    private async Task<JToken> Detail(int id) => Success(await Call(HttpMethod.Get, "/api/v1/Report/ReportDetail", headers: ("id", id)));

    /// <summary>
    /// Starts a run of the given report and returns report_run_identifier, the value GetJSONReport
    /// and DeleteReportRun take as reportRunId.
    /// </summary>
    private async Task<int> Run(int id) => (int)Success(await Call(HttpMethod.Post, "/api/v1/Report/StartReportRun", headers: ("id", id)))["report_run_identifier"];

    /// <summary>
    /// Reduces the history to run ids, so tests can check membership without caring about runs made
    /// by other tests.
    /// </summary>
    private async Task<List<int>> History() =>
        Success(await Call(HttpMethod.Get, "/api/v1/Report/ListReportHistory"))["report_runs"].Select(r => (int)r["report_run_identifier"]).ToList();

    [Fact]
    public async Task CreateReport_AnswersWithTheStoredReport()
    {
        var name = Unique("Created ");
        // The create response echoes the stored report, so its name and type can be checked
        // without a second call.
        var report = Success(await Call(HttpMethod.Post, "/api/v1/Report/CreateReport", Report(name)));
        Assert.Equal(name, (string)report["display_name"]);
        Assert.Equal("orders", (string)report["report_metadata"]["report_type"]);
    }

    [Fact]
    public async Task ListReportNames_HoldsTheCreatedReport()
    {
        var name = Unique("Named ");
        var id = await CreateReport(name);
        Assert.Contains(await Names(), r => (int)r["report_identifier"] == id && (string)r["display_name"] == name);
    }

    [Fact]
    public async Task EditReport_ChangesTheName()
    {
        var id = await CreateReport(Unique("Edit "));
        var renamed = Unique("Renamed ");
        // The edit body holds only display_name, and the id goes in a header.
        Success(await Call(HttpMethod.Put, "/api/v1/Report/EditReport", new { display_name = renamed }, headers: ("id", id)));
        Assert.Equal(renamed, (string)(await Detail(id))["display_name"]);
    }

    [Fact]
    public async Task ReportDetail_ReturnsTheReport()
    {
        var id = await CreateReport(Unique("Detail "));
        var report = await Detail(id);
        Assert.Equal(id, (int)report["report_identifier"]);
        Assert.Equal("monthly", (string)report["schedule"]["frequency"]);
    }

    [Fact]
    public async Task StartReportRun_ThenGetJSONReportHasARowPerOrder()
    {
        // An order must exist before the run for the report to contain a row. The order id
        // identifies that row, and the unique common name checks its content.
        var organization = await CreateOrganization(Unique("Org"), "reports@example.com");
        var commonName = Unique("report.") + ".example.test";
        var order = await PlaceOrder(organization, commonName);
        var id = await CreateReport(Unique("Run "));
        var run = await Run(id);

        // Both ids are sent as headers; the headers parameter takes an array when more than one is
        // needed.
        var rows = Success(await Call(HttpMethod.Get, "/api/v1/Report/GetJSONReport", headers: new (string, object)[] { ("reportId", id), ("reportRunId", run) }));
        var row = rows.Single(r => (int)r["order_id"] == order);
        Assert.Equal(commonName, (string)row["common_name"]);
        // Two properties per row match the two columns requested by Report, so any extra column in
        // the output fails here.
        Assert.Equal(2, ((JObject)row).Count);
    }

    [Fact]
    public async Task ListReportHistory_HoldsTheRun()
    {
        var run = await Run(await CreateReport(Unique("History ")));
        Assert.Contains(run, await History());
    }

    [Fact]
    public async Task DeleteScheduledReport_DropsTheSchedule()
    {
        var id = await CreateReport(Unique("Schedule "));
        Success(await Call(HttpMethod.Delete, "/api/v1/Report/DeleteScheduledReport", headers: ("reportId", id)));
        // The report remains, and its schedule must be an explicit JSON null. If the property were
        // absent, indexing would return null and this line would throw.
        Assert.Equal(JTokenType.Null, (await Detail(id))["schedule"].Type);
    }

    [Fact]
    public async Task DeleteReport_RemovesItsName()
    {
        var id = await CreateReport(Unique("Delete "));
        Success(await Call(HttpMethod.Delete, "/api/v1/Report/DeleteReport", headers: ("reportId", id)));
        // The deleted report is looked for by id, not by name.
        Assert.DoesNotContain(await Names(), r => (int)r["report_identifier"] == id);
    }

    [Fact]
    public async Task DeleteReportRun_RemovesTheRunFromTheHistory()
    {
        var id = await CreateReport(Unique("Delete run "));
        var run = await Run(id);
        Success(await Call(HttpMethod.Delete, "/api/v1/Report/DeleteReportRun", headers: new (string, object)[] { ("reportId", id), ("reportRunId", run) }));
        // Only the run is deleted; the report itself stays in place.
        Assert.DoesNotContain(run, await History());
    }

    [Fact]
    public async Task ListReportTypes_ReturnsTheTypes()
    {
        var types = Success(await Call(HttpMethod.Get, "/api/v1/Report/ListReportTypes"))["report_types"];
        // Assert.Equal on sequences also fixes order: orders comes before expiring_certificates,
        // and no other types may appear.
        Assert.Equal(new[] { "orders", "expiring_certificates" }, types.Select(t => (string)t["report_type"]));
    }

    [Fact]
    public async Task ListColumns_ReturnsTheTypesColumns()
    {
        var columns = Success(await Call(HttpMethod.Get, "/api/v1/Report/ListColumns?reportType=expiring_certificates"))["columns"];
        // The reportType query parameter selects which type's columns come back, and they are
        // expected in exactly this order.
        Assert.Equal(new[] { "certificate_id", "common_name", "valid_till", "days_remaining" }, columns.Select(c => (string)c["identifier"]));
    }
}
