// STAND-IN: a tiny certificate authority for the stand-in server. It makes its own CA key at start and
// signs the CSRs of the orders, reissues and duplicates; nothing it issues is trusted anywhere.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

namespace CertCentralStandIn;

public class CertificateAuthority
{
    private readonly ECDsa _key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    private readonly X509Certificate2 _ca;

    public CertificateAuthority()
    {
        var request = new CertificateRequest("CN=Stand-in CA", _key, HashAlgorithmName.SHA256);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        _ca = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(20));
    }

    /// <summary>
    /// Signs the CSR for the common name (the CSR's own where none is given) and the other names.
    /// Throws CryptographicException or ArgumentException where the CSR doesn't parse or its signature is wrong.
    /// </summary>
    public IssuedCertificate Issue(int id, int orderId, string commonName, IEnumerable<string> dnsNames, string csrPem, int years)
    {
        var csr = CertificateRequest.LoadSigningRequestPem(csrPem ?? "", HashAlgorithmName.SHA256);
        commonName = string.IsNullOrWhiteSpace(commonName)
            ? csr.SubjectName.EnumerateRelativeDistinguishedNames().FirstOrDefault(r => r.GetSingleElementType().Value == "2.5.4.3")?.GetSingleElementValue()
            : commonName;
        if (string.IsNullOrWhiteSpace(commonName))
        {
            throw new ArgumentException("The CSR names no common name.");
        }
        var names = new[] { commonName }.Concat(dnsNames ?? Enumerable.Empty<string>()).Where(n => !string.IsNullOrWhiteSpace(n)).Distinct().ToList();
        var subject = new X500DistinguishedNameBuilder();
        subject.AddCommonName(commonName);
        var request = new CertificateRequest(subject.Build(), csr.PublicKey, HashAlgorithmName.SHA256);
        var alternativeNames = new SubjectAlternativeNameBuilder();
        names.ForEach(alternativeNames.AddDnsName);
        request.CertificateExtensions.Add(alternativeNames.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        var now = DateTimeOffset.UtcNow;
        // This stub makes the certificate last one to three years as asked, after clamping; under
        // CA/Browser Forum rules a publicly trusted TLS certificate lasts at most 398 days,
        // whatever the order's term.
        var certificate = request.Create(_ca.SubjectName, X509SignatureGenerator.CreateForECDsa(_key), now.AddMinutes(-1), now.AddYears(Math.Clamp(years, 1, 3)), RandomNumberGenerator.GetBytes(16));
        return new IssuedCertificate { Id = id, OrderId = orderId, CommonName = commonName, DnsNames = names, Csr = csrPem, Certificate = certificate, Created = DateTime.UtcNow };
    }
}

public class IssuedCertificate
{
    public int Id;
    public int OrderId;
    public string CommonName;
    public List<string> DnsNames;
    public string Csr;
    public string Kind = "order";
    public string Status = "issued";
    public X509Certificate2 Certificate;
    public DateTime Created;

    public string Pem => Certificate.ExportCertificatePem() + "\n";

    public JsonObject ToJson() => new JsonObject
    {
        ["id"] = Id,
        ["thumbprint"] = Certificate.Thumbprint,
        ["serial_number"] = Certificate.SerialNumber,
        ["common_name"] = CommonName,
        ["dns_names"] = new JsonArray(DnsNames.Select(n => (JsonNode)n).ToArray()),
        ["status"] = Status,
        ["date_created"] = Json.Date(Created),
        ["date_issued"] = Json.Date(Certificate.NotBefore),
        ["valid_till"] = Certificate.NotAfter.ToUniversalTime().ToString("yyyy-MM-dd"),
        ["days_remaining"] = (int)(Certificate.NotAfter.ToUniversalTime() - DateTime.UtcNow).TotalDays,
        ["csr"] = Csr
    };
}
