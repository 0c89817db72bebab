/*
 * Mutable payload holding a single MAC address, set after construction.
 */
namespace Ace.Payload.Check
{
	public class BatteryDataPayload : Payload
	{
		public string MacAddress { get; set; }
	}
}
