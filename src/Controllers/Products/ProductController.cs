/*
 * Serves product and price listings under api/v1/Product by forwarding to IProductRepository and
 * wrapping the APIResult in a 200 response. The price list uses the caller's lang header, while
 * the product and variation listings always ask the repository for "en".
 */
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.Repositories.IProductController;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Hosting;

namespace DigicertIntegration.Controllers.Products
{
    [ApiController]
    [Route("api/v1/[controller]")]
    public class ProductController : ControllerBase
    {
        private readonly IProductRepository _IProductRepository;
        public ProductController(IWebHostEnvironment iWebHostInviroment, IProductRepository productRepository)
        {
            _IProductRepository = productRepository;
        }

        /// <summary>
        /// List Products Price. 
        /// https://dev.digicert.com/en/certcentral-apis/additional-api-information/get-product-prices.html
        /// </summary>
        /// <returns>The list of Products Price</returns>
        [HttpGet("ListProductsPrice")]
        public async Task<IActionResult> ListProductsPrice([FromHeader] string lang)
        {
            APIResult _APIResult = await _IProductRepository.GetPricesList(lang);
            return Ok(_APIResult);
        }

        /// <summary>
        /// List Products. 
        /// https://dev.digicert.com/en/certcentral-apis/platform-api/products.html
        /// </summary>
        /// <returns>The list of Products</returns>
        [HttpGet("Products")]
        public async Task<IActionResult> Products()
        {
            // The language is fixed to "en" here, so a lang header sent by the caller has no
            // effect on this listing.
            APIResult _APIResult = await _IProductRepository.ListProducts("en");
            return Ok(_APIResult);
        }

        /// <summary>
        /// List Product Variations. 
        /// https://dev.digicert.com/en/certcentral-apis/platform-api/product-options.html
        /// </summary>
        /// <returns>The list of Product Variations</returns>
        [HttpGet("ProductVariations")]
        public async Task<IActionResult> ProductVariations([FromQuery] int prodId)
        {
            // prodId is a non-nullable query int: a missing value binds as 0 and is forwarded,
            // while a non-numeric one fails binding and returns 400.
            APIResult _APIResult = await _IProductRepository.ListProductVariations(prodId, "en");
            return Ok(_APIResult);
        }
    }
}
