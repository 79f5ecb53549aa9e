/*
 * Carries a single notification email address.
 */
namespace DigicertIntegration.DTOs.ReportDto
{
    public class NotificationEmails
    {
        public string email { get; set; }
    }
}
