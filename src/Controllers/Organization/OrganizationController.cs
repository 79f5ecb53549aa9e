/*
 * Routes organization endpoints under api/v1/Organization to the injected IOrganizationRepository
 * and wraps each APIResult in a 200 response. Inputs arrive by several routes: the body for
 * creation, an id header for activation and deactivation, the route id for the contacts pair, and
 * the stripped bearer token for the listing. Unlike the other controllers here, its constructor
 * takes only the repository.
 */
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.DTOs.OrganizationDto;
using DigicertIntegration.Repositories.IOrganizationRepository;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Hosting;
using DigicertIntegration.DTOs.AccountDto;

namespace DigicertIntegration.Controllers.Organization
{
    [ApiController]
    [Route("api/v1/[controller]")]
    public class OrganizationController : ControllerBase
    {
        private readonly IOrganizationRepository _IOrganizationRepository;
        public OrganizationController(IOrganizationRepository iOrganizationRepository)
        {
            _IOrganizationRepository = iOrganizationRepository;
        }

        /// <summary>
        /// Create Organization.
        /// https://dev.digicert.com/en/certcentral-apis/admin-api/organization-api/create-an-organization.html
        /// </summary>
        /// <returns>Create Organization.</returns>
        [HttpPost("CreateOrganization")]
        public async Task<IActionResult> CreateOrganization([FromBody] OrganizationPostDto organizationPostDto, [FromHeader] string lang)
        {
            APIResult obj = await _IOrganizationRepository.CreateOrganization(organizationPostDto, lang);
            return Ok(obj);
        }

        /// <summary>
        /// Activate Organization.
        /// https://dev.digicert.com/en/certcentral-apis/admin-api/organization-api/activate-an-organization.html
        /// </summary>
        /// <returns>Activate Organization.</returns>
        [Authorize(AuthenticationSchemes = "Bearer")]
        [HttpPut("ActivateOrganization")]
        public async Task<IActionResult> ActivateOrganization([FromHeader] int? id, [FromHeader] string lang)
        {
            // The organization id is read from a request header named id, not from the route or
            // query. Because it is nullable, a missing header is passed on as null.
            APIResult obj = await _IOrganizationRepository.ActivateOrganization(id, lang);
            return Ok(obj);
        }

        /// <summary>
        /// Deactivate Organization.
        /// https://dev.digicert.com/en/certcentral-apis/admin-api/organization-api/deactivate-an-organization.html
        /// </summary>
        /// <returns>Deactivate Organization.</returns>
        [Authorize(AuthenticationSchemes = "Bearer")]
        [HttpPut("DeactivateOrganization")]
        public async Task<IActionResult> DeactivateOrganization([FromHeader] int? id, [FromHeader] string lang)
        {
            // Binds the same way as ActivateOrganization, with only the repository call differing.
            APIResult obj = await _IOrganizationRepository.DeactivateOrganization(id, lang);
            return Ok(obj);
        }

        /// <summary>
        /// Get Organizations.
        /// https://dev.digicert.com/en/certcentral-apis/admin-api/organization-api/list-organizations.html
        /// </summary>
        /// <returns>List Organizations.</returns> 
        [Authorize(AuthenticationSchemes = "Bearer")]
        [HttpGet]
        public async Task<IActionResult> GetOrganizations()
        {
            // Only the token, with "Bearer " removed, is passed on. The listing takes no lang or
            // paging input.
            string _bearer_token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
            APIResult obj = await _IOrganizationRepository.AllOrganizations(_bearer_token);
            return Ok(obj);
        }

        /// <summary>
        /// This GET and the PUT below share the {id}/contacts template and are told apart by HTTP
        /// method. A non-numeric id segment fails int binding and yields a 400.
        /// </summary>
        [HttpGet("{id}/contacts")]
        public async Task<IActionResult> OrganizationById([FromRoute] int id)
        {
            APIResult obj = await _IOrganizationRepository.GetContactsByOrgId(id);
            return Ok(obj);
        }

        [Authorize(AuthenticationSchemes = "Bearer")]
        [HttpPut("{id}/contacts")]
        public async Task<IActionResult> UpdateOrganizationContact([FromRoute] int id, [FromBody] OrganizationListDto organizationListDto)
        {
            // The body is bound to OrganizationListDto and sent with the route id. Neither
            // contacts action passes lang.
            APIResult obj = await _IOrganizationRepository.UpdateContactByOrgId(id, organizationListDto);
            return Ok(obj);
        }

    }
}
