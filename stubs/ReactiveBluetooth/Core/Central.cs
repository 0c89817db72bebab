// Stand-in for ReactiveBluetooth.Core.Central: the central manager, a remote device and its services.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ReactiveBluetooth.Core.Types;

namespace ReactiveBluetooth.Core.Central
{
    public interface ICentralManager
    {
        IObservable<ManagerState> State();
        IObservable<IDevice> ScanForDevices(IList<Guid> serviceGuids = null);
        IObservable<ConnectionState> Connect(IDevice device);
        Task Disconnect(IDevice device);
    }

    public interface IDevice
    {
        string Name { get; }
        Guid Uuid { get; }
        IObservable<ConnectionState> ConnectionState { get; }
        IObservable<int> Rssi { get; }
        Task<IList<IService>> DiscoverServices(CancellationToken cancellationToken);
        Task<byte[]> ReadValue(ICharacteristic characteristic, CancellationToken cancellationToken);
        Task<bool> WriteValue(ICharacteristic characteristic, byte[] value, WriteType writeType, CancellationToken cancellationToken);
        IObservable<byte[]> Notifications(ICharacteristic characteristic);
        Task<bool> StartNotifications(ICharacteristic characteristic, CancellationToken cancellationToken);
        Task StopNotifiations(ICharacteristic characteristic, CancellationToken cancellationToken);
        bool RequestConnectionPriority(ConnectionPriority priority);
    }

    public interface IService
    {
        Guid Uuid { get; }
        Task<IList<ICharacteristic>> DiscoverCharacteristics(CancellationToken cancellationToken);
    }
}
