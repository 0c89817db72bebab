/*
 * Read-only settings that pair a base URL string with an HttpMessageHandler instance.
 */
using System.Net.Http;

namespace Ace.Api.Services
{
	public interface IHttpServiceOption
	{
		string BaseUrl { get; }

		HttpMessageHandler HttpMessageHandler { get; }
	}
}
