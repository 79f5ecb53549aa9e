/*
 * Exposes user-account endpoints under api/v1/User and answers every one with a 200 whose
 * APIResult carries the real outcome. All actions except ValidateToken bind their inputs from the
 * query string, the body or request headers and hand them to the injected IUserRepository. The
 * repository is the only state the actions share, and it is set once in the constructor. Most
 * actions pass the lang header through, but Me passes the caller's own bearer token so the
 * repository can look up the requesting user.
 */
using DigicertIntegration.DTOs.AccountDto;
using DigicertIntegration.DTOs.CommonDto;
using DigicertIntegration.Repositories.IUserRepository;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Hosting;

namespace DigicertIntegration.Controllers.Account
{
    /// <summary>
    /// [ApiController] turns a model-binding failure, such as a non-numeric int, into an automatic
    /// 400 before the action runs, and the [controller] token gives the route api/v1/User.
    /// </summary>
    [ApiController]
    [Route("api/v1/[controller]")]
    public class UserController : ControllerBase
    {
        private readonly IUserRepository _IUserRepository;
        public UserController(IWebHostEnvironment iWebHostInviroment, IUserRepository iUserRepository)
        {
            _IUserRepository = iUserRepository;
        }

        /// <summary>
        ///	Validate Token. 
        ///	https://dev.digicert.com/en/certcentral-apis/account-api/account-roles/validate-api-key.html
        /// </summary>
        /// <returns>Validate Token.</returns>
        [Authorize(AuthenticationSchemes = "Bearer")]
        [HttpGet("ValidateToken")]
        public async Task<IActionResult> SignIn([FromHeader] string lang)
        {
            // Nothing is looked up here: by the time this line runs, the Bearer scheme on the
            // attribute has already accepted the token, so a fixed success result is the whole
            // answer.
            APIResult result = new APIResult();
            return Ok(result.SuccessMe(1, "Success", true, APIResult.RESPONSE_CODE.OK, true));
        }

        /// <summary>
        ///	Get Current/Requesting User Information.
        ///	https://dev.digicert.com/en/certcentral-apis/accounts-api/user/get-useri.html
        /// </summary>
        /// <returns>Current User Information.</returns>
        [Authorize(AuthenticationSchemes = "Bearer")]
        [HttpGet("Me")]
        public async Task<IActionResult> GetCurrentUser([FromHeader] string lang)
        {
            // Cuts the scheme prefix from the Authorization header so the repository gets only the
            // raw token; for example, "Bearer abc123" is passed on as "abc123".
            string _bearer_token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
            APIResult _APIResult = await _IUserRepository.GetCurrentUser(_bearer_token);
            return Ok(_APIResult);
        }

        /// <summary>
        ///	Add Current User. 
        ///	https://dev.digicert.com/en/certcentral-apis/accounts-api/user/create-users-without-id.html
        /// </summary>
        /// <returns>Add Current User.</returns>
        [Authorize(AuthenticationSchemes = "Bearer")]
        [HttpPost("AddUser")]
        public async Task<IActionResult> AddCurrentUser([FromBody] UserPostDto userPostDto,
            [FromHeader] string lang)
        {
            // The posted body, including its list of role ids, goes to the repository unchanged
            // together with the lang header.
            APIResult _APIResult = await _IUserRepository.AddUser(userPostDto, lang);
            return Ok(_APIResult);
        }

        /// <summary>
        /// List Users.
        /// https://dev.digicert.com/en/certcentral-apis/accounts-api/user/list-users.html
        /// </summary>
        /// <returns>List Users.</returns>
        [HttpGet]
        public async Task<IActionResult> AllUsers([FromQuery] string text, [FromQuery]
        string status, [FromHeader] int? limit, [FromHeader] int? offset, [FromHeader] string lang)
        {
            // limit and offset come from request headers rather than the query string, and both
            // are nullable, so a caller may omit either and the repository receives null.
            APIResult _APIResult = await _IUserRepository.AllUsers(text, status, limit, offset, lang);
            return Ok(_APIResult);
        }

        /// <summary>
        ///	Get user by email address, or optionally by username.
        /// https://dev.digicert.com/en/certcentral-apis/accounts-api/user/get-user-by-email-address.html
        /// </summary>
        /// <returns>User info.</returns>
        [HttpGet("UserInfoById")]
        public async Task<IActionResult> UserInfoById([FromQuery] int? id, [FromHeader] string? lang)
        {
            // id is nullable, so a request without the id query parameter still reaches the
            // repository, with null.
            APIResult _APIResult = await _IUserRepository.UserInfoById(id, lang);
            return Ok(_APIResult);
        }

        /// <summary>
        /// Edit User.
        /// https://dev.digicert.com/en/certcentral-apis/accounts-api/user/modify-a-users-account-details.html
        /// </summary>
        /// <returns>User update.</returns>
        [Authorize(AuthenticationSchemes = "Bearer")]
        [HttpPut("EditUser")]
        public async Task<IActionResult> EditUser([FromQuery] int id, [FromBody] UserUpdateDto dto, [FromHeader] string lang)
        {
            // For a non-nullable int such as id, a missing query value binds as 0 and is
            // forwarded, while a non-numeric one fails binding and yields a 400.
            APIResult _APIResult = await _IUserRepository.EditUser(id, dto, lang);
            return Ok(_APIResult);
        }

        /// <summary>
        /// Change User Role.
        /// https://dev.digicert.com/en/certcentral-apis/accounts-api/user/update-a-users-roles.html
        /// </summary>
        /// <returns>User Role update.</returns>
        [Authorize(AuthenticationSchemes = "Bearer")]
        [HttpPut("ChangeUserRole")]
        public async Task<IActionResult> ChangeUserRole([FromQuery] int id, [FromBody] AccesssRoles dto, [FromHeader] string lang)
        {
            // The body is one AccesssRoles, a single nullable role id, whereas AddUser takes a
            // list of them.
            APIResult _APIResult = await _IUserRepository.ChangeUserRole(id, dto, lang);
            return Ok(_APIResult);
        }

        /// <summary>
        /// Delete User.
        /// https://dev.digicert.com/en/certcentral-apis/accounts-api/user/delete-a-certcentral-account-user.html
        /// </summary>
        /// <returns>Delete User by ID.</returns>
        [Authorize(AuthenticationSchemes = "Bearer")]
        [HttpDelete("DeleteUser")]
        public async Task<IActionResult> DeleteUser([FromQuery] int id, [FromHeader] string lang)
        {
            // The user to delete is named only by the id query value, and a missing value arrives
            // as 0.
            APIResult _APIResult = await _IUserRepository.DeleteUser(id, lang);
            return Ok(_APIResult);
        }
    }
}
