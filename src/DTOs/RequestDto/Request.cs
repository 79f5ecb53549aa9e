/*
 * Models a request: its id, date and status, the order it concerns and the requester, of whom only
 * the email is kept.
 */
namespace DigicertIntegration.DTOs.RequestDto
{
    public class Request
    {
        public int id { get; set; }
        public DateTime date { get; set; }
        public string status { get; set; }
        public Order order { get; set; }
        public Requester requester { get; set; }
    }

    public class Requester
    {
        public string email { get; set; }
    }
}
