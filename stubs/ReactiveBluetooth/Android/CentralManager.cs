// Stand-in for ReactiveBluetooth.Android.Central.CentralManager: the phone's Bluetooth central, finding and connecting the simulated devices.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveBluetooth.Core;
using ReactiveBluetooth.Core.Central;
using ReactiveBluetooth.Core.Types;
using ReactiveBluetooth.Simulation;

namespace ReactiveBluetooth.Android.Central
{
    public class CentralManager : ICentralManager
    {
        private static readonly TimeSpan AdvertisingInterval = TimeSpan.FromMilliseconds(300);
        private readonly SimulatedWorld _world;

        public CentralManager()
        {
            _world = SimulatedWorld.Reload();
        }

        public IObservable<ManagerState> State()
        {
            // Emits the simulated state once and then nothing, so later power changes go
            // unreported.
            return Observable.Return(_world.CentralState).Concat(Observable.Never<ManagerState>());
        }

        /// <summary>Keeps reporting every advertising device (of the given services, if any) until unsubscribed.</summary>
        public IObservable<IDevice> ScanForDevices(IList<Guid> serviceGuids = null)
        {
            if (_world.CentralState != ManagerState.PoweredOn)
                return Observable.Throw<IDevice>(new InvalidOperationException($"Bluetooth is {_world.CentralState}"));

            var devices = _world.Devices
                .Where(d => serviceGuids == null || serviceGuids.Count == 0 || d.AdvertisedServices.Any(serviceGuids.Contains))
                .ToList();
            // Repeats every device matched at call time every 300 ms from the simulated world,
            // with no radio scan.
            return Observable.Timer(TimeSpan.Zero, AdvertisingInterval).SelectMany(_ => devices);
        }

        public IObservable<ConnectionState> Connect(IDevice device)
        {
            return Observable.Defer(() =>
            {
                if (_world.CentralState != ManagerState.PoweredOn)
                    return Observable.Return(ConnectionState.Disconnected);
                Simulated(device).Connect();
                return device.ConnectionState;
            });
        }

        public Task Disconnect(IDevice device)
        {
            Simulated(device).Disconnect();
            return Task.CompletedTask;
        }

        private static SimulatedDevice Simulated(IDevice device)
        {
            return device as SimulatedDevice ?? throw new ArgumentException("The device was not found by a scan", nameof(device));
        }
    }
}
