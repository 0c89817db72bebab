/*
 * Tracks one discovered device during a check run: its IDevice, an OCV value, RSSI, refresh and
 * stale flags, connection attempts and the scan round it was seen in. Update takes another
 * instance of the same contract.
 */
using System;
using System.Threading.Tasks;
using ReactiveBluetooth.Core.Central;

namespace Ace.Ble.Check
{
    public interface ICheckDevice
    {
        IDevice Device { get; set; }
        double Ocv { get; set; }
        int Rssi { get; }
        bool Refreshing { get; set; }
        int ConnectionAttempts { get; }
        Guid Uuid { get; }
        string Name { get; }
        Task UpdateRssi();
        int ScanRound { get; set; }
        bool Stale { get; set; }
        Task Update(ICheckDevice device);
    }
}
