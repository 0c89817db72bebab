/*
 * Read-only version and build strings; each implementer decides their format.
 */
using System;

namespace Ace.Api.Services
{
	public interface IAppInfo
	{
		string Version { get; }
		string Build { get; }
	}
}
