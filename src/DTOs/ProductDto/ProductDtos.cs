/*
 * Price list shapes: ListProductPrices holds products, and each ProductPriceGetDto holds several
 * Price entries.
 */
using System.Collections.Generic;

namespace DigicertIntegration.DTOs.ProductDto
{
    public class ListProductPrices
    {
        public List<ProductPriceGetDto> standard_prices { get; set; }
    }

    public class Price
    {
        /// <summary>
        /// lifetime and cost are nullable, so absent values stay null rather than becoming zero.
        /// </summary>
        public int? lifetime { get; set; }
        public int? cost { get; set; }
        public string currency { get; set; }
    }

    public class ProductPriceGetDto
    {
        public string group_name { get; set; }
        public string name_id { get; set; }
        public string name { get; set; }
        public List<Price> prices { get; set; }
    }
}
