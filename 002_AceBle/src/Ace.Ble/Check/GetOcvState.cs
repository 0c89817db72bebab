/*
 * Reads OCV from a fixed list of devices one at a time and publishes each device to the context
 * before and after its read. BaseState's timer also runs, so the state ends when the list is done
 * or when the timer fires. Disposal cancels the token, and the loop then stops after the current
 * device.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Linq;
using Ace.Ble.Common;
using Ace.Ble.Services;
using ReactiveBluetooth.Core.Central;

namespace Ace.Ble.Check
{
    public class GetOcvState : BaseState, IGetOcvState 
    {
        private readonly List<ICheckDevice> _devices;
        private readonly ICheckStateContext _scanContext;
        private readonly IBattByteService _bluetoothService;
        private bool _executing;
        private CancellationTokenSource _cancellationTokenSource;

        public GetOcvState(List<ICheckDevice> devices, TimeSpan duration, ICheckStateContext scanContext, IBattByteService bluetoothService) : base(duration, scanContext)
        {
            _devices = devices;
            _scanContext = scanContext;
            _bluetoothService = bluetoothService;
            _executing = false;
        }

        public override async Task Execute()
        {
            await base.Execute();
            // base.Execute arms the timer first, and the flag stops a repeated Execute from
            // starting a second read loop.
            if (_executing || Disposed) return;
            _executing = true;
            await GetOcvs();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cancellationTokenSource?.Cancel();
            }
            base.Dispose(disposing);
        }

        private async Task GetOcvs()
        {
            var devices = new Queue<ICheckDevice>(_devices);

            _cancellationTokenSource = new CancellationTokenSource();

            do
            {
                var device = devices.Dequeue();

                if (device == null) return;
                if (device.Device == null) continue;

                // The handle is detached and Refreshing is set before publishing, so observers see
                // the device as busy. A later scan sighting supplies a fresh handle through
                // CheckDevice.Update.
                var deviceDevice = device.Device;
                device.Device = null;
                device.Refreshing = true;
                _scanContext.UpdateDevice(device);

                // TryGetOcv turns any failure into 0.0, so the loop moves on to the next device.
                var ocv = await TryGetOcv(deviceDevice, _cancellationTokenSource.Token);

                device.Refreshing = false;
                // A result within 0.001 of zero counts as no reading, and the earlier Ocv stays.
                if (Math.Abs(ocv) > 0.001)
                {
                    device.Ocv = ocv;
                }

                _scanContext.UpdateDevice(device);

            } while (devices.Any() && !_cancellationTokenSource.IsCancellationRequested);

            // Skipped after cancellation, because in this class only Dispose cancels the token.
            if (!_cancellationTokenSource.IsCancellationRequested)
                ScanContext.StateComplete(this);
        }
        private async Task<double> TryGetOcv(IDevice device, CancellationToken token)
        {
            var ocv = 0.0;

            try
            {
                ocv = await GetOcv(device, token);
            }
            catch (InvalidOperationException)
            {

            }
            catch (Exception)
            {

            }
            return ocv;
        }

        private async Task<double> GetOcv(IDevice device, CancellationToken cancellationToken)
        {
            var result = await _bluetoothService.GetBattByteOcv(device, cancellationToken);
            if (!result.Success)
            {
                // Turns an unsuccessful service result into an exception that TryGetOcv catches
                // and maps to 0.0.
                throw new InvalidOperationException("Could not get ocv");
            }
            return result.Data;
        }
    }

}
