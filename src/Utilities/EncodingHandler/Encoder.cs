using System.Text;

namespace DigicertIntegration.Utilities.EncodingHandler
{
    public static class Encoder
    {
        /// <summary>
        /// The Base64 of the UTF-8 text, as HTTP Basic authentication sends "Key:Secret".
        /// </summary>
        public static string encoding(string text)
        {
            return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
