/*
 * Every HTTP call goes through SendAsync, which builds one request with the method, optional body
 * and headers. Except for DownloadFileAsync, the call then goes through ToResult, which buffers
 * the body as text, passes it to a reader and wraps the outcome with the response status. The
 * CallAsync overloads differ only in whether they send a JSON body and in whether they read the
 * reply as a type or through ParseOrText. Convert and TryCast send nothing.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Text;
using ZENTEREX.Services.ExternalAPI.Interfaces;

namespace ZENTEREX.Services.ExternalAPI
{
    /// <summary>
    /// Sends the repositories' calls over HTTP. A non-success status comes back as the JsonResult's
    /// StatusCode with the body as its Value; only a transport failure throws.
    /// </summary>
    public class ExternalAPIService : IExternalAPIService
    {
        private readonly HttpClient _httpClient;

        public ExternalAPIService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// Copies obj into U by a JSON round trip, so properties pair up by name and unmatched ones
        /// are dropped; the work is synchronous despite the Task.
        /// </summary>
        public Task<U> Convert<T, U>(T obj)
        {
            return Task.FromResult(JsonConvert.DeserializeObject<U>(JsonConvert.SerializeObject(obj)));
        }

        public bool TryCast<T>(object obj, out T result)
        {
            // A null obj fails the is test, so it gives false with default(T).
            if (obj is T)
            {
                result = (T)obj;
                return true;
            }
            result = default(T);
            return false;
        }

        public async Task<JsonResult> PostFormData<T>(string endpoint, string key, IFormFile file, List<KeyValuePair<string, string>> headers)
        {
            // Disposing the form at the end also disposes the file content added to it.
            using var form = new MultipartFormDataContent();
            var fileContent = new StreamContent(file.OpenReadStream());
            fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse(file.ContentType ?? "application/octet-stream");
            form.Add(fileContent, key, file.FileName);
            using var response = await SendAsync("POST", endpoint, form, headers);
            return await ToResult(response, body => JsonConvert.DeserializeObject<T>(body));
        }

        public async Task<JsonResult> CallAsync<T, U>(string method, string endpoint, T content, List<KeyValuePair<string, string>> headers)
        {
            using var response = await SendAsync(method, endpoint, JsonBody(content), headers);
            return await ToResult(response, body => JsonConvert.DeserializeObject<U>(body));
        }

        public async Task<JsonResult> CallAsync<U>(string method, string endpoint, List<KeyValuePair<string, string>> headers)
        {
            using var response = await SendAsync(method, endpoint, null, headers);
            return await ToResult(response, body => JsonConvert.DeserializeObject<U>(body));
        }

        public async Task<JsonResult> CallAsync(string method, string endpoint, List<KeyValuePair<string, string>> headers)
        {
            using var response = await SendAsync(method, endpoint, null, headers);
            return await ToResult(response, ParseOrText);
        }

        public async Task<JsonResult> CallAsync<T>(string method, string endpoint, T content, List<KeyValuePair<string, string>> headers)
        {
            using var response = await SendAsync(method, endpoint, JsonBody(content), headers);
            return await ToResult(response, ParseOrText);
        }

        public async Task<KeyValuePair<byte[], string>> DownloadFileAsync(string method, string endpoint, List<KeyValuePair<string, string>> headers)
        {
            using var response = await SendAsync(method, endpoint, null, headers);
            // The bytes come back whatever the status code, labelled with the response's content
            // type or application/octet-stream.
            var bytes = await response.Content.ReadAsByteArrayAsync();
            var contentType = response.Content.Headers.ContentType?.ToString() ?? "application/octet-stream";
            return new KeyValuePair<byte[], string>(bytes, contentType);
        }

        private static HttpContent JsonBody<T>(T content)
        {
            return new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
        }

        private async Task<HttpResponseMessage> SendAsync(string method, string endpoint, HttpContent content, List<KeyValuePair<string, string>> headers)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), endpoint) { Content = content };
            // A null list sends no extra headers. Content headers such as Content-Type cannot be
            // added to request.Headers, so TryAddWithoutValidation returns false and they are
            // dropped silently.
            foreach (var header in headers ?? new List<KeyValuePair<string, string>>())
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return await _httpClient.SendAsync(request);
        }

        private static async Task<JsonResult> ToResult(HttpResponseMessage response, Func<string, object> read)
        {
            var body = await response.Content.ReadAsStringAsync();
            // A blank body gives a null Value without calling read, so a 204 never reaches the
            // deserializer; a read that throws propagates to the caller.
            return new JsonResult(string.IsNullOrWhiteSpace(body) ? null : read(body))
            {
                StatusCode = (int)response.StatusCode
            };
        }

        private static object ParseOrText(string body)
        {
            try
            {
                // A body such as {"a":1} becomes a JObject; plain text, such as an HTML error
                // page, throws JsonReaderException and comes back as the string.
                return JToken.Parse(body);
            }
            catch (JsonReaderException)
            {
                return body;
            }
        }
    }
}
