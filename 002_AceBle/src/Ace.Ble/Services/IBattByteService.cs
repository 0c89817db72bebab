/*
 * Application-level facade for BattBytes. It scans for devices, reads OCV and device data, and
 * reports central and peripheral manager state. Configuration jobs are queued with Add, listed
 * through QueuedOperations and run by ConfigureBattBytesAsync. Their progress is pushed through
 * BattByteConfigurationUpdated, and a retry limit is held in MaxOperationRetryCount.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Ace.Ble.BattByte;
using Ace.Ble.Common;
using ReactiveBluetooth.Core;
using ReactiveBluetooth.Core.Central;

namespace Ace.Ble.Services
{
    public enum ErrorCode
    {
        /// <summary>
        /// The only member is zero, so a default-initialised code reads as UnhandledException.
        /// </summary>
        UnhandledException = 0
    }

    public interface IBattByteService
    {
        IObservable<bool> StartAdvertising();

        bool RunningConfigurations { get; }

        IObservable<ManagerState> CentralStateChanged { get; }

        IObservable<ManagerState> PeripheralStateChanged { get; }

        IObservable<IDevice> FindBattBytes();

        Task<Result<double>> GetBattByteOcv(string macAddress, CancellationToken cancellationToken);

        /// <summary>
        /// Returns a CancellationTokenSource, and cancelling it stops the configuration run it
        /// belongs to.
        /// </summary>
        CancellationTokenSource ConfigureBattBytesAsync();

        /// <summary>
        /// A queued job can be cancelled by shelf position here, or by MAC address and serial
        /// number through the overload below.
        /// </summary>
        void CancelBattByteConfiguration(int shelf, int postionOnShelf);

        void AddBattByteConfiguration(BattByte.ConfigurationInfo configurationInfo);

        void ClearBattByteConfigurations();

        BattByteConfigurationOperation[] QueuedOperations { get; }

        IObservable<ConfigurationResult> BattByteConfigurationUpdated { get; }

        int MaxOperationRetryCount { get; set; }

        Task<BattByteResult<BattByteData>> GetBattByteData(string macAddress, string serialNumber, CancellationToken token);

        void CancelBattByteConfiguration(string macAddress, string serialNumber);

        /// <summary>
        /// Overload taking an already discovered IDevice instead of a MAC address.
        /// </summary>
        Task<Result<double>> GetBattByteOcv(IDevice device, CancellationToken cancellationToken);
    }
}
