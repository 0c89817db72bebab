/*
 * Immutable result wrapping the single site for a report request.
 */
using Ace.Model;

namespace Ace.Payload.Replace
{
	public class GetReportResultPayload : Payload
	{
		public GetReportResultPayload (Site site)
		{
			Site = site;
		}

		public Site Site { get; }
	}
}
