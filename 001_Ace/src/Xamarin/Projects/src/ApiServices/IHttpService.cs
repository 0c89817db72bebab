using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Ace.Api.Services
{
    public interface IHttpService
    {
        CookieContainer CookieContainer { get; }

        HttpClient HttpClient { get; }

        Task<Tuple<HttpStatusCode, T>> GetJson<T>(string url, CancellationToken token) where T : class;

        Task<HttpStatusCode> PostFormEncoded(string url, Dictionary<string, string> data, CancellationToken token);

        Task<Tuple<HttpStatusCode, TResult>> PostFormEncoded<TResult>(string url, Dictionary<string, string> data, CancellationToken token) where TResult : class;

        Task<HttpStatusCode?> PostData(string url, byte[] data, CancellationToken token);

        Task<HttpStatusCode?> PostData(string url, Stream stream, CancellationToken token);

        Task<HttpStatusCode?> PostJson(string url, object data, CancellationToken token);

        Task<Tuple<HttpStatusCode, TResult>> PostJson<TResult>(string url, object data, CancellationToken token) where TResult : class;

        Task<Tuple<HttpStatusCode, TResult>> PutJson<TResult>(string url, object data, CancellationToken token) where TResult : class;

        Task<HttpStatusCode> PutJson(string url, object data, CancellationToken token);

        Task<HttpStatusCode> Put(string url, string data, CancellationToken token);

        Task<bool> Delete(string url, CancellationToken token);
    }
}
