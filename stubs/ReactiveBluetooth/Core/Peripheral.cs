// Stand-in for ReactiveBluetooth.Core.Peripheral: the phone's own advertising.
using System;
using System.Collections.Generic;
using ReactiveBluetooth.Core.Central;

namespace ReactiveBluetooth.Core.Peripheral
{
    public interface IPeripheralManager
    {
        IObservable<ManagerState> State();
        IObservable<bool> Advertise(AdvertisingOptions advertisingOptions, IList<IService> services);
    }

    public interface IBluetoothAbstractFactory
    {
    }

    public enum AdvertiseMode
    {
        LowPower,
        Balanced,
        LowLatency
    }

    public enum AdvertiseTx
    {
        UltraLow,
        Low,
        Medium,
        High
    }

    public class AdvertisingOptions
    {
        public AdvertiseMode AdvertiseMode { get; set; }
        public AdvertiseTx AdvertiseTx { get; set; }
        public List<Guid> ServiceUuids { get; set; }
    }
}
