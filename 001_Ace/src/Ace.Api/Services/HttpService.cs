/*
 * Wraps one HttpClient bound to a base URL and sends JSON, form-encoded and multipart requests.
 * Public methods build the content and pass it to the private PutData, PostData or PostJsonData
 * helpers, which return a null response on any exception. HandleResponse then decodes the JSON.
 * HttpStatusCode.Unused marks "no response or cancelled", and typed calls pair that code with a
 * body that is null on any failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Ace.Api.Services
{
    public sealed class HttpService : IHttpService
    {
        /// <summary>
        /// With no handler supplied, the service builds its own handler around a fresh
        /// CookieContainer, so cookies the server sets go out on later calls. With a custom
        /// handler, CookieContainer stays null and cookies are left to that handler.
        /// </summary>
        public HttpService(IHttpServiceOption options)
        {
            if (options.HttpMessageHandler == null) {

                CookieContainer = new CookieContainer();

                var httpHandler = new HttpClientHandler {CookieContainer = CookieContainer};

                HttpClient = new HttpClient(httpHandler);
            }
            else {
                HttpClient = new HttpClient(options.HttpMessageHandler);
            }

            // new Uri throws for a null or relative BaseUrl, so a bad option fails at
            // construction. Endpoint paths that start with "/" resolve against the host root and
            // replace any path in the base.
            var baseUri = new Uri(options.BaseUrl);

            HttpClient.BaseAddress = baseUri;
            // Every request declares that it accepts JSON, which is the format HandleResponse
            // decodes.
            HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        public CookieContainer CookieContainer { get; }

        public HttpClient HttpClient { get; }

        /// <summary>
        /// Returns (Unused, null) when GetAsync throws, cancellation included, or when the token is
        /// cancelled after the reply arrives. Otherwise it returns the real status with the decoded
        /// body, which is null for non-success codes or JSON that will not parse.
        /// </summary>
        public async Task<Tuple<HttpStatusCode, T>> GetJson<T>(string url, CancellationToken token) where T : class
        {
            HttpResponseMessage response;

            try {
                response = await HttpClient.GetAsync(url, token).ConfigureAwait(false);
            }
            catch (Exception) {
                return new Tuple<HttpStatusCode, T>(HttpStatusCode.Unused, null);
            }

            if (token.IsCancellationRequested) {
                return new Tuple<HttpStatusCode, T>(HttpStatusCode.Unused, null);
            }

            var result = await HandleResponse<T>(response).ConfigureAwait(false);

            return new Tuple<HttpStatusCode, T>(response.StatusCode, result);
        }

        /// <summary>
        /// Only the status matters here; a null response from the helper, which covers exceptions
        /// and cancellation, becomes Unused.
        /// </summary>
        public async Task<HttpStatusCode> PostFormEncoded(string url, Dictionary<string, string> data, CancellationToken token)
        {
            var content = new FormUrlEncodedContent(data);

            var response = await PostData(url, content, token);

            return response?.StatusCode ?? HttpStatusCode.Unused;
        }

        /// <summary>
        /// Works like the untyped form but also decodes the body. The token check after the send
        /// makes a late cancellation report Unused even when the server replied.
        /// </summary>
        public async Task<Tuple<HttpStatusCode, TResult>> PostFormEncoded<TResult>(string url, Dictionary<string, string> data, CancellationToken token) where TResult : class
        {
            var content = new FormUrlEncodedContent(data);

            var response = await PostData(url, content, token).ConfigureAwait(false);

            if (token.IsCancellationRequested) {
                return new Tuple<HttpStatusCode, TResult>(HttpStatusCode.Unused, null);
            }

            var result = await HandleResponse<TResult>(response).ConfigureAwait(false);

            return new Tuple<HttpStatusCode, TResult>(response?.StatusCode ?? HttpStatusCode.Unused, result);
        }

        /// <summary>
        /// Sends the bytes as one multipart part named body, with a JPEG content type and a fixed
        /// file name. Only WebException is caught, and its status is returned when it carries an
        /// HttpWebResponse. Other exceptions, cancellation among them, reach the caller, and the
        /// result is null when no response exists.
        /// </summary>
        public async Task<HttpStatusCode?> PostData(string url, byte[] data, CancellationToken token)
        {
            var content = new MultipartFormDataContent();

            var dataContent = new ByteArrayContent(data);
            dataContent.Headers.Add("Content-Disposition", "form-data; name=\"body\"; filename = \"image.jpg\"");
            dataContent.Headers.ContentType = MediaTypeHeaderValue.Parse("image/jpg");

            content.Add(dataContent);

            HttpResponseMessage response = null;

            try {
                response = await HttpClient.PostAsync(url, content, token);
            }
            catch (WebException exception) {
                var httpWebResponse = (HttpWebResponse) exception.Response;
                if (httpWebResponse != null) {
                    return httpWebResponse.StatusCode;
                }
            }

            if (response != null) {
                var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }

            return response?.StatusCode;
        }

        /// <summary>
        /// Stream form of the upload, with no file name on the part. The stream is read while the
        /// request is sent, so it must be positioned at the data and stay open until the task
        /// completes.
        /// </summary>
        public async Task<HttpStatusCode?> PostData(string url, Stream stream, CancellationToken token)
        {
            var content = new MultipartFormDataContent();

            var dataContent = new StreamContent(stream);
            dataContent.Headers.Add("Content-Disposition", "form-data; name=\"body\"");
            dataContent.Headers.ContentType = MediaTypeHeaderValue.Parse("image/jpg");

            content.Add(dataContent);

            HttpResponseMessage response = null;

            try {
                response = await HttpClient.PostAsync(url, content, token);
            }
            catch (WebException exception) {
                var httpWebResponse = (HttpWebResponse)exception.Response;
                if (httpWebResponse != null) {
                    return httpWebResponse.StatusCode;
                }
            }

            if (response != null) {
                var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }

            return response?.StatusCode;
        }

        /// <summary>
        /// Json.NET with default settings serializes the body, so property names go out as declared
        /// on the object.
        /// </summary>
        public async Task<HttpStatusCode?> PostJson(string url, object data, CancellationToken token)
        {
            var serializedData = JsonConvert.SerializeObject(data);

            var response = await PostJsonData(url, serializedData, token);

            return response?.StatusCode ?? HttpStatusCode.Unused;
        }

        public async Task<Tuple<HttpStatusCode, TResult>> PostJson<TResult>(string url, object data, CancellationToken token) where TResult : class
        {
            var serializedData = JsonConvert.SerializeObject(data);

            var response = await PostJsonData(url, serializedData, token).ConfigureAwait(false);

            if (token.IsCancellationRequested) {
                return new Tuple<HttpStatusCode, TResult>(HttpStatusCode.Unused, null);
            }

            var result = await HandleResponse<TResult>(response).ConfigureAwait(false);

            return new Tuple<HttpStatusCode, TResult>(response?.StatusCode ?? HttpStatusCode.Unused, result);
        }

        /// <summary>
        /// Mirrors PostJson&lt;TResult&gt; but uses PUT through PutData.
        /// </summary>
        public async Task<Tuple<HttpStatusCode, TResult>> PutJson<TResult>(string url, object data, CancellationToken token) where TResult : class
        {
            var serializedData = JsonConvert.SerializeObject(data);

            var response = await PutData(url, serializedData, token).ConfigureAwait(false);

            if (token.IsCancellationRequested) {
                return new Tuple<HttpStatusCode, TResult>(HttpStatusCode.Unused, null);
            }

            var result = await HandleResponse<TResult>(response).ConfigureAwait(false);

            return new Tuple<HttpStatusCode, TResult>(response?.StatusCode ?? HttpStatusCode.Unused, result);
        }

        /// <summary>
        /// Status-only PUT in which failures and cancellation both give Unused.
        /// </summary>
        public async Task<HttpStatusCode> PutJson(string url, object data, CancellationToken token)
        {
            var serializedData = JsonConvert.SerializeObject(data);

            var response = await PutData(url, serializedData, token);

            if (token.IsCancellationRequested) {
                return HttpStatusCode.Unused;
            }

            return response?.StatusCode ?? HttpStatusCode.Unused;
        }

        /// <summary>
        /// Sends data unchanged as the JSON body, for callers that already hold serialized text.
        /// </summary>
        public async Task<HttpStatusCode> Put(string url, string data, CancellationToken token)
        {
            var response = await PutData(url, data, token);

            if (token.IsCancellationRequested) {
                return HttpStatusCode.Unused;
            }

            return response?.StatusCode ?? HttpStatusCode.Unused;
        }

        /// <summary>
        /// Decodes only a present, successful response that has content. A non-success status,
        /// missing content or a Json.NET failure all yield null, so the status code is the only way
        /// to tell an empty result from a failed one.
        /// </summary>
        private static async Task<TResult> HandleResponse<TResult>(HttpResponseMessage response) where TResult : class
        {
            TResult result = null;
            if (response == null) {
                return null;
            }

            if (!response.IsSuccessStatusCode) {
                return null;
            }

            if (response.Content == null) {
                return null;
            }

            var contentString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            try {
                result = JsonConvert.DeserializeObject<TResult>(contentString);
            }
            catch (Exception) {
            }

            return result;
        }

        /// <summary>
        /// Returns true only for a success status. It catches nothing, so network errors and
        /// cancellation reach the caller as exceptions.
        /// </summary>
        public async Task<bool> Delete(string url, CancellationToken token)
        {
            var httpResponse = await HttpClient.DeleteAsync(url, token);

            if (!httpResponse.IsSuccessStatusCode) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shared PUT sender: it swallows any exception, cancellation included, and returns a null
        /// response, which callers map to Unused.
        /// </summary>
        private async Task<HttpResponseMessage> PutData(string url, string data, CancellationToken token)
        {
            var content = new StringContent(data, Encoding.UTF8, "application/json");

            HttpResponseMessage response = null;

            try {
                response = await HttpClient.PutAsync(url, content, token).ConfigureAwait(false);
            }
            catch (Exception) {
            }

            return response;
        }

        /// <summary>
        /// Form-encoded POST helper with the same null-on-exception contract as PutData; the
        /// content type selects it over the public PostData overloads.
        /// </summary>
        private async Task<HttpResponseMessage> PostData(string url, FormUrlEncodedContent content, CancellationToken token)
        {
            HttpResponseMessage response = null;

            try {
                response = await HttpClient.PostAsync(url, content, token).ConfigureAwait(false);
            }
            catch (Exception) {
            }

            return response;
        }

        /// <summary>
        /// JSON POST helper with the same null-on-exception contract.
        /// </summary>
        private async Task<HttpResponseMessage> PostJsonData(string url, string data, CancellationToken token)
        {
            var content = new StringContent(data, Encoding.UTF8, "application/json");

            HttpResponseMessage response = null;

            try {
                response = await HttpClient.PostAsync(url, content, token).ConfigureAwait(false);
            }
            catch (Exception) {
            }

            return response;
        }
    }
}
