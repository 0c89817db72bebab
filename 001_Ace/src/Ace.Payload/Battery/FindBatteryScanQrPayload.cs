/*
 * Mutable payload holding only a MAC address, set after construction.
 */
namespace Ace.Payload.Battery
{
	public class FindBatteryScanQrPayload : Payload
	{
		public string MacAddress { get; set; }
	}
}
