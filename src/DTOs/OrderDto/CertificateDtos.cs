/*
 * Plain data shapes for certificate orders, reissues, revocation, domain validation, product
 * listings and order search, with no logic of their own. Larger request types such as
 * OrderCreateDto, DocumentSigningDto and SecureEmailDto are built from smaller shared pieces: a
 * certificate block, an organization block and a validity block. Most members use lower snake_case
 * names, so a serializer with no naming policy emits exactly those keys. The PascalCase types
 * MyOrderGetDto, ListReissueCompactGetDto and SearchOrderDTO are flat shapes and do not follow
 * that key style. Only two members set a default: LineItem.quantity and
 * OrderCreateDto.skip_approval.
 */
using System;
using System.Collections.Generic;

namespace DigicertIntegration.DTOs.OrderDto
{
    /// <summary>
    /// valid_till is nullable, so an order whose end date is unknown or absent keeps null rather
    /// than DateTime.MinValue.
    /// </summary>
    public class CertificateDto
    {
        public string common_name { get; set; }
        public string csr { get; set; }
        public DateTime? valid_till { get; set; }
        public ServerPlatformDto server_platform { get; set; }
    }
    /// <summary>
    /// line_items and shipping_lines each hold one object here, while WooOrderPostDto holds lists
    /// of the same types, so the two serialize those keys differently: as an object here and as an
    /// array there.
    /// </summary>
    public class CertificateOrderPostDto
    {
        public CreateCertificateDto certificate { get; set; }
        public string comments { get; set; }
        public string payment_method { get; set; }
        public int? auto_renew { get; set; }
        public OrderValidityDto order_validity { get; set; }
        public OrganizationOrderPostDto organization { get; set; }
        public LineItem line_items { get; set; }
        public ShippingLine shipping_lines { get; set; }
        public Billing billing { get; set; }
        public Shipping shipping { get; set; }
    }

    /// <summary>
    /// Shared certificate block for OrderCreateDto, CertificateOrderPostDto and DocumentSigningDto;
    /// dns_names is a list that stays null unless it is assigned.
    /// </summary>
    public class CreateCertificateDto
    {
        public string common_name { get; set; }
        public List<string> dns_names { get; set; }
        public string csr { get; set; }
        public string signature_hash { get; set; }
        public ServerPlatformDto server_platform { get; set; }
    }
    public class LineItem
    {
        public int product_id { get; set; }
        public int variation_id { get; set; }
        /// <summary>
        /// A LineItem created without setting quantity carries 1, so a quantity of zero only
        /// appears when it is assigned on purpose.
        /// </summary>
        public int quantity { get; set; } = 1;
    }
    public class CertificatePostDto
    {
        public string common_name { get; set; }
        public string csr { get; set; }
        public string signature_hash { get; set; }
        public ServerPlatformDto server_platform { get; set; }
    }

    /// <summary>
    /// Wraps the reissue payload one level deep, under a certificate key.
    /// </summary>
    public class CertificateObject
    {
        public CertificateReissuePostDto certificate { get; set; }
    }
    public class CertificateReissuePostDto
    {
        public string common_name { get; set; }
        public string csr { get; set; }
        public string signature_hash { get; set; }
        /// <summary>
        /// CertificateValidity.years is a non-nullable int, so an unset validity serializes as 0.
        /// OrderValidityDto.years is nullable and would serialize as null.
        /// </summary>
        public CertificateValidity cert_validity { get; set; }
        public ServerPlatformDto server_platform { get; set; }
    }

    public class CertificateValidity
    {
        public int years { get; set; }
    }

    public class ContainerDto
    {
        public int? id { get; set; }
        public string name { get; set; }
    }

    public class CsrPostDto
    {
        public string csr { get; set; }
    }
    

    public class DcvGetDto
    {
        public string dcv_random_value { get; set; }
        /// <summary>
        /// This date is non-nullable, so a response missing it leaves default(DateTime), which is
        /// DateTime.MinValue.
        /// </summary>
        public DateTime expiration_date { get; set; }
    }

    public class DcvPostDto
    {
        public string dcv_method { get; set; }
    }

    public class DocumentSigningDto
    {
        public CreateCertificateDto certificate { get; set; }
        public string cs_provisioning_method { get; set; }
        public OrderValidityDto order_validity { get; set; }
        /// <summary>
        /// Uses the nested OrderCreateDto.OrganizationId, which carries an id and a contacts list,
        /// not OrganizationDto with its nullable id and name.
        /// </summary>
        public OrderCreateDto.OrganizationId organization { get; set; }
        public ShipInfo ship_info { get; set; }
        public Subject subject { get; set; }
        public bool skip_approval { get; set; }
    }

    public class Subject
    {
        public string name { get; set; }
        public string job_title { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
    }

    public class DomainsListDto
    {
        /// <summary>
        /// These members are public fields, not properties, unlike the other types here. This
        /// matters for serializers that bind only properties by default.
        /// </summary>
        public List<DomainDto> domains;
    }

    public class DomainDto
    {
        public int id;
        public string name;
        public OrganizationDto organization;
    }

    public class EmailsArrayPostDto
    {
        public List<string> email_array { get; set; }
    }

    public class ListOrdersDto
    {
        public List<OrderGetDto> orders { get; set; }
    }

    /// <summary>
    /// A flat row with PascalCase names. Its CertificateValidity is a string, while MyOrderGetDto
    /// uses the same name as an int?.
    /// </summary>
    public class ListReissueCompactGetDto
    {
        public int CertificateId { get; set; }
        public string CommonName { get; set; }
        public int Sans { get; set; }
        public string CertificateStatus { get; set; }
        public string CertificateValidity { get; set; }
        public int Notes { get; set; }
        public int CertificateAction { get; set; }
    }

    public class MyOrderGetDto
    {
        public int OrderId { get; set; }
        public string CertificateName { get; set; }
        public string OrderStatus { get; set; }
        public string CurrentStage { get; set; }
        /// <summary>
        /// Nullable, so an order without a validity period keeps null rather than 0.
        /// </summary>
        public int? CertificateValidity { get; set; }
        public DateTime? OrderDate { get; set; }
        public DateTime? OrderEndDate { get; set; }
        public string Product { get; set; }
    }

    public class OrderCreateDto
    {
        public CreateCertificateDto certificate { get; set; }
        public string comments { get; set; }
        public string payment_method { get; set; }
        public int? auto_renew { get; set; }
        public OrderValidityDto order_validity { get; set; }
        public OrganizationId organization { get; set; }
        /// <summary>
        /// Defaults to false, so the member is always present when serialized, even if never
        /// assigned.
        /// </summary>
        public bool skip_approval { get; set; } = false;
        /// <summary>
        /// Nested class, reached from outside as OrderCreateDto.OrganizationId, as
        /// DocumentSigningDto does.
        /// </summary>
        public class OrganizationId
        {
            public int id { get; set; }
            public List<ContactDto> contacts { get; set; }
        }
    }
    public class OrderGetDto
    {
        public int id { get; set; }
        public CertificateDto certificate { get; set; }
        public string status { get; set; }
        /// <summary>
        /// Stored as a string, not a bool, so any value the response sends is kept as text.
        /// </summary>
        public string is_renewed { get; set; }
        public DateTime date_created { get; set; }
        public OrganizationDto organization { get; set; }
        public int? validity_years { get; set; }
        public bool? disable_renewal_notifications { get; set; }
        public string custom_renewal_message { get; set; }
        public bool? has_duplicates { get; set; }
        public string product_name_id { get; set; }
        public ContainerDto container { get; set; }
        public ProductDto product { get; set; }
    }
    /// <summary>
    /// Uses OrganizationDto, whose nullable id lets an organization be given by id, by name, or by
    /// both.
    /// </summary>
    public class OrderPostDto
    {
        public CertificateDto certificate { get; set; }
        public string comments { get; set; }
        public string custom_renewal_message { get; set; }
        public string payment_method { get; set; }
        public int? auto_renew { get; set; }
        public ContainerDto container { get; set; }
        public OrderValidityDto order_validity { get; set; }
        public OrganizationDto organization { get; set; }
    }
    public class OrderValidityDto
    {
        public int? years { get; set; }
    }
    public class OrganizationDto
    {
        public int? id { get; set; }
        public string name { get; set; }
        public List<ContactDto> contacts { get; set; }
    }

    public class ProductDto
    {
        public string name_id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
    }

    public class ProductGetDto
    {
        public int id { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
        public List<Brand> categories { get; set; }
    }

    public class ProductVariationsGetDto
    {
        public int id { get; set; }
        /// <summary>
        /// The price is a string, so it must be parsed before any arithmetic or comparison.
        /// </summary>
        public string price { get; set; }
        public List<Attribute> attributes { get; set; }
    }
    public class ListReissuesGetDto
    {
        public List<ReissusesGetDto> certificates { get; set; }
    }
    public class ReissusesGetDto
    {
        public int id { get; set; }
        public string thumbprint { get; set; }
        public string serial_number { get; set; }
        public string common_name { get; set; }
        public List<string> dns_names { get; set; }
        public string status { get; set; }
        /// <summary>
        /// date_created and date_issued are non-nullable and default to DateTime.MinValue when
        /// absent. Only valid_till can be null.
        /// </summary>
        public DateTime date_created { get; set; }
        public DateTime date_issued { get; set; }
        public DateTime? valid_till { get; set; }
        public int days_remaining { get; set; }
        public string csr { get; set; }
        public int key_size { get; set; }
        /// <summary>
        /// Held as an int rather than a bool, so values other than 0 and 1 survive deserialization
        /// unchanged.
        /// </summary>
        public int archived { get; set; }
        public int user_id { get; set; }
        public string email { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string receipt_id { get; set; }
        public string purchased_dns_names { get; set; }
        public string purchased_wildcard_names { get; set; }
    }

    public class RevokePostDto
    {
        public string revocation_reason { get; set; }
        public string comments { get; set; }
    }

    /// <summary>
    /// Every member is nullable or a string, so each search filter can be left unset independently.
    /// </summary>
    public class SearchOrderDTO
    {
        public int? OrderId { get; set; }
        public string Status { get; set; }
        public DateTime? OrderDate { get; set; }
        public DateTime? OrderEndDate { get; set; }
        public string CertificateName { get; set; }
        public string Product { get; set; }
        public string Search { get; set; }
    }

    public class SecureEmailDto
    {
        public SecureEmailCertificateDto certificate { get; set; }
        public OrganizationOrderPostDto organization { get; set; }
        public OrderValidityDto order_validity { get; set; }
    }

    /// <summary>
    /// emails is a list and individual holds only first and last name; both stay null unless
    /// assigned.
    /// </summary>
    public class SecureEmailCertificateDto
    {
        public Individual individual { get; set; }
        public List<string> emails { get; set; }
        public string csr { get; set; }
        public string common_name_indicator { get; set; }
        public UsageDesignation usage_designation { get; set; }

    }

    public class UsageDesignation
    {
        public string primary_usage { get; set; }
    }

    public class Individual
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
    }

    public class ServerPlatformDto
    {
        public int? id { get; set; }
    }

    public class WooOrderPostDto
    {
        public string payment_method { get; set; }
        public string payment_method_title { get; set; }
        public bool set_paid { get; set; }
        public Billing billing { get; set; }
        public Shipping shipping { get; set; }
        /// <summary>
        /// Lists here, unlike the single objects in CertificateOrderPostDto.
        /// </summary>
        public List<LineItem> line_items { get; set; }
        public List<ShippingLine> shipping_lines { get; set; }


    }
}
