using System;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace Ace.Api.Services
{
	/// <summary>
	/// Sends HTTP requests to URLs given relative to a base URL. Methods with a type argument
	/// return the status code beside the deserialized body. The class constraint lets that body be
	/// null, so check it as well as the code. The untyped PostJson and both PostData overloads
	/// return a nullable status code. For PostData the contract is null on success and the status
	/// code on failure, the reverse of a plain status result, so testing only for HttpStatusCode.OK
	/// misreads it. PutJson and Put return a plain status code, and Delete returns only a bool. Put
	/// takes an already-built string, while the Json methods take an object to serialize.
	/// PostFormEncoded takes its fields as a string dictionary. The HttpClient and CookieContainer
	/// are exposed for callers that need the raw client or its cookies.
	/// </summary>
	public interface IHttpService
	{
		/// <summary>
		/// Gets the HttpClient object used to make requests.
		/// </summary>
		/// <value>The HttpClient object.</value>
		HttpClient HttpClient {get;}

		/// <summary>
		/// Gets the cookie container.
		/// </summary>
		/// <value>The cookie container.</value>
		CookieContainer CookieContainer {get;}

		/// <summary>
		/// Gets a Json object at the specified URL relative to the base URL.
		/// </summary>
		/// <returns>The Json response.</returns>
		/// <param name="url">URL.</param>
		/// <param name="token">Token.</param>
		/// <typeparam name="T">Type of Json object to return.</typeparam>
		Task<Tuple<HttpStatusCode, T>> GetJson<T>(string url, CancellationToken token)
			where T : class;

		/// <summary>
		/// Posts data to the specified URL relative to the base URL,
		/// returning a Json response.
		/// </summary>
		/// <returns>The Json response.</returns>
		/// <param name="url">URL.</param>
		/// <param name="data">Data.</param>
		/// <param name="token">Token.</param>
		/// <typeparam name="TResult">Type of Json object to return.</typeparam>
		Task<Tuple<HttpStatusCode, TResult>> PostJson<TResult>(string url, object data, CancellationToken token)
			where TResult : class;

		/// <summary>
		/// Posts data to the specified URL relative to the base URL
		/// and waits for a response.
		/// </summary>
		/// <returns>The response.</returns>
		/// <param name="url">URL.</param>
		/// <param name="data">Data.</param>
		/// <param name="token">Token.</param>
		Task<HttpStatusCode?> PostJson(string url, object data, CancellationToken token);

		/// <summary>
		/// PUT: Puts data to the specified URL relative to the base URL
		/// and waits for a response.
		/// </summary>
		/// <returns>The response.</returns>
		/// <param name="url">URL.</param>
		/// <param name="data">Data.</param>
		/// <param name="token">Token.</param>
		Task<HttpStatusCode> PutJson(string url, object data, CancellationToken token);

		/// <summary>
		/// PUT: Puts string data to the specified URL relative to the base URL
		/// and waits for a response.
		/// </summary>
		/// <returns>The response.</returns>
		/// <param name="url">URL.</param>
		/// <param name="data">Data string.</param>
		/// <param name="token">Token.</param>
		Task<HttpStatusCode> Put(string url, string data, CancellationToken token);

		/// <summary>
		/// PUTs data to the specified URL relative to the base URL,
		/// returning a Json response.
		/// </summary>
		/// <returns>The Json response.</returns>
		/// <param name="url">URL.</param>
		/// <param name="data">Data.</param>
		/// <param name="token">Token.</param>
		/// <typeparam name="TResult">Type of Json object to return.</typeparam>
		Task<Tuple<HttpStatusCode, TResult>> PutJson<TResult>(string url, object data, CancellationToken token)
			where TResult : class;

		/// <summary>
		/// DELETE: Deletes the relavite url received as a parameter.
		/// </summary>
		/// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
		/// <param name="url">URL.</param>
		/// <param name="token">Token.</param>
		Task<bool> Delete(string url, CancellationToken token);

		/// <summary>
		/// POST's form-encoded data at the specified URL relative to the base URL,
		/// and waits for a response.
		/// </summary>
		/// <returns>The HTTP status code.</returns>
		/// <param name="url">URL.</param>
		/// <param name="data">Data.</param>
		/// <param name="token">Token.</param>
		Task<HttpStatusCode> PostFormEncoded(string url, Dictionary<string, string> data, CancellationToken token);

		/// <summary>
		/// POST's form-encoded data at the specified URL relative to the base URL,
		/// expecting a Json response.
		/// </summary>
		/// <returns>The Json response.</returns>
		/// <param name="url">URL.</param>
		/// <param name="data">Data.</param>
		/// <param name="token">Token.</param>
		/// <typeparam name="TResult">Type of Json object to return.</typeparam>
		Task<Tuple<HttpStatusCode, TResult>> PostFormEncoded<TResult>(string url, Dictionary<string, string> data, CancellationToken token)
			where TResult : class;

		/// <summary>
		/// POST's byte data at the specified URL relative to the base URL,
		/// and waits for a response.
		/// </summary>
		/// <returns><value>null</value> if successful, the status code if failed.</returns>
		/// <param name="url">URL.</param>
		/// <param name="data">Data.</param>
		/// <param name="token">Token.</param>
		Task<HttpStatusCode?> PostData(string url, byte[] data, CancellationToken token);

		/// <summary>
		/// POST's a stream of data (uploads a file) at the specified URL relative
		/// to the base URL, and waits for a response.
		/// </summary>
		/// <param name="url">Url of the REST service.</param>
		/// <param name="stream">File as a stream.</param>
		/// <param name="token">Cancelletation token</param>
		/// <returns></returns>
		Task<HttpStatusCode?> PostData(string url, Stream stream, CancellationToken token);
	}
}
