/*
 * Progress report for a gateway configuration: the step in progress and, where filled in, the
 * configured batt bytes.
 */
using System.Collections.Generic;

namespace Ace.Ble.Operation.Gateway
{
	public class GatewayConfigurationProgress
	{
		public enum Operation
		{
			Connect,
			ClearConfiguration,
			Discard,
			RemovingPrevious,
			AddingInstalled,
			GetStatus,
			Done,
			Waiting
		}

		public Operation CurrentOperation { get; set; }
		public List<string> ConfiguredBattBytes { get; set; }
	}
}
