// Stand-in for ReactiveBluetooth.Android.Peripheral.PeripheralManager (and its GattServer.IServerCallback): the phone advertising itself.
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveBluetooth.Core;
using ReactiveBluetooth.Core.Central;
using ReactiveBluetooth.Core.Exceptions;
using ReactiveBluetooth.Core.Peripheral;
using ReactiveBluetooth.Simulation;

namespace ReactiveBluetooth.Android.Peripheral.GattServer
{
    public interface IServerCallback
    {
    }
}

namespace ReactiveBluetooth.Android.Peripheral
{
    public class PeripheralManager : IPeripheralManager
    {
        private readonly SimulatedWorld _world;

        public PeripheralManager(GattServer.IServerCallback serverCallback, IBluetoothAbstractFactory bluetoothAbstractFactory)
        {
            // Both arguments are ignored; the state comes from the shared simulated world.
            _world = SimulatedWorld.Current;
        }

        public IObservable<ManagerState> State()
        {
            return Observable.Return(_world.PeripheralState).Concat(Observable.Never<ManagerState>());
        }

        /// <summary>Advertises the options' services while subscribed; no simulated device listens to them.</summary>
        public IObservable<bool> Advertise(AdvertisingOptions advertisingOptions, IList<IService> services)
        {
            return Observable.Create<bool>(observer =>
            {
                if (_world.PeripheralState != ManagerState.PoweredOn)
                {
                    observer.OnError(_world.PeripheralState == ManagerState.Unsupported
                        ? new AdvertisingNotSupportedException()
                        : (Exception)new InvalidOperationException($"Bluetooth is {_world.PeripheralState}"));
                    return Disposable.Empty;
                }

                // Reports success at once but broadcasts nothing, so unsubscribing has nothing to
                // stop.
                observer.OnNext(true);
                return Disposable.Empty;
            });
        }
    }
}
