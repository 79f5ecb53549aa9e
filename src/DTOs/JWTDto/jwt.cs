/*
 * A plain pair of Key and Issuer strings with no behavior.
 */
namespace DigicertIntegration.DTOs.JWTDto;

public class jwt
{
    public string Key { get; set; }
    public string Issuer { get; set; }
}
