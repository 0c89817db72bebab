/*
 * Task wrappers that run WebRequest's blocking GetResponse and GetRequestStream on a thread-pool
 * task. Awaiting callers are not blocked, but a pool thread is, and exceptions surface when the
 * task is awaited.
 */
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace norvaLia.Net.Extensions
{
    public static class WebRequestExtensions
    {
        public static Task<WebResponse> GetResponseAsync(this WebRequest request)
        {
            return Task.Factory.StartNew(() =>
            {
                return request.GetResponse();
            });
        }

        public static Task<Stream> GetRequestStreamAsync(this WebRequest request)
        {
            return Task.Factory.StartNew(() =>
            {
                return request.GetRequestStream();
            });
        }
    }
}
