// Stand-in for a remote Bluetooth LE device (GATT server): connection, services, reads, writes and notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using ReactiveBluetooth.Core;
using ReactiveBluetooth.Core.Central;
using ReactiveBluetooth.Core.Types;
using State = ReactiveBluetooth.Core.Types.ConnectionState;

namespace ReactiveBluetooth.Simulation
{
    public abstract class SimulatedDevice : IDevice
    {
        private readonly BehaviorSubject<State> _connectionState = new BehaviorSubject<State>(State.Disconnected);
        private readonly Dictionary<Guid, Subject<byte[]>> _notifications = new Dictionary<Guid, Subject<byte[]>>();
        private readonly HashSet<Guid> _notifying = new HashSet<Guid>();
        private readonly object _lock = new object();
        private Task _notificationQueue = Task.CompletedTask;

        protected SimulatedDevice(string macAddress, string name, int rssi, params Guid[] advertisedServices)
        {
            MacAddress = SimulatedWorld.NormalizeMac(macAddress);
            Name = name;
            RssiValue = rssi;
            AdvertisedServices = advertisedServices;
        }

        public string MacAddress { get; }
        public string Name { get; }
        public Guid Uuid { get; } = Guid.NewGuid();
        public IReadOnlyList<Guid> AdvertisedServices { get; }
        public int RssiValue { get; }
        public bool IsConnected => _connectionState.Value == State.Connected;

        /// <summary>The GATT table: each service with its characteristics.</summary>
        protected abstract IList<IService> Services { get; }

        /// <summary>The characteristics that can notify.</summary>
        protected abstract IEnumerable<Guid> NotifyingCharacteristics { get; }

        public IObservable<State> ConnectionState => _connectionState.AsObservable();

        /// <summary>
        /// A fixed reading: the observable yields the RSSI given to the constructor once and
        /// completes. On a real link the signal strength varies from one read to the next.
        /// </summary>
        public IObservable<int> Rssi => Observable.Return(RssiValue);

        internal void Connect()
        {
            lock (_lock)
            {
                if (IsConnected) return;
                OnConnected();
            }
            _connectionState.OnNext(State.Connected);
        }

        internal void Disconnect()
        {
            lock (_lock)
            {
                if (!IsConnected) return;
                _notifying.Clear();
            }
            _connectionState.OnNext(State.Disconnected);
        }

        /// <summary>A new link: forget what belonged to the previous one.</summary>
        protected abstract void OnConnected();

        protected abstract byte[] Read(Guid characteristic);

        protected abstract bool Write(Guid characteristic, byte[] value);

        /// <summary>Called once the central enabled notifications of a characteristic.</summary>
        protected virtual void NotificationsStarted(Guid characteristic)
        {
        }

        public async Task<IList<IService>> DiscoverServices(CancellationToken cancellationToken)
        {
            EnsureConnected(cancellationToken);
            return Services;
        }

        public async Task<byte[]> ReadValue(ICharacteristic characteristic, CancellationToken cancellationToken)
        {
            EnsureConnected(cancellationToken);
            lock (_lock) return Read(characteristic.Uuid);
        }

        /// <summary>
        /// The write type is ignored. A write without response still goes through Write under the
        /// lock and reports its result, although on a real BLE link such a write gets no
        /// confirmation from the peripheral.
        /// </summary>
        public async Task<bool> WriteValue(ICharacteristic characteristic, byte[] value, WriteType writeType, CancellationToken cancellationToken)
        {
            EnsureConnected(cancellationToken);
            lock (_lock) return Write(characteristic.Uuid, value);
        }

        public IObservable<byte[]> Notifications(ICharacteristic characteristic)
        {
            return NotificationSubject(characteristic.Uuid).AsObservable();
        }

        public async Task<bool> StartNotifications(ICharacteristic characteristic, CancellationToken cancellationToken)
        {
            EnsureConnected(cancellationToken);
            if (!NotifyingCharacteristics.Contains(characteristic.Uuid))
                return false;
            lock (_lock)
            {
                _notifying.Add(characteristic.Uuid);
                NotificationsStarted(characteristic.Uuid);
            }
            return true;
        }

        public Task StopNotifiations(ICharacteristic characteristic, CancellationToken cancellationToken)
        {
            lock (_lock) _notifying.Remove(characteristic.Uuid);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The priority is ignored and nothing is requested; the result only tells whether the
        /// device is connected.
        /// </summary>
        public bool RequestConnectionPriority(ConnectionPriority priority)
        {
            return IsConnected;
        }

        /// <summary>Sends a notification, in order after the earlier ones, if the central enabled them. Call under the device lock.</summary>
        protected void Notify(Guid characteristic, byte[] value)
        {
            if (!_notifying.Contains(characteristic)) return;
            var subject = NotificationSubject(characteristic);
            _notificationQueue = _notificationQueue.ContinueWith(_ => subject.OnNext(value), TaskScheduler.Default);
        }

        private Subject<byte[]> NotificationSubject(Guid characteristic)
        {
            lock (_notifications)
            {
                if (!_notifications.TryGetValue(characteristic, out var subject))
                    _notifications[characteristic] = subject = new Subject<byte[]>();
                return subject;
            }
        }

        private void EnsureConnected(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!IsConnected)
                throw new InvalidOperationException($"{Name} is not connected");
        }

        protected sealed class Characteristic : ICharacteristic
        {
            public Characteristic(Guid uuid)
            {
                Uuid = uuid;
            }

            public Guid Uuid { get; }
        }

        protected sealed class Service : IService
        {
            private readonly IList<ICharacteristic> _characteristics;

            public Service(Guid uuid, params Guid[] characteristics)
            {
                Uuid = uuid;
                _characteristics = characteristics.Select(x => (ICharacteristic)new Characteristic(x)).ToList();
            }

            public Guid Uuid { get; }

            public Task<IList<ICharacteristic>> DiscoverCharacteristics(CancellationToken cancellationToken)
            {
                cancellationToken.ThrowIfCancellationRequested();
                return Task.FromResult(_characteristics);
            }
        }
    }
}
