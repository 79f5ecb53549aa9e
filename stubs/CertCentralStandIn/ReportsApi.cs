// STAND-IN: the certificate authority's reports API (/reports/v1/report) for the stand-in server. Reports
// and their runs are kept in memory; a run's rows are computed from the stand-in's orders.
using System.Text.Json.Nodes;

namespace CertCentralStandIn;

public static class ReportsApi
{
    private const string Root = "/reports/v1/report";

    public static void Map(WebApplication app, Store store)
    {
        app.MapPost(Root, async (HttpRequest request) =>
        {
            var body = await Json.Body(request);
            lock (store)
            {
                var id = store.NextId();
                body["report_identifier"] = id;
                body["created_at"] = Json.Date(DateTime.UtcNow);
                store.Reports[id] = body;
                return Results.Json(body.DeepClone(), statusCode: 201);
            }
        });
        app.MapPut(Root + "/{id:int}", async (int id, HttpRequest request) =>
        {
            var body = await Json.Body(request);
            return store.With(store.Reports, id, "Report", report =>
            {
                foreach (var field in body.Where(f => f.Key != "report_identifier" && f.Value != null))
                    report[field.Key] = field.Value.DeepClone();
                return Results.Json(report.DeepClone());
            });
        });
        app.MapGet(Root + "/{id:int}", (int id) => store.With(store.Reports, id, "Report", report => Results.Json(report.DeepClone())));
        app.MapPost(Root + "/{id:int}/run", (int id) => store.With(store.Reports, id, "Report", report =>
        {
            var columns = ReportType(store, Json.Text(report["report_metadata"]?["report_type"]))?["columns"]?.AsArray() ?? new JsonArray();
            var wanted = (report["report_metadata"]?["columns"] as JsonArray)?.Select(c => Json.Text(c?["identifier"])).ToList();
            if (wanted == null || wanted.Count == 0)
                wanted = columns.Select(c => Json.Text(c!["identifier"])).ToList();
            var rows = store.Orders.Values.Select(order =>
            {
                var row = new JsonObject();
                foreach (var column in wanted.Where(c => c != null))
                    row[column] = Lookup(order, Json.Text(columns.FirstOrDefault(c => Json.Text(c!["identifier"]) == column)?["path"]))?.DeepClone();
                return (JsonNode)row;
            }).ToArray();
            var runId = store.NextId();
            var run = new JsonObject
            {
                ["report_run_identifier"] = runId,
                ["report_identifier"] = id,
                ["display_name"] = report["display_name"]?.DeepClone(),
                ["status"] = "COMPLETED",
                ["created_at"] = Json.Date(DateTime.UtcNow),
                ["total_rows"] = rows.Length
            };
            store.ReportRuns[runId] = new JsonObject { ["summary"] = run, ["rows"] = new JsonArray(rows) };
            return Results.Json(run.DeepClone(), statusCode: 201);
        }));
        app.MapGet(Root + "/{id:int}/{run:int}/json", (int id, int run) => WithRun(store, id, run, found => Results.Json(found["rows"]!.DeepClone())));
        app.MapGet(Root + "/history", () =>
        {
            lock (store)
                return Results.Json(new JsonObject { ["report_runs"] = Json.Array(store.ReportRuns.Values.Select(r => r["summary"])) });
        });
        app.MapDelete(Root + "/scheduled/{id:int}", (int id) => store.With(store.Reports, id, "Report", report =>
        {
            report["schedule"] = null;
            return Results.NoContent();
        }));
        app.MapDelete(Root + "/{id:int}", (int id) => store.With(store.Reports, id, "Report", report =>
        {
            store.Reports.Remove(id);
            foreach (var run in store.ReportRuns.Where(r => Json.Int(r.Value["summary"]!["report_identifier"]) == id).ToList())
                store.ReportRuns.Remove(run.Key);
            return Results.NoContent();
        }));
        app.MapDelete(Root + "/{id:int}/{run:int}", (int id, int run) => WithRun(store, id, run, found =>
        {
            store.ReportRuns.Remove(run);
            return Results.NoContent();
        }));
        app.MapGet(Root + "/types", () =>
        {
            lock (store)
                return Results.Json(new JsonObject
                {
                    ["report_types"] = new JsonArray(store.SeedArray("report_types").Select(t => (JsonNode)new JsonObject
                    {
                        ["report_type"] = t!["report_type"]!.DeepClone(),
                        ["display_name"] = t["display_name"]!.DeepClone()
                    }).ToArray())
                });
        });
        app.MapGet(Root + "/names", () =>
        {
            lock (store)
                return Results.Json(new JsonObject
                {
                    ["reports"] = new JsonArray(store.Reports.Values.Select(r => (JsonNode)new JsonObject
                    {
                        ["report_identifier"] = r["report_identifier"]!.DeepClone(),
                        ["display_name"] = r["display_name"]?.DeepClone()
                    }).ToArray())
                });
        });
        app.MapGet(Root + "/types/{type}/supported-columns", (string type) =>
        {
            lock (store)
            {
                var columns = ReportType(store, type)?["columns"]?.AsArray();
                if (columns == null)
                    return Json.Error(404, "invalid_report_type", "Unknown report type " + type + ".");
                return Results.Json(new JsonObject
                {
                    ["columns"] = new JsonArray(columns.Select(c => (JsonNode)new JsonObject
                    {
                        ["identifier"] = c!["identifier"]!.DeepClone(),
                        ["display_name"] = c["display_name"]!.DeepClone()
                    }).ToArray())
                });
            }
        });
    }

    private static JsonNode ReportType(Store store, string type) =>
        store.SeedArray("report_types").FirstOrDefault(t => Json.Text(t!["report_type"]) == type);

    /// <summary>Follows a dotted path such as "certificate.common_name" into the order.</summary>
    private static JsonNode Lookup(JsonNode node, string path)
    {
        foreach (var part in (path ?? "").Split('.', StringSplitOptions.RemoveEmptyEntries))
            node = (node as JsonObject)?[part];
        return string.IsNullOrEmpty(path) ? null : node;
    }

    private static IResult WithRun(Store store, int id, int run, Func<JsonObject, IResult> action)
    {
        lock (store)
            return store.ReportRuns.TryGetValue(run, out var found) && Json.Int(found["summary"]!["report_identifier"]) == id
                ? action(found)
                : Json.NotFound("Report run");
    }
}
