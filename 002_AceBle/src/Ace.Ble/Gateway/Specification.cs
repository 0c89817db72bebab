/*
 * Fixed Bluetooth identifiers for a terminal IO UART service: one service UUID plus receive,
 * transmit and two credits characteristic UUIDs.
 */
using ReactiveBluetooth.Core.Extensions;
using System;

namespace Ace.Ble.Gateway
{
    public static class Specification
	{
		/// <summary>
		/// The short "FEFB" form becomes a full Guid through the library's ToGuid extension.
		/// </summary>
		public static readonly Guid TioServiceUuid = "FEFB".ToGuid();
		public static readonly Guid TioUartRxUuid = Guid.Parse("00000001-0000-1000-8000-008025000000");
		public static readonly Guid TioUartTxUuid = Guid.Parse("00000002-0000-1000-8000-008025000000");
		public static readonly Guid TioUartRxCreditsUuid = Guid.Parse("00000003-0000-1000-8000-008025000000");
		public static readonly Guid TioUartTxCreditsUuid = Guid.Parse("00000004-0000-1000-8000-008025000000");
	}
}
