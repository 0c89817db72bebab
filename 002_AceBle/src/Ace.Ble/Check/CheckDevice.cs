/*
 * Tracks one discovered BLE device across scan rounds. It holds the latest IDevice handle, the
 * last OCV reading and the signal strength, plus the refresh, stale and scan-round values that the
 * check context sets.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveBluetooth.Core.Central;

namespace Ace.Ble.Check
{
    public class CheckDevice: ICheckDevice
    {
        public Guid Uuid { get; }
        public string Name { get; }
        public IDevice Device { get; set; }
        public double Ocv { get; set; }
        public int Rssi { get; private set; }
        public bool Refreshing { get; set; }
        public int ConnectionAttempts { get; }
        public bool Stale { get; set; }
        public int ScanRound { get; set; }


        public CheckDevice(IDevice device)
        {
            this.Device = device;
            this.Ocv = 0;
            this.Refreshing = false;
            this.ConnectionAttempts = 0;
            this.Uuid = device.Uuid;
            this.Name = device.Name;
        }

        public async Task UpdateRssi()
        {
            if (Device != null)
            {
                // Takes only the first RSSI value from the stream, or 0 if the stream completes
                // empty.
                Rssi = await Device.Rssi.Take(1).FirstOrDefaultAsync();
            }
        }

        public async Task Update(ICheckDevice device)
        {
            // Readings at or below 0.1 count as missing, so an incoming copy without OCV keeps the
            // stored value.
            if (device.Ocv > 0.1)
                Ocv = device.Ocv;
            Device = device.Device;
            
            await UpdateRssi();
        }

    }
}
