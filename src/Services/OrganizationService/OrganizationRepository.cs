/*
 * Wraps the organization endpoints under _digicertHost + "/services/v2/organization" behind
 * IOrganizationRepository. Each public method builds a URL and sends it through
 * IExternalAPIService with the X-DC-DEVKEY header list that the constructor builds once. It then
 * turns the response into an APIResult with SuccessMe or FailMe. Every method that returns
 * APIResult catches any exception and returns a failed result with a generic "Failed to check"
 * message instead of throwing. AllOrganizations first resolves the caller from the token through
 * IUserRepository, then passes that user's email to OrganizationIdsUserRelated, which lists active
 * organizations and fetches each one's details to match the contact email.
 */
using DigicertIntegration.DTOs;
using DigicertIntegration.DTOs.AccountDto;
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.DTOs.OrganizationDto;
using DigicertIntegration.Repositories.IOrganizationRepository;
using DigicertIntegration.Repositories.IUserRepository;
using DigicertIntegration.Utilities.EncodingHandler;
using Microsoft.AspNetCore.Mvc;
using ZENTEREX.Services.ExternalAPI.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DigicertIntegration.Services.OrganizationService
{
    public class OrganizationRepository : IOrganizationRepository
    {
        private readonly IExternalAPIService _externalAPIService;
        /// <summary>
        /// Shared by every external call in this class; the key is read from
        /// configuration["DigicertKey"] only here at construction, so a changed setting takes
        /// effect only for a new instance.
        /// </summary>
        private List<KeyValuePair<string, string>> _digiHeader;
        private readonly string _digicertHost;
        private readonly IUserRepository _iuserRepository;
        public OrganizationRepository(IExternalAPIService externalAPIService, Microsoft.Extensions.Configuration.IConfiguration configuration, IUserRepository userRepository)
        {
            _externalAPIService = externalAPIService;

            _digiHeader = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("X-DC-DEVKEY", configuration["DigicertKey"])
            };

            _digicertHost = configuration["DigicertSystemHost"];
            _iuserRepository = userRepository;

        }

        /// <summary>
        /// Create an organization
        /// </summary>
        /// <returns>Organization ID</returns>
        public async Task<APIResult> CreateOrganization(OrganizationPostDto organizationPostDto, string lang)
        {
            APIResult result = new APIResult();
            try
            {
                //external call to create an organization
                JsonResult externalCheck = await _externalAPIService.CallAsync<OrganizationPostDto, DigiResDto>("POST", _digicertHost + "/services/v2/organization", organizationPostDto, _digiHeader);
                // Any status of 400 or above counts as failure, and the external response body is
                // still passed as the result data so callers can see what the remote side
                // returned.
                if (externalCheck.StatusCode >= 400)
                {
                    return result.FailMe(-1, "Failed to create the organization", false, APIResult.RESPONSE_CODE.ERROR, externalCheck.Value);
                }

                return result.SuccessMe(1, "Success", true, APIResult.RESPONSE_CODE.OK, externalCheck.Value);

            }
            catch
            {
                // Reached by any exception from the call; the response is lost and only this
                // generic message is returned.
                return result.FailMe(-1, "Failed to check", false, APIResult.RESPONSE_CODE.ERROR);

            }
        }

        /// <summary>
        /// Activation of an organization
        /// </summary>
        /// <returns>Activation msg</returns>
        public async Task<APIResult> ActivateOrganization(int? id, string lang)
        {
            APIResult result = new APIResult();
            try
            {
                //external call to activate an organization
                JsonResult externalCheck = await _externalAPIService.CallAsync("PUT", string.Format(_digicertHost + "/services/v2/organization/{0}/activate", id), _digiHeader);
                // Same rule as CreateOrganization: status 400 or above fails but still carries the
                // response body.
                if (externalCheck.StatusCode >= 400)
                {
                    return result.FailMe(-1, "Failed to activate the organization", false, APIResult.RESPONSE_CODE.ERROR, externalCheck.Value);
                }

                return result.SuccessMe(1, "Success", true, APIResult.RESPONSE_CODE.OK, externalCheck.Value);

            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, APIResult.RESPONSE_CODE.ERROR);

            }
        }
        /// <summary>
        /// Deactivate of an organization
        /// </summary>
        /// <returns>Deactivate msg</returns>
        public async Task<APIResult> DeactivateOrganization(int? id, string lang)
        {
            APIResult result = new APIResult();
            try
            {
                //external call to deactivate an organization
                JsonResult externalCheck = await _externalAPIService.CallAsync("PUT", string.Format(_digicertHost + "/services/v2/organization/{0}/deactivate", id), _digiHeader);
                if (externalCheck.StatusCode >= 400)
                {
                    return result.FailMe(-1, "Failed to deactivate the organization", false, APIResult.RESPONSE_CODE.ERROR, externalCheck.Value);
                }

                return result.SuccessMe(1, "Success", true, APIResult.RESPONSE_CODE.OK, externalCheck.Value);

            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, APIResult.RESPONSE_CODE.ERROR);

            }
        }

        /// <summary>
        /// list all active organizations based on email
        /// </summary>
        /// <returns>all organization Ids</returns>
        public async Task<APIResult> AllOrganizations(string token)
        {
            APIResult result = new APIResult();
            try
            {

                var res = await _iuserRepository.GetCurrentUser(token);
                // If GetCurrentUser's Result is not a UserDetailsGetDto the cast throws, and if it
                // is null then reading Data throws; either way the catch below returns "Failed to
                // check".
                UserDetailsGetDto currentUserDetail = (UserDetailsGetDto)res.Result;

                // Exceptions thrown inside OrganizationIdsUserRelated are not caught there, so
                // they also end in this method's catch.
                List<OrganizationGetDto> organizations = await OrganizationIdsUserRelated(currentUserDetail.Data.User_Email);

                return result.SuccessMe(1, "Success", true, APIResult.RESPONSE_CODE.OK, organizations);

            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, APIResult.RESPONSE_CODE.ERROR);

            }
        }
        /// <summary>
        /// get one specific organization with it's name
        /// </summary>
        /// <returns>Org Id</returns>
        public async Task<APIResult> GetOrgByName(string name)
        {
            APIResult result = new APIResult();

            try
            {
                //external call to get orgs
                JsonResult orgs = await _externalAPIService.CallAsync<OrganizationsList>("GET", string.Format(_digicertHost + @"/services/v2/organization"), _digiHeader);

                if (orgs != null && orgs.Value != null)
                {

                    //filter 
                    OrganizationGetDto singleOrg = ((OrganizationsList)orgs.Value).organizations.Where(o => o.name.Equals(name)).FirstOrDefault();

                    if (singleOrg == null)
                    {
                        return result.FailMe(-1, "Could not find the organization", false, APIResult.RESPONSE_CODE.ERROR);
                    }
                    // Only the matching organization's id is returned as data, not the whole
                    // object.
                    return result.SuccessMe(1, "Success", true, APIResult.RESPONSE_CODE.OK, singleOrg.id);


                }
                else
                    return result.FailMe(-1, "Failed to check", false, APIResult.RESPONSE_CODE.ERROR);

            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, APIResult.RESPONSE_CODE.ERROR);

            }
        }

        /// <summary>
        /// Get all contacts
        /// </summary>
        /// <returns>List of contact info</returns>
        public async Task<APIResult> GetContactsByOrgId(int id)
        {
            APIResult result = new APIResult();

            try
            {
                //external call to get contact info
                JsonResult contacts = await _externalAPIService.CallAsync<OrganizationTechnicalContact>("GET", string.Format(_digicertHost + @"/services/v2/organization/{0}/contact", id), _digiHeader);

                // No status check here, so whatever body came back, including an error body, is
                // returned as a success.
                return result.SuccessMe(1, "Success", true, APIResult.RESPONSE_CODE.OK, contacts.Value);

            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, APIResult.RESPONSE_CODE.ERROR);

            }
        }

        /// <summary>
        /// update contacts info
        /// </summary>
        /// <returns>updated contacts info</returns>
        public async Task<APIResult> UpdateContactByOrgId(int id, OrganizationListDto organizationListDto)
        {
            APIResult result = new APIResult();

            try
            {
                //external call to update contacts
                JsonResult contacts = await _externalAPIService.CallAsync<OrganizationListDto, ErrorsDto>("PUT", string.Format(_digicertHost + @"/services/v2/organization/{0}/contact", id), organizationListDto, _digiHeader);

                // Only a status of exactly 400 is inspected. Any other status, or a 400 body that
                // does not cast to ErrorsDto, falls through to the success return with the raw
                // body.
                if (contacts.StatusCode==400)
                {
                    var containErrors=_externalAPIService.TryCast<ErrorsDto>(contacts.Value, out ErrorsDto errorsDto);
                    if (containErrors)
                    {
                        // Joins every error message with single spaces; errors with messages "a"
                        // and "b" give the failure message "a b".
                        return result.FailMe(-1, string.Join(" ", errorsDto.errors.Select(q => q.message)), false, APIResult.RESPONSE_CODE.ERROR);
                    }
                }

                return result.SuccessMe(1, "Success", true, APIResult.RESPONSE_CODE.OK, contacts.Value);

            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, APIResult.RESPONSE_CODE.ERROR);

            }
        }

        /// <summary>
        /// Gets the active organizations and then the details of each one, since the list call doesn't carry the contact info,
        /// keeping those whose organization contact email matches.
        /// </summary>
        /// <returns>All organizations related to a specific email</returns>
        public async Task<List<OrganizationGetDto>> OrganizationIdsUserRelated(string email)
        {
            // Stays empty and is returned as-is when the list call yields nothing, so callers get
            // an empty list rather than null.
            List<OrganizationGetDto> organizations = new List<OrganizationGetDto>();

            //external call to get all organizations
            JsonResult externalCheck = await _externalAPIService.CallAsync<OrganizationsDto>("GET", _digicertHost + @"/services/v2/organization?filters[status]=active&filters[validation]=not_pending", _digiHeader);

            if (externalCheck != null)
            {
                if (externalCheck.Value != null)
                {
                    //filters
                    OrganizationsDto organizationGetDtos = (OrganizationsDto)externalCheck.Value;

                    if (organizationGetDtos.organizations!=null)
                        foreach (var organizationObject in organizationGetDtos.organizations)
                        {
                            //external call to get details for each organization
                            JsonResult apiResult = await _externalAPIService.CallAsync<OrganizationGetDto>("GET", string.Format(_digicertHost + @"/services/v2/organization/{0}", organizationObject.id), _digiHeader);

                            if (apiResult != null)
                            {
                                if (apiResult.Value != null)
                                {
                                    //filters
                                    OrganizationGetDto organizationDetails = (OrganizationGetDto)apiResult.Value;

                                    if (organizationDetails.organization_contact?.email?.Equals(email) == true)
                                    {
                                        organizations.Add(organizationDetails);
                                    }
                                }
                            }

                        };
                }
            }
            // There is no try/catch here, so exceptions from the calls or casts reach the caller.
            return organizations;
        }

        // Just for orgs getting by name
        public class OrganizationsList
        {
            /// <summary>
            /// Lets GetOrgByName deserialize the list response; OrganizationIdsUserRelated uses
            /// OrganizationsDto for its own list call instead.
            /// </summary>
            public List<OrganizationGetDto> organizations { get; set; }
        }
    }
}
