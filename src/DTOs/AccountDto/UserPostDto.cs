/*
 * Request body for AddUser, made of nullable name, email and username strings plus a list of
 * AccesssRoles, each carrying one nullable role id.
 */
using System.ComponentModel.DataAnnotations;

namespace DigicertIntegration.DTOs.AccountDto
{
    public class UserPostDto
    {
        public string? first_name { get; set; }
        public string? last_name { get; set; }
        public string? email { get; set; }
        public string? username { get; set; }
        public List<AccesssRoles> Accesss_Roles { get; set; }
    }
    public class AccesssRoles
    {
        public int? Id { get; set; }
    }
}
