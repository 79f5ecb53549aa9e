/*
 * Shapes for a request listing and for order details. Order nests a Certificate, an
 * OrganizationRequest and a Product, and each of these holds only a few identifying ids or
 * strings.
 */
namespace DigicertIntegration.DTOs.RequestDto
{
    public class RequestGetDto
    {
        public List<Request> requests { get; set; }
    }

    public class Order
    {
        public int id { get; set; }
        public Certificate certificate { get; set; }
        public OrganizationRequest organization { get; set; }
        public Product product { get; set; }
    }
    public class Certificate
    {
        public string common_name { get; set; }
    }

    public class OrganizationRequest
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// Holds the same name_id, name and type members as OrderDto.ProductDto, but is a separate type
    /// in this namespace.
    /// </summary>
    public class Product
    {
        public string name_id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
    }

}
