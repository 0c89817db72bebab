using System.Net;

namespace norvaLia.Net
{
    /// <summary>
    /// Base response interface for Http responses
    /// </summary>
    public interface IHttpResponse
    {
        /// <summary>
        /// Status code for the response
        /// </summary>
        HttpStatusCode StatusCode { get; set; }
    }
}
