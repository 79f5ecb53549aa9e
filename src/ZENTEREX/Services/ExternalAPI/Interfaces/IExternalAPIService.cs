/*
 * Declares a generic outbound HTTP client: calls that take a method name and an endpoint with an
 * optional typed body, a form-data file upload and a file download, plus helpers that convert or
 * cast objects between types. Headers are passed as key-value pairs.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.ComponentModel.Design;

namespace ZENTEREX.Services.ExternalAPI.Interfaces
{
    public interface IExternalAPIService
    {
        Task<U> Convert<T, U>(T obj);
        bool TryCast<T>(object obj, out T result);
        Task<JsonResult> PostFormData<T>(string endpoint, string key, IFormFile file, List<KeyValuePair<string, string>> headers);
        Task<JsonResult> CallAsync<T, U>(string method, string endpoint, T content, List<KeyValuePair<string, string>> headers);
        Task<JsonResult> CallAsync<U>(string method, string endpoint, List<KeyValuePair<string, string>> headers);
        Task<JsonResult> CallAsync(string method, string endpoint, List<KeyValuePair<string, string>> headers);
        Task<JsonResult> CallAsync<T>(string method, string endpoint, T content, List<KeyValuePair<string, string>> headers);
        /// <summary>
        /// Returns raw bytes paired with a string, the same pair shape that
        /// IOrderRepository.DownloadCertificate returns.
        /// </summary>
        Task<KeyValuePair<byte[], string>> DownloadFileAsync(string method, string endpoint, List<KeyValuePair<string, string>> headers);
    }
}
