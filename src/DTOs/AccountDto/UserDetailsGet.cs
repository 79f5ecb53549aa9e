/*
 * Shapes a user-details payload: a wrapper holding one UserInfo, a Cap_Key string and a list of
 * role strings, with every UserInfo field kept as a string.
 */
namespace DigicertIntegration.DTOs.AccountDto
{
    public class UserDetailsGetDto
    {
        public UserInfo Data { get; set; }
        public string Cap_Key { get; set; }
        public List<string> Roles { get; set; }
    }
    public class UserInfo
    {
        public string ID { get; set; }
        public string Display_Name { get; set; }
        public string User_Email { get; set; }
        public string User_Registered { get; set; }
    }
}
