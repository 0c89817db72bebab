/*
 * Carries the base URL and optional message handler that HttpService reads in its constructor; a
 * null handler makes HttpService build its own cookie-aware handler.
 */
using System.Net.Http;

namespace Ace.Api.Services
{
    public class HttpServiceOption : IHttpServiceOption
    {
        public HttpServiceOption(string baseUrl, HttpMessageHandler httpMessageHandler)
        {
            BaseUrl = baseUrl;
            HttpMessageHandler = httpMessageHandler;
        }

        public HttpMessageHandler HttpMessageHandler { get; }

        public string BaseUrl { get; }
    }
}
