/*
 * Carries a single integer Id.
 */
namespace DigicertIntegration.DTOs.CommonDto
{
    public class DigiResDto
    {
        public int Id { get; set; }
    }
}
