/*
 * Immutable pair of a serial number and an auth code, used as a report request.
 */
using Ace.Model;

namespace Ace.Payload.Replace
{
	public class GetReportPayload : Payload
	{
		public GetReportPayload (string serialNumber, string authCode)
		{
			SerialNumber = serialNumber;
			AuthCode = authCode;
		}

		public string SerialNumber { get; }

		public string AuthCode { get; }
	}
}
