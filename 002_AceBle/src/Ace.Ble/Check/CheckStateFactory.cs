/*
 * Creates the scan and get-OCV states for the check context, giving both the same IBattByteService
 * instance passed in at construction.
 */
using System;
using System.Collections.Generic;
using Ace.Ble.Services;

namespace Ace.Ble.Check
{
    public class CheckStateFactory : ICheckStateFactory
    {
        private readonly IBattByteService _bluetoothService;

        public CheckStateFactory(IBattByteService bluetoothService)
        {
            _bluetoothService = bluetoothService;
        }

        public IState CreateScanState(TimeSpan duration, ICheckStateContext scanContext)
        {
            return new ScanState(duration, scanContext, _bluetoothService);
        }

        public IState CreateGetOcvState(List<ICheckDevice> devices, TimeSpan duration, ICheckStateContext scanContext)
        {
            return new GetOcvState(devices, duration, scanContext, _bluetoothService);
        }
    }
}
