/*
 * Declares organization management: creating organizations, activating or deactivating them,
 * looking them up by name, reading and updating their contacts, and listing organizations for a
 * token or a user email.
 */
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.DTOs.OrganizationDto;

namespace DigicertIntegration.Repositories.IOrganizationRepository
{
    public interface IOrganizationRepository
    {
        Task<APIResult> CreateOrganization(OrganizationPostDto organizationPostDto, string lang);
        Task<APIResult> ActivateOrganization(int? id, string lang);
        Task<APIResult> DeactivateOrganization(int? id, string lang);
        Task<APIResult> AllOrganizations(string token);
        Task<APIResult> GetOrgByName(string name);
        Task<APIResult> GetContactsByOrgId(int id);
        Task<APIResult> UpdateContactByOrgId(int id, OrganizationListDto organizationListDto);
        /// <summary>
        /// Unlike the other members, returns a plain list rather than an APIResult, keyed on a
        /// user's email.
        /// </summary>
        Task<List<OrganizationGetDto>> OrganizationIdsUserRelated(string email);
    }
}
