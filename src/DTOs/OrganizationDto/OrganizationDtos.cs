/*
 * Organization listing and contact wrappers: several types hold lists of OrganizationContactDto,
 * and OrganizationsDto pairs organizations with a Page.
 */
using DigicertIntegration.DTOs.OrderDto;
using System;
using System.Collections.Generic;

namespace DigicertIntegration.DTOs.OrganizationDto
{
    public class OrganizationListDto
    {
        public List<OrganizationContactDto> contacts { get; set; }
    }

    public class Type
    {
        public string type { get; set; }
    }

    /// <summary>
    /// Inherits type, so an instance serializes the type key alongside verified_users.
    /// </summary>
    public class TypeWVerified:Type
    {
        public List<OrganizationContactDto> verified_users { get; set; }
    }

    public class OrganizationsDto
    {
        public List<OrganizationGetDto> organizations { get; set; }
        public Page page { get; set; }
    }


    public class OrganizationTechnicalContact
    {
        public OrganizationContactDto technical_contact { get; set; }
    }
}
