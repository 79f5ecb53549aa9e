/*
 * Declares the order operations OrderController delegates to; each controller action awaits one
 * method and returns its result in an OK response. Most methods take a language code read from a
 * request header, and most return the shared APIResult wrapper.
 */
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.DTOs.OrderDto;

namespace DigicertIntegration.Repositories.IOrderRepository
{
    public interface IOrderRepository
    {
        Task<APIResult> ListOrders(string lang);
        Task<APIResult> ChangeDCVMethod(DcvPostDto dcvPostDto, int id, string lang);
        Task<APIResult> ReissueCertificate(CertificatePostDto certificateDto, int id, string lang);
        Task<APIResult> DuplicateCertificate(CertificateDto certificateDto, int id, string lang);
        Task<APIResult> ValidationStatus(int id, string lang);
        Task<APIResult> RevokeOrderCertificates(RevokePostDto revokePostDto, int id, string lang);
        Task<APIResult> UpdateCSR(CsrPostDto csrPostDto, int id, string lang);
        Task<APIResult> ListReissues(int orderId);
        Task<APIResult> ListDuplicates(int orderId, string lang);
        /// <summary>
        /// token is the bare bearer token: OrderController strips the "Bearer " prefix from the
        /// Authorization header before passing it in.
        /// </summary>
        Task<APIResult> MyOrders(SearchOrderDTO searchOrderDTO, string token);
        Task<APIResult> OrderInfo(int orderId);
        Task<APIResult> WooCommerceOrder(WooOrderPostDto wooOrderPostDto, string lang);
        Task<APIResult> OrderCertificate(CertificateOrderPostDto orderDto, string type, string lang);

        /// <summary>
        /// Key holds the file bytes and Value the content type, which OrderController passes to
        /// File; the controller supplies a certificateId as this argument.
        /// </summary>
        Task<KeyValuePair<byte[], string>> DownloadCertificate(int orderId);
        Task<APIResult> ResendEmails(string domain, int organizationId, EmailsArrayPostDto emails);
        Task<APIResult> DomainEmails(string domain, int organizationId);
    }
}
