/*
 * Serves user operations against two back ends. Tokens are checked against the main system host,
 * sending the token itself as a header. The current user is read from JWT claims with no call at
 * all. DigiCert account users are listed, read, added, edited, re-roled and deleted with the
 * shared developer-key header. The add, edit, role-change and delete paths treat an HTTP status of
 * 400 or above as failure and keep the response body as data, while the read paths report success
 * whenever the call returns. Exceptions become a generic failure with null data.
 */
using DigicertIntegration.DTOs.AccountDto;
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.Repositories.IUserRepository;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using ZENTEREX.Services.ExternalAPI.Interfaces;
using System.Security.Claims;
using System.Net;
using static DigicertIntegration.DTOs.CommonDto.APIResult;

namespace DigicertIntegration.Services.UserService
{
    public class UserRepository : IUserRepository
    {
        readonly IExternalAPIService _externalAPIService;
        private List<KeyValuePair<string, string>> _digiHeader;
        private readonly string _digicertHost;
        private readonly string _mainSystemHost;

        public UserRepository(IExternalAPIService externalAPIService, IConfiguration configuration)
        {
            _externalAPIService = externalAPIService;
            _digiHeader = new List<KeyValuePair<string, string>>(){
                new KeyValuePair<string, string>("X-DC-DEVKEY", configuration["DigicertKey"])
            };
            // User routes use the DigicertSystemHost setting, unlike the report repository, which
            // reads DigicertReportHost.
            _digicertHost = configuration["DigicertSystemHost"];
            _mainSystemHost = configuration["MainSystemHost"];

        }

        public async Task<APIResult> ValidateUserToken(string token)
        {
            var result = new APIResult();
            try
            {
                // Builds a fresh header list holding only the caller's token, so the DigiCert
                // developer key is not sent to the main system.
                var header = new List<KeyValuePair<string, string>>(){
                    new KeyValuePair<string, string>("token", token)
                };

                // The response is typed as ValidateTokenGetDto. Success here means only that the
                // call returned, because neither the status nor the DTO content is inspected.
                var externalCheck = await _externalAPIService.CallAsync<ValidateTokenGetDto>("GET",_mainSystemHost + "/wp-json/verify/v1/token", header);

               return result.SuccessMe(1, "Success", true, APIResult.RESPONSE_CODE.OK, externalCheck.Value);

            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, APIResult.RESPONSE_CODE.ERROR, null);
            }
        }

        public async Task<APIResult> GetCurrentUser(string token)
        {
            var result = new APIResult();
            try
            {
                // Reads the claims from the encoded token string, and no call goes to either host.
                var jwtToken = new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(token);
                var claims = jwtToken.Claims;
                var userInfo = new UserInfo();
                // First throws when a claim is absent, so a token lacking any of id, email, name
                // or roles ends in the catch below.
                userInfo.ID = claims.First(c => c.Type == "id").Value;
                userInfo.User_Email = claims.First(c => c.Type == "email").Value;
                userInfo.Display_Name = claims.First(c => c.Type == "name").Value;
                userInfo.User_Registered = claims.First(c => c.Type == "name").Value;
                var userDetailsGetDto = new UserDetailsGetDto();
                userDetailsGetDto.Data = userInfo;
                // Only the first roles claim is taken, so a token carrying several roles still
                // gives a one-item list.
                userDetailsGetDto.Roles = new List<string> { claims.First(c => c.Type == "roles").Value };
                return result.SuccessMe(1, "Success", true, APIResult.RESPONSE_CODE.OK, userDetailsGetDto);

            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, APIResult.RESPONSE_CODE.ERROR, null);
            }
        }

        public async Task<APIResult> AddUser (UserPostDto userPostDto, string lang)
        {
            var result = new APIResult();
            try
            {
                var externalCheck = await _externalAPIService.CallAsync<UserPostDto, DigiResDto>("POST", _digicertHost + "/services/v2/user", userPostDto, _digiHeader);
                // A status of 400 or above counts as failure, but the DigiCert response body is
                // still returned as data instead of null.
                if (externalCheck.StatusCode >= 400)
                {
                    return result.FailMe(-1, "Failed to add the user", false, APIResult.RESPONSE_CODE.ERROR, externalCheck.Value);
                }
                return result.SuccessMe(1, "Success", true, APIResult.RESPONSE_CODE.OK, externalCheck.Value);

            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, APIResult.RESPONSE_CODE.ERROR, null);
            }
        }


        public async Task<APIResult> AllUsers(string text, string status,int? limit, int? offset, string lang)
        {
            var result = new APIResult();
            try
            {
                // string.Format renders a null limit or offset as empty, and WebUtility.UrlEncode
                // returns null for null text or status. Omitted filters therefore become empty
                // query values, such as limit=&offset=.
                var externalCheck = await _externalAPIService.CallAsync("GET", string.Format(_digicertHost + "/services/v2/user?filters[search]={0}&filters[status]={1}&limit={2}&offset={3}",WebUtility.UrlEncode(text),WebUtility.UrlEncode(status), limit, offset), _digiHeader);
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);

            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR, null);
            }
        }

        public async Task<APIResult> UserInfoById(int? id, string lang)
        {
            var result = new APIResult();
            try
            {
                // A null id formats as empty, which leaves the path ending in /user/.
                var externalCheck = await _externalAPIService.CallAsync("GET", string.Format(_digicertHost + "/services/v2/user/{0}",id), _digiHeader);
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);

            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR, null);
            }
        }

        public async Task<APIResult> EditUser(int id, UserUpdateDto dto, string lang = "en")
        {
            var result = new APIResult();
            try
            {
                // PUTs to /services/v2/user/{id} and applies the same status rule as AddUser,
                // returning the DigiCert body on both success and failure.
                var externalCheck = await _externalAPIService.CallAsync<UserUpdateDto, DigiResDto>("PUT",string.Format(_digicertHost + "/services/v2/user/{0}",id), dto, _digiHeader);
                if (externalCheck.StatusCode >= 400)
                {
                    return result.FailMe(-1, "Failed to edit the user", false, RESPONSE_CODE.ERROR, externalCheck.Value);
                }
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);

            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR, null);
            }
        }

        public async Task<APIResult> ChangeUserRole(int id, AccesssRoles dto, string lang = "en")
        {
            var result = new APIResult();
            try
            {
                // Role changes use their own /role sub-path under the user id, with the
                // AccesssRoles DTO as the PUT body.
                var externalCheck = await _externalAPIService.CallAsync<AccesssRoles, DigiResDto>("PUT", string.Format(_digicertHost + "/services/v2/user/{0}/role", id), dto, _digiHeader);
                if (externalCheck.StatusCode >= 400)
                {
                    return result.FailMe(-1, "Failed to change the user role", false, RESPONSE_CODE.ERROR, externalCheck.Value);
                }
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);

            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR, null);
            }
        }

        public async Task<APIResult> DeleteUser (int id, string lang = "en")
        {
            var result = new APIResult();
            try
            {
                // The untyped DELETE call still exposes StatusCode, so a rejected delete returns
                // the failure result with the response value as data.
                var externalCheck = await _externalAPIService.CallAsync("DELETE", string.Format(_digicertHost + "/services/v2/user/{0}", id), _digiHeader);
                if (externalCheck.StatusCode >= 400)
                {
                    return result.FailMe(-1, "Failed to delete the user", false, RESPONSE_CODE.ERROR, externalCheck.Value);
                }
                return result.SuccessMe(1, "Success", true, RESPONSE_CODE.OK, externalCheck.Value);

            }
            catch
            {
                return result.FailMe(-1, "Failed to check", false, RESPONSE_CODE.ERROR, null);
            }
        }
    }
}
