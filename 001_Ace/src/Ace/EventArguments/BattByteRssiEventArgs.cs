/*
 * Internal event data pairing a device Guid with one RSSI reading.
 */
using System;

namespace Ace.EventArguments
{
    class BattByteRssiEventArgs : System.EventArgs
    {
        public BattByteRssiEventArgs(Guid id, int rssi)
        {
            this.Id = id;
            this.Rssi = rssi;
        }

        public Guid Id { get; private set; }

        public int Rssi { get; private set; }
    }
}
