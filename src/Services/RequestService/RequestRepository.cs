/*
 * Fetches DigiCert requests matching a free-text search, then narrows them in memory to pending or
 * rejected requests the caller may see. Visibility is decided by organization membership, or by
 * requester email for orders without an organization. The optional date, id, product, status and
 * certificate filters from the search DTO are applied on top. Matches are mapped to MyOrderGetDto
 * with a fixed waiting-for-approval stage. A null response, a null list or any exception yields an
 * empty list, so callers cannot tell an error from no matches.
 */
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.DTOs.OrderDto;
using DigicertIntegration.DTOs.RequestDto;
using DigicertIntegration.Repositories.IRequestRepository;
using ZENTEREX.Services.ExternalAPI.Interfaces;
using static DigicertIntegration.DTOs.CommonDto.APIResult;
using Microsoft.AspNetCore.Mvc;
using DigicertIntegration.DTOs.ReportDto;
using Newtonsoft.Json;
using System.Net;

namespace DigicertIntegration.Services.RequestService
{
    public class RequestRepository : IRequestRepository
    {
        readonly IExternalAPIService _externalAPIService;
        private List<KeyValuePair<string, string>> _digiHeader;
        private readonly string _digicertHost;
        private readonly string _mainSystemHost;

        public RequestRepository(IExternalAPIService externalAPIService, IConfiguration configuration)
        {
            _externalAPIService = externalAPIService;
            _digiHeader = new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string, string>("X-DC-DEVKEY", configuration["DigicertKey"])
            };
            _digicertHost = configuration["DigicertSystemHost"];
            _mainSystemHost = configuration["MainSystemHost"];
        }

        public async Task<List<MyOrderGetDto>> ListRequests(SearchOrderDTO searchOrderDTO, List<int> orgIds, string email)
        {
            try
            {
                    // Only Search is sent to DigiCert, and everything else is filtered locally.
                    // WebUtility.UrlEncode returns null for a null Search, which string.Format
                    // renders as an empty filter value.
                    var requests =await _externalAPIService.CallAsync<RequestGetDto>("GET", string.Format(_digicertHost + "/services/v2/request?filters[search]={0}",WebUtility.UrlEncode(searchOrderDTO.Search)), _digiHeader);
                if(requests!=null)
                {
                    // Value is cast directly, so if it holds another type the cast throws and the
                    // catch returns an empty list.
                    var requestList = (RequestGetDto)requests.Value;
                    if(requestList!=null)
                    {
                        // Dates are inclusive bounds, so setting OrderDate and OrderEndDate to the
                        // same value keeps only that date. Product and certificate name use
                        // case-sensitive substring matches. Because only pending and rejected
                        // pass, a Status filter of any other value returns nothing. A null order,
                        // status, product or certificate on a request that reaches it throws, and
                        // the catch empties the whole result.
                        var myOrderGetDtos = requestList.requests.Where(o => (searchOrderDTO.OrderDate == null || searchOrderDTO.OrderDate <= o.date)
                    && (searchOrderDTO.OrderId == null || searchOrderDTO.OrderId == o.order.id)
                    && (searchOrderDTO.OrderEndDate == null || searchOrderDTO.OrderEndDate >= o.date)
                    && (o.order.organization != null ? orgIds.Contains(o.order.organization.id) : o.requester?.email?.Equals(email) == true)
                    && (o.status.Equals("pending") || o.status.Equals("rejected"))
                    && (searchOrderDTO.Product != null ? o.order.product.name.Contains(searchOrderDTO.Product) : true)
                    && (searchOrderDTO.Status != null ? o.status.Equals(searchOrderDTO.Status) : true)
                   && (searchOrderDTO.CertificateName != null ? o.order.certificate.common_name.Contains(searchOrderDTO.CertificateName) : true)
                    )
                    .Select(e => new MyOrderGetDto
                    {
                        OrderId = e.order.id,
                        CertificateName = e.order.certificate.common_name,
                        OrderStatus = e.status,
                        Product = e.order.product.name,
                        CurrentStage = "Waiting admin approval"
                    }).ToList();
                        return myOrderGetDtos;
                    }
                    return new List<MyOrderGetDto>();
                }
                return new List<MyOrderGetDto>();
            }
            catch
            {
                return new List<MyOrderGetDto>();
            }
        }
    }
}
