/*
 * Static HTTP helpers. Get and Post create an HttpClient per call, optionally over a caller's
 * handler, apply the given headers and return only the status code, plus the final request URI for
 * Get. PostBinary uploads a byte array through HttpWebRequest as a hand-built multipart/form-data
 * body and returns the response text with a success flag. An authorization header, in any casing,
 * is sent with the Bearer scheme; other headers pass through as given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using norvaLia.Net.Extensions;
using Newtonsoft.Json;

namespace norvaLia.Net
{
    public static class HttpRequest
    {
        public static async Task<HttpResponse> Get(string url, HttpMessageHandler messageHandler = null, IList<HeaderValue> headers = null)
        {
            // Passing false keeps the caller's handler undisposed when the client is disposed, so
            // the handler can be reused across calls. Without a handler, the client owns its
            // default one.
            using (var client = messageHandler == null ? new HttpClient() : new HttpClient(messageHandler, false))
            {
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        // The value must be the bare token: a header value abc is sent as
                        // Authorization: Bearer abc.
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

                var response = new HttpResponse();
                HttpResponseMessage httpResponse;

                try
                {
                    httpResponse = await client.GetAsync(url);
                }
                catch (Exception)
                {
                    // Any send failure, such as a DNS error or a timeout, is reported as
                    // BadRequest with no RequestUri, so this status does not prove that the server
                    // answered.
                    response.StatusCode = HttpStatusCode.BadRequest;
                    return response;
                }

                response.StatusCode = httpResponse.StatusCode;

                // RequestMessage holds the URI actually requested, which differs from url after
                // the handler follows redirects.
                if (httpResponse.RequestMessage != null)
                    response.RequestUri = httpResponse.RequestMessage.RequestUri;

                return response;
            }
        }


        public static async Task<HttpResponse> Post(string url, Object data, HttpMessageHandler messageHandler = null, IList<HeaderValue> headers = null)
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

                // Null data serializes to the JSON text null. Unlike Get, exceptions from
                // PostAsync are not caught and reach the caller, and the response body is never
                // read.
                var body = JsonConvert.SerializeObject(data);
                var response = await client.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json"));
                return new HttpResponse { StatusCode = response.StatusCode };
            }
        }

        public static async Task<BinaryPostResponse> PostBinary(string url, byte[] file, string contentType, Dictionary<string, string> additionalHeaders = null)
        {
            var result = new BinaryPostResponse();
            var json = string.Empty;

            // The boundary is a run of dashes plus the current tick count in lowercase hex; ticks
            // of 255 would give the suffix ff.
            var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            // The opening delimiter is CRLF, two dashes, the boundary and CRLF. The Content-Type
            // header names the boundary without the leading dashes.
            var boundarybytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");

            var request = (HttpWebRequest)WebRequest.Create(url);

            request.ContentType = "multipart/form-data; boundary=" + boundary;

            request.Method = "POST";

            if (additionalHeaders != null)
            {
                foreach (var kvp in additionalHeaders)
                {
                    if (kvp.Key.ToLower() == "authorization")
                    {
                        // Sets the header from AuthenticationHeaderValue's text, so a value abc
                        // becomes Bearer abc.
                        request.Headers[kvp.Key] = new AuthenticationHeaderValue("Bearer", kvp.Value).ToString();
                    }
                    else
                    {
                        request.Headers[kvp.Key] = kvp.Value;
                    }
                }
            }

            // Opening and writing the request stream happen outside the try, so failures here
            // reach the caller instead of setting Success to false.
            using (var requestStream = await request.GetRequestStreamAsync())
            {
                requestStream.Write(boundarybytes, 0, boundarybytes.Length);

                // The part headers name the form field file with a fixed filename and the caller's
                // content type, followed by a blank line before the raw bytes. The closing
                // delimiter then adds two trailing dashes after the boundary.
                var formitem = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n", "file", "avatar.jpg", contentType);
                var formitembytes = Encoding.UTF8.GetBytes(formitem);

                requestStream.Write(formitembytes, 0, formitembytes.Length);
                requestStream.Write(file, 0, file.Length);

                var endbytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
                requestStream.Write(endbytes, 0, endbytes.Length);
            }

            WebResponse response = null;
            try
            {
                response = await request.GetResponseAsync();
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    json = reader.ReadToEnd();
                }

                result.Response = json;
                result.Success = true;
            }
            catch
            {
                if (response != null)
                {
                    response = null;
                }

                // Any failure, including the WebException that HttpWebRequest raises for error
                // status codes, leaves Response null and Success false.
                result.Success = false;
            }
            finally
            {
                request = null;
            }


            return result;
        }

    }
}
