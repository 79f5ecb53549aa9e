/*
 * Declares fetching voucher order details by id, with a language code for the response.
 */
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.DTOs.VoucherDto;
using System.Threading.Tasks;

namespace DigicertIntegration.Repositories.IVoucherRepository
{
    public interface IVoucherRepository
    {
        Task<APIResult> GetVoucherOrderDetails(int id, string lang);
    }
}
