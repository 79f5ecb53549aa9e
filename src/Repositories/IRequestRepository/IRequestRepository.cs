/*
 * Declares listing a user's order requests, filtered by search criteria, organization ids and
 * email.
 */
using DigicertIntegration.DTOs.OrderDto;

namespace DigicertIntegration.Repositories.IRequestRepository
{
    public interface IRequestRepository
    {
        Task<List<MyOrderGetDto>> ListRequests(SearchOrderDTO searchOrderDTO, List<int> orgIds, string email);
    }
}
