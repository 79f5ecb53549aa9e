/*
 * Error payload shapes: each holds a list of code and message pairs, and ErrorsDto also carries an
 * integer id.
 */
using System.Collections.Generic;

namespace DigicertIntegration.DTOs
{
    public class ErrorsDto
    {
        public List<ErrorBody> errors { get; set; }
        public int id { get; set; }
    }

    public class ErrorStandardDto
    {
        public List<ErrorBody> errors { get; set; }
    }

    public class ErrorBody
    {
        public string code { get; set; }
        public string message { get; set; }
    }
}
