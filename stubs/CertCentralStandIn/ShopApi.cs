// STAND-IN: the WooCommerce shop's REST API (/wp-json/wc/v3) for the stand-in server: the seeded products
// and their variations, and orders kept in memory with totals computed from the variations' prices.
using System.Globalization;
using System.Text.Json.Nodes;

namespace CertCentralStandIn;

public static class ShopApi
{
    private const string Root = "/wp-json/wc/v3";
    private static readonly string[] OrderFields = { "payment_method", "payment_method_title", "set_paid", "billing", "shipping", "shipping_lines" };

    public static void Map(WebApplication app, Store store)
    {
        app.MapGet(Root + "/products", (HttpRequest request) =>
        {
            var status = request.Query["status"].ToString();
            var stockStatus = request.Query["stock_status"].ToString();
            var perPage = int.TryParse(request.Query["per_page"], out var p) ? p : 10;
            lock (store)
            {
                var products = store.SeedArray("products")
                    .Where(x => (status == "" || Json.Text(x!["status"]) == status) && (stockStatus == "" || Json.Text(x!["stock_status"]) == stockStatus))
                    .Take(perPage)
                    .Select(x =>
                    {
                        var product = x!.DeepClone().AsObject();
                        product.Remove("variations");
                        return (JsonNode)product;
                    });
                return Results.Json(new JsonArray(products.ToArray()));
            }
        });
        app.MapGet(Root + "/products/{id:int}/variations", (int id, HttpRequest request) =>
        {
            lock (store)
            {
                var variations = Product(store, id)?["variations"]?.AsArray().OrderBy(v => Json.Int(v!["id"])).ToList();
                if (variations == null)
                    return Json.Error(404, "woocommerce_rest_product_invalid_id", "Invalid product ID.");
                // WooCommerce lists variations newest first by date unless told otherwise; this
                // stub sorts by id ascending and reverses only when order=desc.
                if (request.Query["order"] == "desc")
                    variations.Reverse();
                return Results.Json(Json.Array(variations));
            }
        });
        app.MapPost(Root + "/orders", async (HttpRequest request) =>
        {
            var body = await Json.Body(request);
            lock (store)
            {
                var lines = new JsonArray();
                decimal total = 0;
                foreach (var item in body["line_items"] as JsonArray ?? new JsonArray())
                {
                    var variationId = Json.Int(item?["variation_id"]);
                    var product = Product(store, Json.Int(item?["product_id"]) ?? 0);
                    var variation = (product?["variations"] as JsonArray)?.FirstOrDefault(v => Json.Int(v!["id"]) == variationId);
                    if (variation == null)
                        return Json.Error(400, "woocommerce_rest_invalid_product_id", "Line item " + (lines.Count + 1) + " names no known product and variation.");
                    var quantity = Json.Int(item!["quantity"]) ?? 1;
                    var price = decimal.Parse(Json.Text(variation["price"])!, CultureInfo.InvariantCulture);
                    // Shipping lines are copied onto the order but never added to this total,
                    // unlike WooCommerce, whose order total includes shipping.
                    total += price * quantity;
                    lines.Add(new JsonObject
                    {
                        ["product_id"] = product!["id"]!.DeepClone(),
                        ["variation_id"] = variationId,
                        ["name"] = product["name"]!.DeepClone(),
                        ["quantity"] = quantity,
                        ["price"] = price,
                        ["total"] = (price * quantity).ToString("F2", CultureInfo.InvariantCulture)
                    });
                }
                var order = new JsonObject
                {
                    ["id"] = store.NextId(),
                    ["status"] = "pending",
                    ["date_created"] = Json.Date(DateTime.UtcNow),
                    ["line_items"] = lines,
                    ["total"] = total.ToString("F2", CultureInfo.InvariantCulture)
                };
                foreach (var field in OrderFields)
                    order[field] = body[field]?.DeepClone();
                store.ShopOrders.Add(order);
                return Results.Json(order.DeepClone(), statusCode: 201);
            }
        });
    }

    private static JsonNode Product(Store store, int id) =>
        store.SeedArray("products").FirstOrDefault(p => Json.Int(p!["id"]) == id);
}
