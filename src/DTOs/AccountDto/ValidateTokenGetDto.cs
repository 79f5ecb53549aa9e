/*
 * Holds a status string, a boolean value and a code string.
 */
namespace DigicertIntegration.DTOs.AccountDto
{
    public class ValidateTokenGetDto
    {
        public string Status { get; set; }
        public bool Value { get; set; }
        public string Code { get; set; }
    }
}
