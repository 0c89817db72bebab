/*
 * Scans for BattByte devices while BaseState's timer runs, and starts advertising through the
 * service at the same time. Each discovery is wrapped in a new CheckDevice and passed to the
 * context, which merges it by Uuid; scan errors also go to the context. Disposing unsubscribes
 * both streams before the base timer is cancelled.
 */
using System;
using System.Threading.Tasks;
using Ace.Ble.Services;
using ReactiveBluetooth.Core.Central;

namespace Ace.Ble.Check
{
    public class ScanState : BaseState, IScanState
    {
        private readonly IBattByteService _bluetoothService;
        private IDisposable _findDisposable;
        private IDisposable _advertiseDisposable;

        public ScanState(TimeSpan duration, ICheckStateContext scanContext, IBattByteService bluetoothService) : base(duration, scanContext)
        {
            _bluetoothService = bluetoothService;
        }

        public override async Task Execute()
        {
            await base.Execute();
            if (Disposed) return;

            // Each subscription is made once, so a repeated Execute leaves the existing ones
            // running.
            if (_advertiseDisposable == null)
            {
                _advertiseDisposable = _bluetoothService.StartAdvertising().Subscribe();
            }

            if (_findDisposable == null)
            {
                _findDisposable = _bluetoothService.FindBattBytes().Subscribe(DeviceDiscovered, OnError);
            }
        }

        private void OnError(Exception exception)
        {
            ScanContext.Error(exception);
        }

        private void DeviceDiscovered(IDevice device)
        {
            // A fresh CheckDevice starts with Ocv 0, so the context's merge keeps the stored OCV
            // and takes only the new handle and RSSI.
            ScanContext.UpdateDevice(new CheckDevice(device));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _advertiseDisposable?.Dispose();
                _advertiseDisposable = null;

                _findDisposable?.Dispose();
                _findDisposable = null;
            }
            base.Dispose(disposing);
        }
    }
}
