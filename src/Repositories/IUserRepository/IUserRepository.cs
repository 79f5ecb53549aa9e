/*
 * Declares user account operations: token validation, current-user lookup, and adding, listing,
 * editing, changing the role of and deleting users.
 */
using DigicertIntegration.DTOs.AccountDto;
using DigicertIntegration.DTOs.CommonDto;

namespace DigicertIntegration.Repositories.IUserRepository
{
    public interface IUserRepository
    {
        Task<APIResult> ValidateUserToken(string token);
        Task<APIResult> GetCurrentUser(string token);
        Task<APIResult> AddUser(UserPostDto userPostDto, string lang);
        /// <summary>
        /// Every filter and paging value is nullable, so callers may omit any of them.
        /// </summary>
        Task<APIResult> AllUsers(string? text, string? status, int? limit, int? offset, string lang);
        Task<APIResult> UserInfoById(int? id, string lang);
        Task<APIResult> EditUser(int id, UserUpdateDto dto, string lang);
        Task<APIResult> ChangeUserRole(int id, AccesssRoles dto, string lang);
        Task<APIResult> DeleteUser(int id, string lang);
    }
}
