/*
 * Reads product data from two remote sources. Pricing comes from _digicertHost, sent with the
 * X-DC-DEVKEY header. Product listings and variations come from the store REST API at
 * _woocommerceHost, sent with an Authorization Basic header built from the configured key and
 * secret. The constructor builds both header lists once, and each call reuses them. Every method
 * returns an APIResult, and any exception becomes a failure result in the method's catch.
 */
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.DTOs.OrderDto;
using DigicertIntegration.DTOs.ProductDto;
using DigicertIntegration.Repositories.IProductController;
using DigicertIntegration.Utilities.EncodingHandler;
using Microsoft.AspNetCore.Mvc;
using ZENTEREX.Services.ExternalAPI.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DigicertIntegration.Services.ProductRepository
{
    public class ProductRepository : IProductRepository
    {
        private readonly IExternalAPIService _externalAPIService;
        private List<KeyValuePair<string, string>> _woocommerceHeader;
        private List<KeyValuePair<string, string>> _digiHeader;
        private readonly string _digicertHost;
        private readonly string _woocommerceHost;
        public ProductRepository(IExternalAPIService externalAPIService, Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            _externalAPIService = externalAPIService;
            // Joins key and secret with a colon, so key "k" and secret "s" give "k:s" before
            // encoding.
            var headerRaw = configuration["Woocommerce:Key"] + ":" + configuration["Woocommerce:Secret"];
            var encoded = Encoder.encoding(headerRaw);
            _digiHeader = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("X-DC-DEVKEY", configuration["DigicertKey"])
            };

            _woocommerceHeader = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("Authorization", "Basic " + encoded)
            };
            // The store base URL is read from the "SslMain" setting.
            _woocommerceHost = configuration["SslMain"];
            _digicertHost = configuration["DigicertSystemHost"];

        }

        /// <summary>
        /// List product prices
        /// </summary>
        /// <returns>List of Products Prices</returns>
        public async Task<APIResult> GetPricesList(string lang)
        {
            APIResult result = new APIResult();

            try
            {
                //external call to get digicert proudcts
                JsonResult externalCheck = await _externalAPIService.CallAsync<ListProductPrices>("GET", _digicertHost + "/services/v2/product/pricing", _digiHeader);
                // No status or null-value check, so any body returned by the pricing call is
                // reported as success.
                return result.SuccessMe(1, "Success", true, APIResult.RESPONSE_CODE.OK, externalCheck.Value);
            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, APIResult.RESPONSE_CODE.ERROR);
            }
        }
        /// <summary>
        /// List products
        /// </summary>
        /// <returns>List of Products</returns>
        public async Task<APIResult> ListProducts(string lang)
        {
            APIResult result = new APIResult();
            List<ProductGetDto> productsDtos = null;
            List<ProductGetDto> digicertProducts = null;

            try
            {
                //external call to get all prducts
                JsonResult externalCheck = await _externalAPIService.CallAsync<List<ProductGetDto>>("GET", string.Format(_woocommerceHost + "/wp-json/wc/v3/products?per_page={0}&stock_status={1}&status={2}", 100, "instock", "publish"), _woocommerceHeader);

                // A null JsonResult fails with "Error occured", while a null Value further down
                // still succeeds with an empty list.
                if (externalCheck != null)
                {

                    productsDtos = (List<ProductGetDto>)externalCheck.Value;

                    if (productsDtos!=null)
                    {
                        //filter for digicert products, leaving out the pro wildcard one
                        digicertProducts = productsDtos.Where(q => q.categories.Select(e => e.slug).Contains("digicert-ssl") && !q.slug.Equals("digicert-secure-site-pro-wildcard")).ToList();
                        return result.SuccessMe(1, "Success", true, APIResult.RESPONSE_CODE.OK, digicertProducts);

                    }
                    else
                        return result.SuccessMe(1, "Success", true, APIResult.RESPONSE_CODE.OK, new List<ProductGetDto>());

                }
                else
                    return result.FailMe(-1, "Error occured", false, APIResult.RESPONSE_CODE.ERROR);

            }
            catch (System.Exception e)
            {
                // The exception text is appended directly to the message, so "Timeout" yields
                // "Failed to get the productsTimeout".
                return result.FailMe(-1, "Failed to get the products" + e.Message, false, APIResult.RESPONSE_CODE.ERROR);
            }
        }

        /// <summary>
        /// List product variations related to a product
        /// </summary>
        /// <returns>List of Products</returns>
        public async Task<APIResult> ListProductVariations(int prodId, string lang)
        {
            APIResult result = new APIResult();

            try
            {
                //external call to get varioations
                JsonResult externalCheck = await _externalAPIService.CallAsync<List<ProductVariationsGetDto>>("GET", string.Format(_woocommerceHost + "/wp-json/wc/v3/products/{0}/variations?order={1}", prodId, "asc"), _woocommerceHeader);

                // Unlike ListProducts, a null JsonResult is not checked here, so it throws on
                // Value and ends in the catch.
                if (externalCheck.Value != null)
                {
                    return result.SuccessMe(1, "Success", true, APIResult.RESPONSE_CODE.OK, externalCheck.Value);
                }
                else
                    return result.SuccessMe(1, "Success", true, APIResult.RESPONSE_CODE.OK, new List<ProductGetDto>());

            }
            catch
            {
                return result.FailMe(-1, "Failed to get the products", false, APIResult.RESPONSE_CODE.ERROR);
            }
        }
    }
}
