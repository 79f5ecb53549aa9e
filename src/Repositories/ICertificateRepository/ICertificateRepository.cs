/*
 * Declares fetching a certificate download by order id, returned as an APIResult.
 */
using DigicertIntegration.DTOs.CommonDto;

namespace DigicertIntegration.Repositories.ICertificateRepository
{
    public interface ICertificateRepository
    {
        Task<APIResult> DownloadCertificateByOrderId(int? orderId, string lang);
    }
}
