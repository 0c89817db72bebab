using System;
using System.Net;

namespace norvaLia.Net
{
    public class HttpResponse : IHttpResponse
    {
        /// <summary>
        /// Status code returned for the Http GET/POST
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// The URI that was posted to.  This can differ if redirects have occured.  This is needed for OAuth based clients that need to obtain the access token after a redirect occurs.
        /// </summary>
        public Uri RequestUri { get; set; }
    }
}
