/*
 * Wraps a certificate-ordering REST API and a WooCommerce store API behind IOrderRepository. Most
 * methods turn each call's outcome into an APIResult through SuccessMe or FailMe. Each method
 * builds a URL from a host set in configuration, calls IExternalAPIService with a header list
 * built once in the constructor, and turns a 400 response with error entries into a failure whose
 * message joins those errors. OrderCertificate ties the parts together: it resolves or creates an
 * organization, posts the certificate order to an endpoint chosen by product type, and only then
 * creates the store order. MyOrders merges filtered remote orders with stored requests for the
 * organizations whose contact email matches the current user.
 */
using DigicertIntegration.DTOs;
using DigicertIntegration.DTOs.AccountDto;
using DigicertIntegration.DTOs.OrganizationDto;
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.DTOs.OrderDto;
using DigicertIntegration.Repositories.IOrderRepository;
using DigicertIntegration.Repositories.IOrganizationRepository;
using DigicertIntegration.Repositories.IRequestRepository;
using DigicertIntegration.Repositories.IUserRepository;
using DigicertIntegration.Utilities.EncodingHandler;
using Microsoft.Extensions.Configuration;
using System.Net;
using ZENTEREX.Services.ExternalAPI.Interfaces;
using static DigicertIntegration.DTOs.CommonDto.APIResult;
using static DigicertIntegration.DTOs.OrderDto.OrderCreateDto;

namespace DigicertIntegration.Services.OrderService
{
    /// <summary>
    /// Keeps no per-call state: the two header lists and two hosts are set once in the constructor
    /// and reused by every request. The three repositories supply the current user, stored
    /// requests, and organization lookup or creation.
    /// </summary>
    public class OrderRepository : IOrderRepository
    {
        private readonly IExternalAPIService _externalAPIService;
        /// <summary>
        /// Basic Authorization header for the store API; only WooCommerceOrder sends it.
        /// </summary>
        private List<KeyValuePair<string, string>> _woocommerceHeader;
        /// <summary>
        /// Developer-key header sent with every call to the certificate API, including the
        /// organization and domain lookups.
        /// </summary>
        private List<KeyValuePair<string, string>> _digiHeader;
        /// <summary>
        /// Base URL put in front of every certificate API path, such as
        /// /services/v2/order/certificate.
        /// </summary>
        private readonly string _digicertHost;
        /// <summary>
        /// Base URL for the store's /wp-json/wc/v3/orders endpoint.
        /// </summary>
        private readonly string _woocommerceHost;
        private readonly IUserRepository _iuserRepository;
        private readonly IRequestRepository _iRequestRepository;
        private readonly IOrganizationRepository _iOrganizationRepository;

        public OrderRepository(IExternalAPIService externalAPIService, IConfiguration configuration,
            IUserRepository iuserRepository, IRequestRepository requestRepository, IOrganizationRepository organizationRepository)
        {
            this._externalAPIService = externalAPIService;
            // Key and secret are joined with a colon, the user:password form used by HTTP Basic
            // authentication, before Encoder.encoding turns them into the header value.
            var productionSecret = configuration["Woocommerce:Key"] + ":" + configuration["Woocommerce:Secret"];
            var header = Encoder.encoding(productionSecret);
            // A missing configuration key gives null through the IConfiguration indexer, and
            // nothing here checks for it, so a gap only shows up when a request is sent.
            this._digiHeader = new List<KeyValuePair<string, string>>() {
             new KeyValuePair<string, string> ("X-DC-DEVKEY", configuration["DigicertKey"]),
            };
            this._woocommerceHeader = new List<KeyValuePair<string, string>>() {
             new KeyValuePair<string, string> ("Authorization", "Basic " +   header),
            };
            this._woocommerceHost = configuration["SslMain"];
            this._digicertHost = configuration["DigicertSystemHost"];
            _iuserRepository = iuserRepository;
            _iRequestRepository = requestRepository;
            _iOrganizationRepository = organizationRepository;

        }

        /// <summary>
        /// Posts a certificate order to the full endpoint URL built by the caller, usually
        /// OrderCertificate. On success the result Id is the created order's id, which
        /// OrderCertificate tests for being above 0.
        /// </summary>
        public async Task<APIResult> PostCertificateOrder(OrderCreateDto orderDto, string endpoint)
        {
            var result = new APIResult();
            try
            {
                // CallAsync receives OrderCreateDto and ErrorsDto as type arguments. The code
                // below reads externalCheck.Value as an ErrorsDto both for the 400 error list and
                // for the success id.
                var externalCheck = await _externalAPIService.CallAsync<OrderCreateDto, ErrorsDto>("POST", endpoint, orderDto, this._digiHeader);
                if (externalCheck.StatusCode == 400)
                {
                    bool containErrors = TryCast<ErrorsDto>(externalCheck.Value, out ErrorsDto errorsDto);
                    if (containErrors)
                    {
                        // On a 400 whose body is an ErrorsDto, every error message is joined with
                        // single spaces, so errors "a" and "b" become the failure message "a b",
                        // with Id -1. A 400 body of another type skips this branch and reaches the
                        // success line.
                        return result.FailMe(-1, String.Join(" ", errorsDto.errors.Select(q => q.message).ToList()), false, RESPONSE_CODE.ERROR);
                    }
                }
                // The id is read from Value cast to ErrorsDto. A Value of another type throws
                // InvalidCastException, and the catch turns that into a failure whose message ends
                // with the exception text.
                return result.SuccessMe(((ErrorsDto)externalCheck.Value).id, "Order has been created", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch (Exception ex)
            {
                return result.FailMe(-1, "Failed to check " + ex.Message, false, RESPONSE_CODE.ERROR);
            }
        }

        /// <summary>
        /// Same flow as PostCertificateOrder, but for document signing orders. Success always
        /// reports Id 1 instead of an order id, and the catch leaves out the exception text.
        /// </summary>
        public async Task<APIResult> PostCertificateDocumentSigningOrder(DocumentSigningDto orderDto, string endpoint)
        {
            var result = new APIResult();
            try
            {
                var externalCheck = await _externalAPIService.CallAsync<DocumentSigningDto, ErrorsDto>("POST", endpoint, orderDto, this._digiHeader);
                if (externalCheck.StatusCode == 400)
                {
                    bool containErrors = TryCast<ErrorsDto>(externalCheck.Value, out ErrorsDto errorsDto);
                    if (containErrors)
                    {
                        return result.FailMe(-1, String.Join(" ", errorsDto.errors.Select(q => q.message).ToList()), false, RESPONSE_CODE.ERROR);
                    }
                }
                return result.SuccessMe(1, "Order has been created", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR);
            }
        }

        /// <summary>
        /// Fetches the certificate order list with no search filter and returns the response Value
        /// unchanged as the result data.
        /// </summary>
        public async Task<APIResult> ListOrders(string lang)
        {
            var result = new APIResult();
            try
            {
                var externalCheck = await _externalAPIService.CallAsync<ListOrdersDto>("GET", _digicertHost + $"/services/v2/order/certificate", this._digiHeader);
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR);
            }
        }

        /// <summary>
        /// Resolves the user from the token and finds the organization ids whose contact email
        /// equals the user's email. Stored requests are loaded for those ids before any remote
        /// call, so every success path can return them. Remote orders are fetched only when at
        /// least one organization matched.
        /// </summary>
        public async Task<APIResult> MyOrders(SearchOrderDTO searchOrderDTO, string token)
        {
            var result = new APIResult();

            try
            {

                var res = await _iuserRepository.GetCurrentUser(token);
                // res.Result is cast to UserDetailsGetDto. Any other type, or a null Data, throws
                // and ends in the catch's "Failed to check".
                var currentUserDetail = (UserDetailsGetDto)res.Result;
                // Makes one organization-list call plus one call per organization, one after
                // another, so the time taken grows with the number of organizations on the
                // account.
                var orgIds = await OrganizationIdsUserRelated(currentUserDetail.Data.User_Email);
                var requests = await _iRequestRepository.ListRequests(searchOrderDTO, orgIds, currentUserDetail.Data.User_Email);
                if (orgIds.Count() > 0)
                {
                    // Only the free search text is sent to the remote API, URL-encoded as
                    // filters[search]. Product, name, status, id and date filters are applied
                    // locally below.
                    var externalCheck = await _externalAPIService.CallAsync<ListOrdersDto>("GET", _digicertHost + $"/services/v2/order/certificate?filters[search]={WebUtility.UrlEncode(searchOrderDTO.Search)}", this._digiHeader);
                    if (externalCheck != null)
                    {
                        var orderList = (ListOrdersDto)externalCheck.Value;
                        // A missing or empty remote list falls back to the stored requests. It
                        // becomes the "No Orders found" failure only when the stored requests are
                        // empty too.
                        if (orderList != null && orderList.orders != null && orderList.orders.Count() > 0)
                        {


                            // Keeps orders whose organization id is in orgIds, with a null id
                            // counted as 0, and that match each non-null filter. Product and
                            // CertificateName must appear as case-sensitive substrings, Status
                            // must pass Equals, and OrderId must be equal. OrderDate is valid_till
                            // minus the absolute validity_years: an order valid till day D with
                            // validity_years 2 or -2 gets D minus two years. A null valid_till
                            // leaves OrderDate null. CurrentStage is always the fixed text shown.
                            var myOrderGetDtos = orderList.orders.Where(o =>
                                                    o.organization != null
                                                    && orgIds.Contains(o.organization.id.GetValueOrDefault())
                                                    && (searchOrderDTO.Product != null ? o.product.name.Contains(searchOrderDTO.Product) : true)
                                                    && (searchOrderDTO.CertificateName != null ? o.certificate.common_name.Contains(searchOrderDTO.CertificateName) : true)
                                                    && (searchOrderDTO.Status != null ? o.status.Equals(searchOrderDTO.Status) : true)
                                                    && ((searchOrderDTO.OrderId != null) ? searchOrderDTO.OrderId == o.id : true)
                                                ).Select(e => new MyOrderGetDto()
                                                {
                                                    OrderId = e.id,
                                                    CertificateName = e.certificate.common_name,
                                                    OrderStatus = e.status,
                                                    CertificateValidity = e.validity_years,
                                                    OrderEndDate = e.certificate.valid_till,
                                                    OrderDate = e.certificate.valid_till == null ? null :
                                                                Convert.ToDateTime(e.certificate.valid_till).AddYears((Math.Abs(e.validity_years.GetValueOrDefault())) * -1),
                                                    CurrentStage = "Waiting provider approval",
                                                    Product = e.product.name
                                                }).
                                                Where(q =>
                                                    ((searchOrderDTO.OrderDate == null) || ((searchOrderDTO.OrderDate) <= (q.OrderDate) && ((searchOrderDTO.OrderDate) < (q.OrderEndDate))))
                                                && ((searchOrderDTO.OrderEndDate == null) || ((searchOrderDTO.OrderEndDate) >= (q.OrderEndDate) && ((searchOrderDTO.OrderEndDate) > (q.OrderDate)))))
                                                .ToList();

                            // Stored requests are added after all filtering, so none of the
                            // filters above apply to them. The date filters keep an order when the
                            // requested OrderDate is on or before its derived start and before its
                            // end, and the requested OrderEndDate is on or after its end and after
                            // its start. A null date on the order makes those comparisons false,
                            // so the order is dropped once either filter is set.
                            myOrderGetDtos.AddRange(requests);
                            // DistinctBy keeps the first item for each OrderId, and remote orders
                            // come first, so a remote order wins over a stored request with the
                            // same id.
                            return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, myOrderGetDtos.DistinctBy(o => o.OrderId));
                        }
                        else if (requests.Count() > 0)
                        {
                            return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, requests);
                        }
                        else
                        {
                            return result.FailMe(-1, "No Orders found", false, RESPONSE_CODE.ERROR);
                        }
                    }
                    else
                    {
                        // A null call result also falls back to the stored requests as a success.
                        return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, requests);
                    }
                }
                else
                {
                    // With no related organization, the remote list is not queried and the stored
                    // requests are returned as a success, even when empty.
                    return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, requests);
                }

            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR);
            }
        }

        /// <summary>
        /// PUTs the new validation method for order id. This call has only DcvPostDto as its type
        /// argument, so a 400 body is mapped to ErrorStandardDto through the service's Convert.
        /// Only a 400 with at least one error entry becomes a failure; otherwise the response Value
        /// is returned as success.
        /// </summary>
        public async Task<APIResult> ChangeDCVMethod(DcvPostDto dcvPostDto, int id, string lang)
        {
            var result = new APIResult();
            try
            {
                var externalCheck = await _externalAPIService.CallAsync<DcvPostDto>("PUT", _digicertHost + $"/services/v2/order/certificate/{id}/dcv-method", dcvPostDto, this._digiHeader);
                if (externalCheck.StatusCode == 400)
                {
                    var errorStandardDto = await _externalAPIService.Convert<object, ErrorStandardDto>(externalCheck?.Value);
                    if (errorStandardDto?.errors?.Count() > 0)
                    {
                        return result.FailMe(-1, String.Join(" ", errorStandardDto.errors.Select(q => q.message).ToList()), false, RESPONSE_CODE.ERROR);
                    }
                }
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR);
            }
        }
        /// <summary>
        /// Builds the reissue body from the caller's DTO instead of posting it directly. Only
        /// common_name, csr, signature_hash and server_platform are copied, and cert_validity is
        /// fixed at one year.
        /// </summary>
        public async Task<APIResult> ReissueCertificate(CertificatePostDto certificateDto, int id, string lang)
        {
            var result = new APIResult();
            try
            {
                // sha256 is written onto the caller's own DTO before it is copied, so the caller
                // sees the change too.
                certificateDto.signature_hash = "sha256";
                var certificateObject = new CertificateObject()
                {
                    certificate = new CertificateReissuePostDto()
                    {
                        common_name = certificateDto.common_name,
                        csr = certificateDto.csr,
                        signature_hash = certificateDto.signature_hash,
                        server_platform = certificateDto.server_platform,
                        cert_validity = new CertificateValidity()
                        {
                            years = 1
                        }
                    }
                };
                // The reissue goes to the order-scoped reissue path; 400 handling matches
                // PostCertificateOrder, with a fixed Id of 1 on success.
                var externalCheck = await _externalAPIService.CallAsync<CertificateObject, ErrorsDto>("POST", _digicertHost + $"/services/v2/order/certificate/{id}/reissue", certificateObject, this._digiHeader);
                if (externalCheck.StatusCode == 400)
                {
                    bool containErrors = TryCast<ErrorsDto>(externalCheck.Value, out ErrorsDto errorsDto);
                    if (containErrors)
                    {
                        return result.FailMe(-1, String.Join(" ", errorsDto.errors.Select(q => q.message).ToList()), false, RESPONSE_CODE.ERROR);
                    }
                }
                return result.SuccessMe(1, "Reissue requested!", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR);
            }
        }
        /// <summary>
        /// POSTs a duplicate request for the order with the caller's CertificateDto as the body.
        /// 400 bodies are handled through Convert, as in ChangeDCVMethod.
        /// </summary>
        public async Task<APIResult> DuplicateCertificate(CertificateDto certificateDto, int id, string lang)
        {
            var result = new APIResult();
            {
                try
                {
                    var externalCheck = await _externalAPIService.CallAsync<CertificateDto>("POST", _digicertHost + $"/services/v2/order/certificate/{id}/duplicate", certificateDto, this._digiHeader);
                    if (externalCheck.StatusCode == 400)
                    {
                        var errorStandardDto = await _externalAPIService.Convert<object, ErrorStandardDto>(externalCheck?.Value);
                        if (errorStandardDto?.errors?.Count() > 0)
                        {
                            return result.FailMe(-1, String.Join(" ", errorStandardDto.errors.Select(q => q.message).ToList()), false, RESPONSE_CODE.ERROR);
                        }
                    }
                    return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
                }
                catch
                {
                    return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR);
                }
            }
        }
        /// <summary>
        /// Uses the CallAsync overload without type arguments and makes no 400 check, so whatever
        /// Value comes back is returned as success data.
        /// </summary>
        public async Task<APIResult> ValidationStatus(int id, string lang)
        {
            var result = new APIResult();
            try
            {
                var externalCheck = await _externalAPIService.CallAsync("GET", _digicertHost + $"/services/v2/order/certificate/{id}/validation", this._digiHeader);
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR);
            }
        }

        /// <summary>
        /// The path is /services/v2/certificate/{id}/revoke, so id here names a certificate, unlike
        /// the order-scoped paths used elsewhere. 400 handling matches PostCertificateOrder.
        /// </summary>
        public async Task<APIResult> RevokeOrderCertificates(RevokePostDto revokePostDto, int id, string lang)
        {
            var result = new APIResult();
            {
                try
                {
                    var externalCheck = await _externalAPIService.CallAsync<RevokePostDto, ErrorsDto>("PUT", _digicertHost + $"/services/v2/certificate/{id}/revoke", revokePostDto, this._digiHeader);
                    if (externalCheck.StatusCode == 400)
                    {
                        bool containErrors = TryCast<ErrorsDto>(externalCheck.Value, out ErrorsDto errorsDto);
                        if (containErrors)
                        {
                            return result.FailMe(-1, String.Join(" ", errorsDto.errors.Select(q => q.message).ToList()), false, RESPONSE_CODE.ERROR);
                        }
                    }
                    return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
                }
                catch
                {
                    return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR);
                }
            }
        }

        /// <summary>
        /// Type test and cast in one step. A null obj fails the is test, so the method returns
        /// false and result becomes default(T), which is null for ErrorsDto. Callers read errorsDto
        /// only after a true return.
        /// </summary>
        public static bool TryCast<T>(object obj, out T result)
        {
            if (obj is T)
            {
                result = (T)obj;
                return true;
            }
            result = default(T);
            return false;
        }

        /// <summary>
        /// POSTs a replacement CSR for the order. 400 bodies are handled through Convert, as in
        /// ChangeDCVMethod.
        /// </summary>
        public async Task<APIResult> UpdateCSR(CsrPostDto csrPostDto, int id, string lang)
        {
            var result = new APIResult();
            {
                try
                {
                    var externalCheck = await _externalAPIService.CallAsync<CsrPostDto>("POST", _digicertHost + $"/services/v2/order/certificate/{id}/csr", csrPostDto, this._digiHeader);
                    if (externalCheck.StatusCode == 400)
                    {
                        var errorStandardDto = await _externalAPIService.Convert<object, ErrorStandardDto>(externalCheck?.Value);
                        if (errorStandardDto?.errors?.Count() > 0)
                        {
                            return result.FailMe(-1, String.Join(" ", errorStandardDto.errors.Select(q => q.message).ToList()), false, RESPONSE_CODE.ERROR);
                        }
                    }
                    return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
                }
                catch
                {
                    return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR);
                }
            }
        }

        /// <summary>
        /// Returns the raw order details Value as data. As in ValidationStatus, no 400 check is
        /// made.
        /// </summary>
        public async Task<APIResult> OrderInfo(int orderId)
        {
            var result = new APIResult();
            try
            {
                var externalCheck = await _externalAPIService.CallAsync("GET", _digicertHost + $"/services/v2/order/certificate/{orderId}", this._digiHeader);
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR);
            }
        }
        /// <summary>
        /// Turns the order's reissued certificates into compact rows for display.
        /// </summary>
        public async Task<APIResult> ListReissues(int orderId)
        {
            var result = new APIResult();
            try
            {
                var externalCheck = await _externalAPIService.CallAsync<ListReissuesGetDto>("GET", _digicertHost + $"/services/v2/order/certificate/{orderId}/reissue", this._digiHeader);
                // A null call result is the only failure here other than an exception. A null body
                // or a missing certificates list gives an empty list as success.
                if (externalCheck != null)
                {
                    var reissuesGetDto = (ListReissuesGetDto)externalCheck.Value;
                    if (reissuesGetDto != null && reissuesGetDto.certificates != null)
                    {
                        // Sans is the count of dns_names, and CertificateAction repeats the
                        // certificate id. CertificateValidity joins the issue and expiry dates
                        // with a hyphen. Each date is formatted as a four-digit year, the full
                        // month name in the current culture, and a two-digit day, separated by
                        // slashes. A null valid_till gives null.
                        var reissues = reissuesGetDto.certificates.Select(r => new ListReissueCompactGetDto()
                        {
                            CertificateId = r.id,
                            CommonName = r.common_name,
                            Sans = r.dns_names.Count(),
                            CertificateValidity = (r.date_issued.ToString() == null || r.valid_till == null) ? null :
                                                   r.date_issued.ToString("yyyy/MMMM/dd") + "-" + Convert.ToDateTime(r.valid_till).ToString("yyyy/MMMM/dd"),
                            CertificateStatus = r.status,
                            CertificateAction = r.id
                        }).ToList();
                        return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, reissues);

                    }
                    else
                    {
                        return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, new List<ListReissueCompactGetDto>());
                    }
                }
                else
                {
                    return result.FailMe(-1, "Error occured", false, RESPONSE_CODE.ERROR);
                }

            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR);
            }
        }

        /// <summary>
        /// Returns the raw duplicate list Value as data, with no 400 check.
        /// </summary>
        public async Task<APIResult> ListDuplicates(int orderId, string lang)
        {
            var result = new APIResult();
            try
            {
                var externalCheck = await _externalAPIService.CallAsync("GET", _digicertHost + $"/services/v2/order/certificate/{orderId}/duplicate", this._digiHeader);
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR);
            }
        }

        /// <summary>
        /// Lists every organization on the account, then fetches each one's details in turn and
        /// keeps the id of those whose contact email matches. Nothing here catches exceptions, so a
        /// failed call reaches the caller; MyOrders catches it. A null list or details result just
        /// yields fewer ids.
        /// </summary>
        public async Task<List<int>> OrganizationIdsUserRelated(string email)
        {
            var orgIds = new List<int>();
            var externalCheck = await _externalAPIService.CallAsync<OrganizationsDto>("GET", _digicertHost + $"/services/v2/organization", this._digiHeader);
            if (externalCheck != null && externalCheck.Value != null)
            {
                var organizationGetDtos = (OrganizationsDto)externalCheck.Value;
                foreach (var organizationObject in organizationGetDtos.organizations)
                {
                    var apiResult = await _externalAPIService.CallAsync<OrganizationGetDto>("GET", _digicertHost + $"/services/v2/organization/{organizationObject.id}", this._digiHeader);
                    if (apiResult != null && apiResult.Value != null)
                    {
                        var organizationDetails = (OrganizationGetDto)apiResult.Value;
                        // The comparison is exact and case-sensitive. An organization with no
                        // contact or no email never matches.
                        if (organizationDetails.organization_contact?.email?.Equals(email) == true)
                        {
                            orgIds.Add(organizationObject.id);
                        }
                    }
                }
            }
            return orgIds;
        }

        /// <summary>
        /// Creates an order in the store using the Basic header. 400 bodies are handled as in
        /// PostCertificateOrder, and success reports Id 1 with the store response as data.
        /// </summary>
        public async Task<APIResult> WooCommerceOrder(WooOrderPostDto wooOrderPostDto, string lang)
        {
            var result = new APIResult();
            try
            {
                var externalCheck = await _externalAPIService.CallAsync<WooOrderPostDto, ErrorsDto>("POST", _woocommerceHost + $"/wp-json/wc/v3/orders", wooOrderPostDto, this._woocommerceHeader);
                if (externalCheck.StatusCode == 400)
                {
                    bool containErrors = TryCast<ErrorsDto>(externalCheck.Value, out ErrorsDto errorsDto);
                    if (containErrors)
                    {
                        return result.FailMe(-1, String.Join(" ", errorsDto.errors.Select(q => q.message).ToList()), false, RESPONSE_CODE.ERROR);
                    }
                }
                return result.SuccessMe(1, "Order has been created", true, RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR);
            }
        }

        /// <summary>
        /// Places a full purchase in three stages: resolve an organization id, post the certificate
        /// order to the endpoint chosen by type, then create the matching store order. Everything
        /// before the try block, including organization lookup and creation, is outside its catch,
        /// so exceptions there reach the caller instead of becoming a FailMe result.
        /// </summary>
        public async Task<APIResult> OrderCertificate(CertificateOrderPostDto orderDto, string type, string lang)
        {
            var result = new APIResult();
            // The store API takes lists, so the single line item and the single shipping line from
            // the request are each wrapped in a one-element list.
            var lineItems = new List<LineItem>();
            lineItems.Add(orderDto.line_items);
            var shippingLines = new List<ShippingLine>();
            shippingLines.Add(orderDto.shipping_lines);
            var contact = orderDto.organization.contacts.FirstOrDefault();
            int organizationId = 0;
            // A null organization id means the organization is found by name. An existing one is
            // reused when GetOrgByName returns Id above 0, with its Result cast to int as the id;
            // otherwise a new organization is created.
            if (orderDto.organization.id == null)
            {
                var organizationByName = await _iOrganizationRepository.GetOrgByName(orderDto.organization.name);
                if (organizationByName.Id > 0)
                {
                    organizationId = (int)organizationByName.Result;
                }
                else
                {

                    var validations = new List<TypeWVerified>();
                    var verifiedUsers = new List<OrganizationContactDto>();
                    // The verified user comes from the first contact whose contact_type equals
                    // "verified_contact". If there is none, every field of verifiedUser is null,
                    // but it is still added to verifiedUsers.
                    var verifiedContact = orderDto?.organization.contacts.Where(c => c.contact_type.Equals("verified_contact")).FirstOrDefault();
                    var verifiedUser = new OrganizationContactDto
                    {
                        first_name = verifiedContact?.first_name,
                        last_name = verifiedContact?.last_name,
                        job_title = verifiedContact?.job_title,
                        email = verifiedContact?.email,
                        telephone = verifiedContact?.telephone
                    };
                    verifiedUsers.Add(verifiedUser);

                    // These five EV product types get an "ev" validation that carries the verified
                    // user. Every other type gets "ov" with no verified users. A type added to the
                    // EV endpoints below but not to this check would create its organization with
                    // "ov".
                    if (type.Equals("digicert-code-signing-ev") || type.Equals("digicert-basic-ev") || type.Equals("digicert-secure-site-with-ev") 
                        || type.Equals("digicert-secure-site-pro-ev") || type.Equals("digicert-multi-domain-ev"))
                    {
                        var validation = new TypeWVerified
                        {
                            type = "ev",
                            verified_users = verifiedUsers,
                        };
                        validations.Add(validation);
                    }
                    else
                    {
                        var validation = new TypeWVerified
                        {
                            type = "ov",
                        };
                        validations.Add(validation);
                    }
                    // The organization contact is the first listed contact, whatever its
                    // contact_type. An empty contacts list leaves every contact field null.
                    var org = new OrganizationPostDto
                    {
                        name = orderDto?.organization.name,
                        country = orderDto?.organization.country,
                        address = orderDto?.organization.address,
                        city = orderDto?.organization.city,
                        state = orderDto?.organization.state,
                        zip = orderDto?.organization.zip,
                        telephone = orderDto?.organization.telephone,
                        organization_contact = new OrganizationContactDto
                        {
                            first_name = orderDto?.organization.contacts.FirstOrDefault()?.first_name,
                            last_name = orderDto?.organization.contacts.FirstOrDefault()?.last_name,
                            email = orderDto?.organization.contacts.FirstOrDefault()?.email,
                            job_title = orderDto?.organization.contacts.FirstOrDefault()?.job_title,
                            telephone = orderDto?.organization.contacts.FirstOrDefault()?.telephone,
                            telephone_extension = orderDto?.organization.contacts.FirstOrDefault()?.telephone_extension
                        },
                        validations = validations
                    };
                    // Creation always passes "en". Result is cast to DigiResDto to read the new
                    // id, and a Result of another type throws InvalidCastException outside the
                    // try.
                    var digiResult = await _iOrganizationRepository.CreateOrganization(org, "en");
                    organizationId = ((DigiResDto)digiResult.Result).Id;
                }
            }
            else
            {
                organizationId = orderDto.organization.id.GetValueOrDefault();
            }
            // auto_renew 0 and skip_approval false are set for every order. The organization part
            // carries the resolved id plus all contacts from the request.
            OrderCreateDto orderCreateDto = new OrderCreateDto()
            {
                certificate = orderDto.certificate,
                comments = orderDto.comments,
                payment_method = orderDto.payment_method,
                auto_renew = 0,
                order_validity = orderDto.order_validity,
                organization = new OrganizationId
                {
                    id = organizationId,
                    contacts = orderDto.organization.contacts

                },
                skip_approval = false,
            };
            // Forced after the object is built, so the request's own hash value is overwritten on
            // the certificate that is sent.
            orderCreateDto.certificate.signature_hash = "sha256";

            // The store order is created unpaid, with direct bank transfer as its payment method.
            var wooOrderPostDto = new WooOrderPostDto
            {
                payment_method = "bacs",
                payment_method_title = "Direct Bank Transfer",
                set_paid = false,
                line_items = lineItems,
                shipping_lines = shippingLines
            };
            // The signing subject combines the organization name and phone with the first
            // contact's job title and email.
            var subject = new Subject
            {
                name = orderDto.organization.name,
                job_title = orderDto?.organization.contacts.FirstOrDefault()?.job_title,
                phone = orderDto?.organization?.telephone,
                email = orderDto?.organization.contacts.FirstOrDefault()?.email
            };
            // Both order bodies are built for every type, but only one is posted:
            // documentSigningDto for "document-code-signing", orderCreateDto for all other types.
            var documentSigningDto = new DocumentSigningDto
            {
                certificate = orderDto?.certificate,
                cs_provisioning_method = "email",
                order_validity = orderDto?.order_validity,
                organization = new OrganizationId
                {
                    id = organizationId,
                    contacts = orderDto.organization.contacts

                },
                subject = subject,
                skip_approval = false,
            };
            // apiResult starts as a fresh APIResult. If type matches no branch below, it keeps
            // that state, and unless its Id is above 0 the method returns "Failed to create the
            // order".
            var apiResult = new APIResult();
            try
            {
                // Each type string maps to exactly one endpoint. The checks are separate ifs
                // rather than else-if, but since the strings are distinct at most one call runs.
                // Comparisons are exact and case-sensitive.
                if (type.Equals("digicert-code-signing-ev"))
                {
                    apiResult = await PostCertificateOrder(orderCreateDto, _digicertHost + $"/services/v2/order/certificate/code_signing_ev");
                }
                if (type.Equals("digicert-basic-ev"))
                {
                    apiResult = await PostCertificateOrder(orderCreateDto, _digicertHost + $"/services/v2/order/certificate/ssl_ev_basic");
                }
                if (type.Equals("digicert-basic-ssl"))
                {
                    apiResult = await PostCertificateOrder(orderCreateDto, _digicertHost + $"/services/v2/order/certificate/ssl_basic");
                }
                if (type.Equals("digicert-basic-ov-wildcard"))
                {
                    apiResult = await PostCertificateOrder(orderCreateDto, _digicertHost + $"/services/v2/order/certificate/ssl_wildcard");
                }
                if (type.Equals("digicert-secure-site-pro"))
                {
                    apiResult = await PostCertificateOrder(orderCreateDto, _digicertHost + $"/services/v2/order/certificate/ssl_securesite_pro");
                }
                if (type.Equals("digicert-secure-site-wildcard"))
                {
                    apiResult = await PostCertificateOrder(orderCreateDto, _digicertHost + $"/services/v2/order/certificate/ssl_securesite_wildcard");
                }
                if (type.Equals("digicert-multi-domain-ev"))
                {
                    apiResult = await PostCertificateOrder(orderCreateDto, _digicertHost + $"/services/v2/order/certificate/ssl_ev_multi_domain");
                }
                if (type.Equals("digicert-code-signing-certificates"))
                {
                    apiResult = await PostCertificateOrder(orderCreateDto, _digicertHost + $"/services/v2/order/certificate/code_signing");
                }
                if (type.Equals("digicert-s-mime-certificates"))
                {
                    apiResult = await PostCertificateOrder(orderCreateDto, _digicertHost + $"/services/v2/order/certificate/class1_smime");
                }
                if (type.Equals("digicert-secure-site"))
                {
                    apiResult = await PostCertificateOrder(orderCreateDto, _digicertHost + $"/services/v2/order/certificate/ssl_securesite");
                }
                if (type.Equals("digicert-secure-site-with-ev"))
                {
                    apiResult = await PostCertificateOrder(orderCreateDto, _digicertHost + $"/services/v2/order/certificate/ssl_ev_securesite");
                }
                if (type.Equals("digicert-secure-site-pro-ev"))
                {
                    apiResult = await PostCertificateOrder(orderCreateDto, _digicertHost + $"/services/v2/order/certificate/ssl_ev_securesite_pro");
                }
                // The only type sent through PostCertificateDocumentSigningOrder, whose success Id
                // is 1 rather than the new order id.
                if (type.Equals("document-code-signing"))
                {
                    apiResult = await PostCertificateDocumentSigningOrder(documentSigningDto, _digicertHost + $"/services/v2/order/certificate/document_signing_org_1");
                }
                if (type.Equals("thawte-ssl-123"))
                {
                    apiResult = await PostCertificateOrder(orderCreateDto, _digicertHost + $"/services/v2/order/certificate/ssl_dv_thawte");
                }
                if (type.Equals("digicert-rapid-ssl-dv"))
                {
                    apiResult = await PostCertificateOrder(orderCreateDto, _digicertHost + $"/services/v2/order/certificate/ssl_dv_rapidssl");
                }
                if (type.Equals("digicert-rapid-ssl-dv-wildcard"))
                {
                    apiResult = await PostCertificateOrder(orderCreateDto, _digicertHost + $"/services/v2/order/certificate/wildcard_dv_rapidssl");
                }
                if (type.Equals("digicert-geo-trust-dv-ssl"))
                {
                    apiResult = await PostCertificateOrder(orderCreateDto, _digicertHost + $"/services/v2/order/certificate/ssl_dv_geotrust");
                }
                if (type.Equals("digicert-geo-trust-dv-ssl-wildcard"))
                {
                    apiResult = await PostCertificateOrder(orderCreateDto, _digicertHost + $"/services/v2/order/certificate/wildcard_dv_geotrust");
                }
                // The store order is created only after the certificate order succeeds. On success
                // the certificate result, carrying the order id, is returned. If the store call
                // fails, its failure result is returned, and the certificate order placed just
                // before is left in place.
                if (apiResult.Id > 0)
                {
                    var mainWooResult = await WooCommerceOrder(wooOrderPostDto, lang);
                    if (mainWooResult.Id > 0)
                    {
                        return apiResult;
                    }
                    else
                    {
                        return mainWooResult;
                    }
                }
                else
                {
                    return apiResult.FailMe(-1, "Failed to create the order", false, RESPONSE_CODE.ERROR);
                }
            }
            catch(Exception ex)
            {
                return apiResult.FailMe(-1, "Failed to create the order "+ex.Message, false, RESPONSE_CODE.ERROR);
            }
        }

        /// <summary>
        /// Returns DownloadFileAsync's byte array and string for the order's certificate unchanged.
        /// There is no try here, so failures reach the caller.
        /// </summary>
        public async Task<KeyValuePair<byte[], string>> DownloadCertificate(int orderId)
        {
            return await _externalAPIService.DownloadFileAsync("GET", _digicertHost + $"/services/v2/certificate/download/order/{orderId}", this._digiHeader);
        }

        /// <summary>
        /// Finds the domain record for the given organization and asks the API to resend its
        /// validation emails. The domain is first reduced by GetSubDomain and searched with
        /// filters[search]. A null body, an empty list or no domain for the organization each give
        /// "Failed to resend".
        /// </summary>
        public async Task<APIResult> ResendEmails(string domain, int organizationId, EmailsArrayPostDto emails)
        {
            var result = new APIResult();
            try
            {
                domain = GetSubDomain(domain);
                var domainsExternalCheck = await _externalAPIService.CallAsync<DomainsListDto>("GET", _digicertHost + $"/services/v2/domain?filters[search]={WebUtility.UrlEncode(domain)}", this._digiHeader);
                if (domainsExternalCheck?.StatusCode == 400)
                {
                    var errorStandardDto = await _externalAPIService.Convert<object, ErrorStandardDto>(domainsExternalCheck?.Value);
                    if (errorStandardDto?.errors?.Count() > 0)
                    {
                        return result.FailMe(-1, String.Join(" ", errorStandardDto.errors.Select(q => q.message).ToList()), false, RESPONSE_CODE.ERROR);
                    }
                }
                if (domainsExternalCheck?.Value != null)
                {
                    var domainsListDto = (DomainsListDto)domainsExternalCheck.Value;
                    if (domainsListDto != null && domainsListDto.domains != null && domainsListDto.domains.Count() > 0)
                    {
                        // The search can return several domains, including those of other
                        // organizations, so the first whose organization id equals organizationId
                        // is used. A domain with a null organization never matches.
                        var domainDto = domainsListDto.domains?.Where(w => w.organization?.id == organizationId)?.FirstOrDefault();
                        if (domainDto != null)
                        {
                            // The resend is a PUT of the emails body to that domain id's
                            // dcv/emails path. On success the result data is just true, not the
                            // response.
                            var externalCheck = await _externalAPIService.CallAsync<EmailsArrayPostDto, ErrorsDto>("PUT", _digicertHost + $"/services/v2/domain/{domainDto.id}/dcv/emails", emails, this._digiHeader);
                            if (externalCheck?.StatusCode == 400)
                            {
                                bool containErrors = TryCast<ErrorsDto>(externalCheck?.Value, out ErrorsDto errorsDto);
                                if (containErrors)
                                {
                                    return result.FailMe(-1, String.Join(" ", errorsDto.errors.Select(q => q.message).ToList()), false, RESPONSE_CODE.ERROR);
                                }
                            }
                            return result.SuccessMe(1, "Emails were sent", true, RESPONSE_CODE.OK, true);
                        }
                        else
                        {
                            return result.FailMe(-1, "Failed to resend", false, RESPONSE_CODE.ERROR);
                        }
                    }
                    else
                    {
                        return result.FailMe(-1, "Failed to resend", false, RESPONSE_CODE.ERROR);
                    }
                }
                else
                {
                    return result.FailMe(-1, "Failed to resend", false, RESPONSE_CODE.ERROR);
                }
            }
            catch(Exception ex)
            {
                // Here the exception message alone becomes the failure message, with no prefix.
                return result.FailMe(-1, ex.Message, false, RESPONSE_CODE.ERROR);
            }
        }

        /// <summary>
        /// Uses the same domain lookup as ResendEmails, then reads the domain's validation emails
        /// with a GET and returns the response Value. The success message text is the same as
        /// ResendEmails.
        /// </summary>
        public async Task<APIResult> DomainEmails(string domain, int organizationId)
        {
            var result = new APIResult();
            try
            {
                domain = GetSubDomain(domain);
                var domainsExternalCheck = await _externalAPIService.CallAsync<DomainsListDto>("GET", _digicertHost + $"/services/v2/domain?filters[search]={WebUtility.UrlEncode(domain)}", this._digiHeader);
                if (domainsExternalCheck?.StatusCode == 400)
                {
                    var errorStandardDto = await _externalAPIService.Convert<object, ErrorStandardDto>(domainsExternalCheck?.Value);
                    if (errorStandardDto?.errors?.Count() > 0)
                    {
                        return result.FailMe(-1, String.Join(" ", errorStandardDto.errors.Select(q => q.message).ToList()), false, RESPONSE_CODE.ERROR);
                    }
                }
                if (domainsExternalCheck?.Value != null)
                {
                    var domainsListDto = (DomainsListDto)domainsExternalCheck.Value;
                    if (domainsListDto != null && domainsListDto.domains != null && domainsListDto.domains.Count() > 0)
                    {
                        var domainDto = domainsListDto.domains?.Where(w => w.organization?.id == organizationId)?.FirstOrDefault();
                        if (domainDto != null)
                        {
                            var externalCheck = await _externalAPIService.CallAsync<EmailsArrayPostDto>("GET", _digicertHost + $"/services/v2/domain/{domainDto.id}/dcv/emails", this._digiHeader);
                            if (externalCheck?.StatusCode == 400)
                            {
                                var errorStandardDto = await _externalAPIService.Convert<object, ErrorStandardDto>(externalCheck?.Value);
                                if (errorStandardDto?.errors?.Count() > 0)
                                {
                                    return result.FailMe(-1, String.Join(" ", errorStandardDto.errors.Select(q => q.message).ToList()), false, RESPONSE_CODE.ERROR);
                                }
                            }
                            return result.SuccessMe(1, "Emails were sent", true, RESPONSE_CODE.OK, externalCheck?.Value);
                        }
                        else
                        {
                            return result.FailMe(-1, "Failed to get the emails", false, RESPONSE_CODE.ERROR);
                        }
                    }
                    else
                    {
                        return result.FailMe(-1, "Failed to get the emails", false, RESPONSE_CODE.ERROR);
                    }
                }
                else
                {
                    return result.FailMe(-1, "Failed to get the emails", false, RESPONSE_CODE.ERROR);
                }
            }
            catch (Exception ex)
            {
                return result.FailMe(-1, ex.Message, false, RESPONSE_CODE.ERROR);
            }
        }
        private string GetSubDomain(string domain)
        {
            var subdomains = domain.Split('.');
            if (subdomains.Length == 3 && !(subdomains[2].Length == 2 && new[] { "com", "net", "org", "edu", "gov", "co", "ac", "sch", "med" }.Contains(subdomains[1])))
            {
                var found = subdomains.Skip(1).ToList();
                return String.Join(".", found);
            }
            return domain;
        }
    }
}
