/*
 * Holds data-only shapes for an order: the organization with its contacts, shipping and billing
 * addresses, a shipping line, a brand and a variation attribute. The lower-case and snake_case
 * property names are the JSON names, since the program registers Newtonsoft.Json, whose default
 * contract writes names as declared and matches them case-insensitively when reading.
 */
using System.Collections.Generic;
using DigicertIntegration.DTOs.OrganizationDto;

namespace DigicertIntegration.DTOs.OrderDto
{
    public class OrganizationOrderPostDto
    {
        /// <summary>
        /// Nullable so the id can be absent; Newtonsoft.Json writes a null id as null unless the
        /// serializer is told to ignore nulls.
        /// </summary>
        public int? id { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string zip { get; set; }
        public string country { get; set; }
        public string telephone { get; set; }
        public List<ContactDto> contacts { get; set; }
    }

    /// <summary>
    /// An order's contact: the organization contact's fields and its contact type.
    /// </summary>
    public class ContactDto : OrganizationContactDto
    {
        public string contact_type { get; set; }
    }

    public class ShipInfo
    {
        public string name { get; set; }
        public string addr1 { get; set; }
        public string addr2 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string zip { get; set; }
        public string country { get; set; }
    }

    /// <summary>
    /// Billing inherits the nine Shipping fields and adds email and phone, so a Billing can be
    /// passed wherever a Shipping is expected.
    /// </summary>
    public class Billing : Shipping
    {
        public string email { get; set; }
        public string phone { get; set; }
    }

    public class Shipping
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string company { get; set; }
        public string address_1 { get; set; }
        public string address_2 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string postcode { get; set; }
        public string country { get; set; }
    }

    public class ShippingLine
    {
        public string method_id { get; set; }
        public string method_title { get; set; }
        /// <summary>
        /// The total is kept as text, so any sum over shipping lines needs parsing first.
        /// </summary>
        public string total { get; set; }
    }

    public class Brand
    {
        public int id { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
    }

    /// <summary>
    /// A product variation's attribute; in this namespace it stands before System.Attribute.
    /// </summary>
    public class Attribute
    {
        public int id { get; set; }
        public string name { get; set; }
        public string option { get; set; }
    }
}
