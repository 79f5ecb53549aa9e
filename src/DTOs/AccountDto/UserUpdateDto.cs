/*
 * Request body for EditUser, where every field is a nullable string so a client may send any
 * subset of them.
 */
using System.ComponentModel.DataAnnotations;

namespace DigicertIntegration.DTOs.AccountDto
{
    public class UserUpdateDto
    {
        public string? first_name { get; set; }
        public string? last_name { get; set; }
        public string? email { get; set; }
        public string? username { get; set; }
        public string? job_title { get; set; }
        public string? telephone { get; set; }
    }
}
