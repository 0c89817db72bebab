/*
 * Static JSON helpers built on a per-call HttpClient. Each method applies the given headers, sends
 * the request, copies the status code into a JsonResponse<T>, and deserializes the body into Data
 * only when the status is 200 OK. Get and Post turn send exceptions into a BadRequest status,
 * while Delete lets them propagate. The untyped Get and Post overloads fix T to object and use the
 * default handler.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace norvaLia.Net
{
    public static class JsonRequest
    {
        public static async Task<JsonResponse<T>> Get<T>(string url, HttpMessageHandler messageHandler = null, IList<HeaderValue> headers = null)
        {
            // Passing false keeps a caller-supplied handler alive after the client is disposed, so
            // it can be shared between calls.
            using (var client = messageHandler == null ? new HttpClient() : new HttpClient(messageHandler, false))
            {
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        // Any casing of authorization becomes a Bearer header that wraps the
                        // value, so pass the bare token. Other headers go to
                        // DefaultRequestHeaders.Add unchanged.
                        if (header.Key.ToLower() == "authorization")
                        {
                            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", header.Value);
                        }
                        else
                        {
                            client.DefaultRequestHeaders.Add(header.Key, header.Value);
                        }
                    }
                }

                var response = new JsonResponse<T>();
                HttpResponseMessage httpResponse;

                try
                {
                    httpResponse = await client.GetAsync(url);
                }
                catch (Exception)
                {
                    // A failed send, such as an unreachable host, comes back as BadRequest with
                    // Data left at default(T).
                    response.StatusCode = HttpStatusCode.BadRequest;
                    return response;
                }

                response.StatusCode = httpResponse.StatusCode;

                // Only 200 triggers deserialization. A 201 or 204 reply keeps Data at default(T)
                // even when it carries a body.
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    // The body is read in full and lies outside the try, so text that is not valid
                    // JSON for T makes DeserializeObject throw out of the method.
                    response.Data = JsonConvert.DeserializeObject<T>(await httpResponse.Content.ReadAsStringAsync());
                }

                return response;
            }
        }


        public static Task<JsonResponse<object>> Get(string url, IList<HeaderValue> headers = null)
        {
            // With T as object, Json.NET yields a JObject, a JArray or a plain value for Data.
            return Get<object>(url, null, headers);
        }

        public static async Task<JsonResponse<T>> Post<T>(string url, Object data, HttpMessageHandler messageHandler = null, IList<HeaderValue> headers = null)
        {
            using (var client = messageHandler == null ? new HttpClient() : new HttpClient(messageHandler, false))
            {
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        if (header.Key.ToLower() == "authorization")
                        {
                            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", header.Value);
                        }
                        else
                        {
                            client.DefaultRequestHeaders.Add(header.Key, header.Value);
                        }
                    }
                }

                // Null data sends an empty body rather than the JSON text null, still labelled
                // application/json.
                var body = data != null ? JsonConvert.SerializeObject(data) : "";

                var response = new JsonResponse<T>();
                HttpResponseMessage httpResponse;

                try
                {
                    httpResponse = await client.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json"));
                }
                catch (Exception)
                {
                    response.StatusCode = HttpStatusCode.BadRequest;
                    return response;
                }

                response.StatusCode = httpResponse.StatusCode;

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    response.Data = JsonConvert.DeserializeObject<T>(await httpResponse.Content.ReadAsStringAsync());
                }

                return response;
            }
        }

        public static async Task<JsonResponse<T>> Delete<T>(string url, HttpMessageHandler messageHandler = null, IList<HeaderValue> headers = null)
        {
            using (var client = messageHandler == null ? new HttpClient() : new HttpClient(messageHandler, false))
            {
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        if (header.Key.ToLower() == "authorization")
                        {
                            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", header.Value);
                        }
                        else
                        {
                            client.DefaultRequestHeaders.Add(header.Key, header.Value);
                        }
                    }
                }

                // There is no try block here, so send failures throw to the caller instead of
                // becoming BadRequest.
                var response = await client.DeleteAsync(url);

                var jsonResponse = new JsonResponse<T> {StatusCode = response.StatusCode};

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The same 200-only rule as Get and Post applies: other statuses leave Data at
                    // default(T).
                    jsonResponse.Data = JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                }

                return jsonResponse;
            }
        }

        public static Task<JsonResponse<object>> Post(string url, Object data, IList<HeaderValue> headers = null)
        {
            // Untyped wrapper that passes no handler, so the HttpClient uses its own default
            // handler.
            return Post<object>(url, data, null, headers);
        }
    }
}
