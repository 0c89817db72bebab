/*
 * Event data carrying a list of BattByteStatus entries for one gateway status update.
 */
using System;
using System.Collections.Generic;
using Ace.Ble.Gateway;

namespace Ace.EventArguments
{
    public class GatewayStatusEventArgs : System.EventArgs
    {
        public GatewayStatusEventArgs(List<BattByteStatus> battBytes)
        {
            BattBytes = battBytes;
        }

        public List<BattByteStatus> BattBytes { get; }
    }
}
