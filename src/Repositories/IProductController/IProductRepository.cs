/*
 * Declares product queries: the price list, the product list, and one product's variations, each
 * taking a language code.
 */
using DigicertIntegration.DTOs.CommonDto;

namespace DigicertIntegration.Repositories.IProductController
{
    public interface IProductRepository
    {
        Task<APIResult> GetPricesList(string lang);
        Task<APIResult> ListProducts(string lang);
        Task<APIResult> ListProductVariations(int prodId, string lang);
    }
}
