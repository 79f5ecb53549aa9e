/*
 * Gives every endpoint one response shape: a caller makes an APIResult and calls SuccessMe or
 * FailMe, both of which set all five properties through Fill and return the same instance, so the
 * call can be returned directly.
 */
namespace DigicertIntegration.DTOs.CommonDto
{
    /// <summary>
    /// The body every endpoint returns: an id (-1 on failure), a message, the success flag, a code and the result.
    /// </summary>
    public class APIResult
    {
        public enum RESPONSE_CODE
        {
            OK,
            ERROR
        }

        public int Id { get; set; }
        public string Message { get; set; }
        public bool IsSuccess { get; set; }
        public RESPONSE_CODE Code { get; set; }
        public object Result { get; set; }

        /// <summary>
        /// SuccessMe and FailMe share one body; the outcome comes from the isSuccess and code
        /// arguments, not from which of the two methods is called.
        /// </summary>
        public APIResult SuccessMe(int id, string message, bool isSuccess, RESPONSE_CODE code, object result = null)
        {
            return Fill(id, message, isSuccess, code, result);
        }

        public APIResult FailMe(int id, string message, bool isSuccess, RESPONSE_CODE code, object result = null)
        {
            return Fill(id, message, isSuccess, code, result);
        }

        private APIResult Fill(int id, string message, bool isSuccess, RESPONSE_CODE code, object result)
        {
            Id = id;
            Message = message;
            IsSuccess = isSuccess;
            Code = code;
            Result = result;
            return this;
        }
    }
}
