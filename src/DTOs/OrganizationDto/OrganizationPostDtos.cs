/*
 * Shapes organization data: OrganizationPostDto is the create body, carrying one contact and a
 * validations list, OrganizationGetDto is the read-back with its id, and Page gives the total,
 * limit and offset of a listed page.
 */
using System.Collections.Generic;

namespace DigicertIntegration.DTOs.OrganizationDto
{
    public class OrganizationPostDto
    {
        public string name { get; set; }
        public string address { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string zip { get; set; }
        public string country { get; set; }
        public string telephone { get; set; }
        /// <summary>
        /// One contact object here, whereas an order's organization carries a list of contacts,
        /// each with its own contact type.
        /// </summary>
        public OrganizationContactDto organization_contact { get; set; }
        public List<TypeWVerified> validations { get; set; }
    }

    public class OrganizationContactDto
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string email { get; set; }
        public string job_title { get; set; }
        public string telephone { get; set; }
        public string telephone_extension { get; set; }
    }

    public class OrganizationGetDto
    {
        public int id { get; set; }
        public string name { get; set; }
        public OrganizationContactDto organization_contact { get; set; }
    }

    public class Page
    {
        public int total { get; set; }
        public int limit { get; set; }
        public int offset { get; set; }
    }
}
