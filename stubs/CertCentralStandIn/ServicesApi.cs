// STAND-IN: the certificate authority's services API (/services/v2) for the stand-in server: organizations,
// certificate orders, certificates, requests, domains, users, prices and vouchers, kept in memory.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

namespace CertCentralStandIn;

public static class ServicesApi
{
    private const string V2 = "/services/v2";
    private static readonly string[] DcvMethods = { "email", "dns-txt-token", "dns-cname-token", "http-token", "http-token-static" };
    private static readonly string[] UserFields = { "first_name", "last_name", "email", "username", "job_title", "telephone" };

    public static void Map(WebApplication app, Store store)
    {
        MapOrganizations(app, store);
        MapOrders(app, store);
        MapUsers(app, store);

        app.MapPut(V2 + "/certificate/{id:int}/revoke", async (int id, HttpRequest request) =>
        {
            var body = await Json.Body(request);
            lock (store)
            {
                if (!store.Certificates.TryGetValue(id, out var certificate))
                    return Json.Error(400, "invalid_certificate", "Certificate " + id + " does not exist.");
                if (certificate.Status == "revoked")
                    return Json.Error(400, "already_revoked", "Certificate " + id + " is already revoked.");
                certificate.Status = "revoked";
                var order = store.Orders[certificate.OrderId];
                if (Json.Int(order["certificate"]?["id"]) == id)
                {
                    order["status"] = "revoked";
                    order["certificate"]!["status"] = "revoked";
                }
                return Results.Json(new JsonObject { ["id"] = id, ["status"] = "revoked", ["revocation_reason"] = body["revocation_reason"]?.DeepClone() });
            }
        });

        app.MapGet(V2 + "/certificate/download/order/{id:int}", (int id) => store.With(store.Orders, id, "Order", order =>
            Results.Text(store.Certificates[Json.Int(order["certificate"]?["id"])!.Value].Pem, "application/x-pem-file")));

        app.MapGet(V2 + "/request", (HttpRequest request) =>
        {
            var search = request.Query["filters[search]"].ToString();
            lock (store)
                return Results.Json(new JsonObject { ["requests"] = Json.Array(store.Requests.Where(r => Json.Matches(search, Json.Text(r["order"]?["certificate"]?["common_name"])))) });
        });

        app.MapGet(V2 + "/domain", (HttpRequest request) =>
        {
            var search = request.Query["filters[search]"].ToString();
            lock (store)
                return Results.Json(new JsonObject { ["domains"] = Json.Array(store.Domains.Values.Where(d => Json.Matches(search, Json.Text(d["name"])))) });
        });
        app.MapPut(V2 + "/domain/{id:int}/dcv/emails", async (int id, HttpRequest request) =>
        {
            var emails = (await Json.Body(request))["email_array"] as JsonArray;
            return store.With(store.Domains, id, "Domain", domain =>
            {
                if (emails == null || emails.Count == 0)
                    return Json.Error(400, "invalid_email_array", "At least one email is required.");
                domain["email_array"] = emails.DeepClone();
                return Results.NoContent();
            });
        });
        app.MapGet(V2 + "/domain/{id:int}/dcv/emails", (int id) => store.With(store.Domains, id, "Domain", domain =>
            Results.Json(new JsonObject { ["email_array"] = domain["email_array"]!.DeepClone() })));

        app.MapGet(V2 + "/product/pricing", () =>
        {
            lock (store)
                return Results.Json(new JsonObject { ["standard_prices"] = store.SeedArray("standard_prices").DeepClone() });
        });
        app.MapGet(V2 + "/voucher/{id:int}", (int id) =>
        {
            lock (store)
            {
                var voucher = store.SeedArray("vouchers").FirstOrDefault(v => Json.Int(v["id"]) == id);
                return voucher == null ? Json.NotFound("Voucher order") : Results.Json(voucher.DeepClone());
            }
        });
    }

    private static void MapOrganizations(WebApplication app, Store store)
    {
        app.MapPost(V2 + "/organization", async (HttpRequest request) =>
        {
            var body = await Json.Body(request);
            if (string.IsNullOrWhiteSpace(Json.Text(body["name"])) || body["organization_contact"] is not JsonObject contact)
                return Json.Error(400, "missing_field", "name and organization_contact are required.");
            lock (store)
            {
                var id = store.NextId();
                body["id"] = id;
                body["status"] = "active";
                body["contacts"] = new JsonArray(contact.DeepClone());
                store.Organizations[id] = body;
                return Results.Json(new JsonObject { ["id"] = id }, statusCode: 201);
            }
        });
        app.MapGet(V2 + "/organization", (HttpRequest request) =>
        {
            var status = request.Query["filters[status]"].ToString();
            lock (store)
            {
                var organizations = store.Organizations.Values.Where(o => status == "" || Json.Text(o["status"]) == status)
                    .Select(o => new JsonObject { ["id"] = o["id"]!.DeepClone(), ["name"] = o["name"]!.DeepClone(), ["status"] = o["status"]!.DeepClone() }).ToList();
                return Results.Json(new JsonObject { ["organizations"] = Json.Array(organizations), ["page"] = Page(organizations.Count, organizations.Count, 0) });
            }
        });
        app.MapGet(V2 + "/organization/{id:int}", (int id) => store.With(store.Organizations, id, "Organization", organization => Results.Json(organization.DeepClone())));
        foreach (var (action, status) in new[] { ("activate", "active"), ("deactivate", "inactive") })
        {
            app.MapPut(V2 + "/organization/{id:int}/" + action, (int id) => store.With(store.Organizations, id, "Organization", organization =>
            {
                organization["status"] = status;
                return Results.NoContent();
            }));
        }
        app.MapGet(V2 + "/organization/{id:int}/contact", (int id) => store.With(store.Organizations, id, "Organization", organization =>
            Results.Json(new JsonObject { ["technical_contact"] = organization["contacts"]!.AsArray().FirstOrDefault()?.DeepClone() })));
        app.MapPut(V2 + "/organization/{id:int}/contact", async (int id, HttpRequest request) =>
        {
            var contacts = (await Json.Body(request))["contacts"] as JsonArray;
            return store.With(store.Organizations, id, "Organization", organization =>
            {
                if (contacts == null || contacts.Count == 0)
                    return Json.Error(400, "invalid_contacts", "At least one contact is required.");
                organization["contacts"] = contacts.DeepClone();
                return Results.NoContent();
            });
        });
    }

    private static void MapOrders(WebApplication app, Store store)
    {
        const string orders = V2 + "/order/certificate";
        app.MapPost(orders + "/{productNameId}", async (string productNameId, HttpRequest request) =>
        {
            var body = await Json.Body(request);
            lock (store)
            {
                var product = store.SeedArray("standard_prices").FirstOrDefault(p => Json.Text(p["name_id"]) == productNameId);
                if (product == null)
                    return Json.Error(400, "invalid_product", "Unknown product " + productNameId + ".");
                var organizationId = Json.Int(body["organization"]?["id"]) ?? 0;
                if (!store.Organizations.TryGetValue(organizationId, out var organization))
                    return Json.Error(400, "invalid_organization", "Organization " + organizationId + " does not exist.");
                var certificate = body["certificate"] as JsonObject ?? new JsonObject();
                var years = Json.Int(body["order_validity"]?["years"]) ?? 1;
                var orderId = store.NextId();
                // This stub signs the CSR at once and records the order as issued; a public CA
                // must first validate control of every requested domain, so issuance there waits
                // on that validation.
                if (!TryIssue(store, orderId, certificate, years, null, out var issued, out var refusal))
                    return refusal;
                var organizationSummary = new JsonObject { ["id"] = organizationId, ["name"] = organization["name"]!.DeepClone() };
                var productSummary = new JsonObject { ["name_id"] = productNameId, ["name"] = product["name"]!.DeepClone(), ["type"] = product["group_name"]?.DeepClone() };
                store.Orders[orderId] = new JsonObject
                {
                    ["id"] = orderId,
                    ["status"] = "issued",
                    ["date_created"] = Json.Date(DateTime.UtcNow),
                    ["validity_years"] = years,
                    ["product_name_id"] = productNameId,
                    ["product"] = productSummary,
                    ["organization"] = organizationSummary,
                    ["dcv_method"] = "email",
                    ["comments"] = body["comments"]?.DeepClone(),
                    ["certificate"] = CurrentCertificate(issued, certificate)
                };
                var requester = (body["organization"]?["contacts"] as JsonArray)?.FirstOrDefault()?["email"] ?? organization["organization_contact"]?["email"];
                var requestId = store.NextId();
                store.Requests.Add(new JsonObject
                {
                    ["id"] = requestId,
                    ["date"] = Json.Date(DateTime.UtcNow),
                    ["type"] = "new_request",
                    ["status"] = "pending",
                    ["order"] = new JsonObject { ["id"] = orderId, ["certificate"] = new JsonObject { ["common_name"] = issued.CommonName }, ["organization"] = organizationSummary.DeepClone(), ["product"] = productSummary.DeepClone() },
                    ["requester"] = new JsonObject { ["email"] = requester?.DeepClone() }
                });
                var domainName = issued.CommonName.StartsWith("*.") ? issued.CommonName[2..] : issued.CommonName;
                if (!store.Domains.Values.Any(d => Json.Text(d["name"]) == domainName && Json.Int(d["organization"]?["id"]) == organizationId))
                {
                    var domainId = store.NextId();
                    store.Domains[domainId] = new JsonObject { ["id"] = domainId, ["name"] = domainName, ["organization"] = organizationSummary.DeepClone(), ["email_array"] = new JsonArray() };
                }
                return Results.Json(new JsonObject { ["id"] = orderId, ["requests"] = new JsonArray(new JsonObject { ["id"] = requestId, ["status"] = "pending" }) }, statusCode: 201);
            }
        });
        app.MapGet(orders, (HttpRequest request) =>
        {
            var search = request.Query["filters[search]"].ToString();
            lock (store)
            {
                var found = store.Orders.Values.Where(o => Json.Matches(search, Json.Text(o["certificate"]?["common_name"]))).ToList();
                return Results.Json(new JsonObject { ["orders"] = Json.Array(found), ["page"] = Page(found.Count, found.Count, 0) });
            }
        });
        app.MapGet(orders + "/{id:int}", (int id) => store.With(store.Orders, id, "Order", order => Results.Json(order.DeepClone())));
        app.MapPut(orders + "/{id:int}/dcv-method", async (int id, HttpRequest request) =>
        {
            var method = Json.Text((await Json.Body(request))["dcv_method"]);
            return store.With(store.Orders, id, "Order", order =>
            {
                if (!DcvMethods.Contains(method))
                    return Json.Error(400, "invalid_dcv_method", "Unknown DCV method " + method + ".");
                order["dcv_method"] = method;
                var answer = new JsonObject { ["dcv_method"] = method };
                if (method != "email")
                    answer["dcv_random_value"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                return Results.Json(answer);
            });
        });
        foreach (var kind in new[] { "reissue", "duplicate" })
        {
            app.MapPost(orders + "/{id:int}/" + kind, async (int id, HttpRequest request) =>
            {
                var body = await Json.Body(request);
                var certificate = kind == "reissue" ? body["certificate"] as JsonObject ?? new JsonObject() : body;
                return store.With(store.Orders, id, "Order", order =>
                {
                    var years = Json.Int(certificate["cert_validity"]?["years"]) ?? Json.Int(order["validity_years"]) ?? 1;
                    if (!TryIssue(store, id, certificate, years, order["certificate"]!.AsObject(), out var issued, out var refusal))
                        return refusal;
                    issued.Kind = kind;
                    if (kind == "reissue")
                        order["certificate"] = CurrentCertificate(issued, certificate);
                    return Results.Json(new JsonObject { ["id"] = issued.Id }, statusCode: 201);
                });
            });
            app.MapGet(orders + "/{id:int}/" + kind, (int id) => store.With(store.Orders, id, "Order", order => Results.Json(new JsonObject
            {
                ["certificates"] = new JsonArray(store.Certificates.Values.Where(c => c.OrderId == id && c.Kind == kind).Select(c => (JsonNode)c.ToJson()).ToArray())
            })));
        }
        app.MapGet(orders + "/{id:int}/validation", (int id) => store.With(store.Orders, id, "Order", order =>
        {
            var method = Json.Text(order["dcv_method"]);
            // Orders in this stub are only ever issued or revoked, never pending, so every domain
            // is reported as validated; a public CA reports each domain's status from its actual
            // control check.
            var status = Json.Text(order["status"]) == "pending" ? "pending" : "validated";
            var domains = order["certificate"]!["dns_names"]!.AsArray().Select(n => (JsonNode)new JsonObject { ["name"] = Json.Text(n), ["dcv_method"] = method, ["status"] = status });
            return Results.Json(new JsonObject { ["order_id"] = id, ["dcv_method"] = method, ["domains"] = new JsonArray(domains.ToArray()) });
        }));
        app.MapPost(orders + "/{id:int}/csr", async (int id, HttpRequest request) =>
        {
            var csr = Json.Text((await Json.Body(request))["csr"]);
            return store.With(store.Orders, id, "Order", order =>
            {
                try
                {
                    CertificateRequest.LoadSigningRequestPem(csr ?? "", HashAlgorithmName.SHA256);
                }
                catch (Exception e) when (e is CryptographicException or ArgumentException)
                {
                    return Json.Error(400, "invalid_csr", "The CSR could not be parsed.");
                }
                order["certificate"]!["csr"] = csr;
                return Results.NoContent();
            });
        });
    }

    private static void MapUsers(WebApplication app, Store store)
    {
        app.MapPost(V2 + "/user", async (HttpRequest request) =>
        {
            var body = await Json.Body(request);
            if (string.IsNullOrWhiteSpace(Json.Text(body["email"])))
                return Json.Error(400, "missing_field", "email is required.");
            lock (store)
            {
                var id = store.NextId();
                var user = new JsonObject { ["id"] = id, ["status"] = "active", ["access_roles"] = Roles(body["Accesss_Roles"]) };
                foreach (var field in UserFields)
                    user[field] = body[field]?.DeepClone();
                store.Users[id] = user;
                return Results.Json(new JsonObject { ["id"] = id }, statusCode: 201);
            }
        });
        app.MapGet(V2 + "/user", (HttpRequest request) =>
        {
            var search = request.Query["filters[search]"].ToString();
            var status = request.Query["filters[status]"].ToString();
            var limit = int.TryParse(request.Query["limit"], out var l) ? l : int.MaxValue;
            var offset = int.TryParse(request.Query["offset"], out var o) ? o : 0;
            lock (store)
            {
                var users = store.Users.Values.Where(u => (status == "" || Json.Text(u["status"]) == status)
                    && Json.Matches(search, UserFields.Take(4).Select(f => Json.Text(u[f])).ToArray())).ToList();
                return Results.Json(new JsonObject
                {
                    ["users"] = Json.Array(users.Skip(offset).Take(limit)),
                    ["page"] = Page(users.Count, Math.Min(limit, users.Count), offset)
                });
            }
        });
        app.MapGet(V2 + "/user/{id:int}", (int id) => store.With(store.Users, id, "User", user => Results.Json(user.DeepClone())));
        app.MapPut(V2 + "/user/{id:int}", async (int id, HttpRequest request) =>
        {
            var body = await Json.Body(request);
            return store.With(store.Users, id, "User", user =>
            {
                foreach (var field in UserFields.Where(f => body[f] != null))
                    user[field] = body[field]!.DeepClone();
                return Results.NoContent();
            });
        });
        app.MapPut(V2 + "/user/{id:int}/role", async (int id, HttpRequest request) =>
        {
            var body = await Json.Body(request);
            return store.With(store.Users, id, "User", user =>
            {
                user["access_roles"] = Roles(body);
                return Results.NoContent();
            });
        });
        app.MapDelete(V2 + "/user/{id:int}", (int id) => store.With(store.Users, id, "User", user =>
        {
            store.Users.Remove(id);
            return Results.NoContent();
        }));
    }

    /// <summary>Signs the certificate's CSR; a missing name or names come from the order's current certificate.</summary>
    private static bool TryIssue(Store store, int orderId, JsonObject certificate, int years, JsonObject current, out IssuedCertificate issued, out IResult refusal)
    {
        issued = null;
        refusal = null;
        try
        {
            var commonName = Json.Text(certificate["common_name"]) ?? Json.Text(current?["common_name"]);
            var dnsNames = (certificate["dns_names"] as JsonArray ?? current?["dns_names"] as JsonArray)?.Select(Json.Text);
            issued = store.Authority.Issue(store.NextId(), orderId, commonName, dnsNames, Json.Text(certificate["csr"]), years);
            store.Certificates[issued.Id] = issued;
            return true;
        }
        catch (Exception e) when (e is CryptographicException or ArgumentException)
        {
            refusal = Json.Error(400, "invalid_csr", "The CSR could not be signed: " + e.Message);
            return false;
        }
    }

    private static JsonObject CurrentCertificate(IssuedCertificate issued, JsonObject body)
    {
        var certificate = issued.ToJson();
        certificate["signature_hash"] = body["signature_hash"]?.DeepClone();
        certificate["server_platform"] = body["server_platform"]?.DeepClone();
        return certificate;
    }

    private static JsonArray Roles(JsonNode roles) =>
        new JsonArray((roles as JsonArray ?? new JsonArray(roles?.DeepClone())).Where(r => r != null)
            .Select(r => (JsonNode)new JsonObject { ["id"] = Json.Int(r["Id"] ?? r["id"]) }).ToArray());

    private static JsonObject Page(int total, int limit, int offset) =>
        new JsonObject { ["total"] = total, ["limit"] = limit, ["offset"] = offset };
}
