/*
 * Mutable payload of a report and a return-to-start-page flag.
 */
using Ace.Model;

namespace Ace.Payload.Report
{
	public class ReportPayload : Payload
	{
		public Model.Report Report { get; set; }

		public bool ReturnToStartPage { get; set; }
	}
}
