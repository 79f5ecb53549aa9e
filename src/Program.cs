/*
 * Starts the web API: registers controllers with Newtonsoft.Json, a typed HttpClient for the
 * external API service and a scoped repository per interface, and sets up HS256 bearer-token
 * authentication. It then runs the app with authentication before authorization, so the user is
 * known when controllers' policies are checked.
 */
using System.Text;
using DigicertIntegration.DTOs.JWTDto;
using DigicertIntegration.Repositories.ICertificateRepository;
using DigicertIntegration.Repositories.IOrderRepository;
using DigicertIntegration.Repositories.IOrganizationRepository;
using DigicertIntegration.Repositories.IProductController;
using DigicertIntegration.Repositories.IReportRepository;
using DigicertIntegration.Repositories.IRequestRepository;
using DigicertIntegration.Repositories.IUserRepository;
using DigicertIntegration.Repositories.IVoucherRepository;
using DigicertIntegration.Services.CertificateService;
using DigicertIntegration.Services.OrderService;
using DigicertIntegration.Services.OrganizationService;
using DigicertIntegration.Services.ProductRepository;
using DigicertIntegration.Services.ReportService;
using DigicertIntegration.Services.RequestService;
using DigicertIntegration.Services.UserService;
using DigicertIntegration.Services.VoucherService;
using Microsoft.IdentityModel.Tokens;
using ZENTEREX.Services.ExternalAPI;
using ZENTEREX.Services.ExternalAPI.Interfaces;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers().AddNewtonsoftJson();
// A typed client: the factory injects an HttpClient whose handler comes from a shared pool, so
// ExternalAPIService neither creates nor disposes its own.
builder.Services.AddHttpClient<IExternalAPIService, ExternalAPIService>();
builder.Services.AddScoped<IUserRepository, UserRepository>();
builder.Services.AddScoped<IOrderRepository, OrderRepository>();
builder.Services.AddScoped<IOrganizationRepository, OrganizationRepository>();
builder.Services.AddScoped<IProductRepository, ProductRepository>();
builder.Services.AddScoped<IReportRepository, ReportRepository>();
builder.Services.AddScoped<IRequestRepository, RequestRepository>();
builder.Services.AddScoped<ICertificateRepository, CertificateRepository>();
builder.Services.AddScoped<IVoucherRepository, VoucherRepository>();

// Get returns null when the jwt section is absent; the options lambda below reads it only when the
// bearer options are first built, so that fails on the first request rather than at startup.
var jwtSettings = builder.Configuration.GetSection("jwt").Get<jwt>();
builder.Services.AddAuthentication("Bearer").AddJwtBearer("Bearer", options =>
{
    // The audience goes unchecked; the issuer must match the configured one and the signature must
    // be HS256 with the key's UTF-8 bytes.
    options.TokenValidationParameters = new TokenValidationParameters
    {
        ValidateIssuer = true,
        ValidIssuer = jwtSettings.Issuer,
        ValidateAudience = false,
        ValidateIssuerSigningKey = true,
        IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwtSettings.Key)),
        ValidAlgorithms = new[] { SecurityAlgorithms.HmacSha256 }
    };
});
builder.Services.AddAuthorization();

var app = builder.Build();

app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();

app.Run();
