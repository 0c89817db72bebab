/*
 * Runs a cabinet's battery installation screen. It builds a shelf-by-position grid of slot view
 * models, mirrors the cabinet's battery models into it, and keeps a background BattByte
 * configuration run going through the service. Navigation, app pause and resume events, and
 * Bluetooth central state changes start or stop that run. A start from a stopped state re-queues
 * every battery marked in progress, calls ConfigureBattBytesAsync, subscribes once to
 * configuration results and starts advertising. Results and navigation payloads change
 * CurrentCabinet.Batteries first, then UpdateMatrix repaints the grid. The report is saved when
 * leaving the page and on Destroy, and subclasses decide what a cell tap does.
 */
using Ace.Api;
using Ace.Ble.BattByte;
using Ace.Ble.Manager;
using Ace.Ble.Services;
using Ace.Common;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.Extensions;
using System;
using Prism.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using ReactiveBluetooth.Core;
using ReactiveBluetooth.Core.Exceptions;
using Xamarin.Forms;
using BatteryConfigurationPayload = Ace.Payload.Battery.BatteryConfigurationPayload;
using InstallStatus = Ace.Model.InstallStatus;
using SetupPayload = Ace.Payload.Install.SetupPayload;
using BatteryErrorResultPayload = Ace.Payload.Battery.BatteryErrorResultPayload;
using ErrorCode = Ace.Ble.BattByte.ErrorCode;
using ManagerErrorCode = Ace.Ble.Manager.ErrorCode;

namespace Ace.ViewModel.Install
{
    public abstract class InstallBatteriesViewModelBase : AceInstallViewModelBase, INavigationAware, IDestructible
    {
        /// <summary>
        /// Both event subscriptions are kept only so that Destroy can dispose them.
        /// </summary>
        private readonly SubscriptionToken _appPausedSubscription;
        private readonly SubscriptionToken _appResumedSubscription;
        protected readonly IBattByteService BattByteService;
        protected readonly IPageDialogService PageDialogService;
        private readonly IDataService _dataService;
        protected readonly ILanguageHelper LanguageHelper;
        /// <summary>
        /// Non-null means advertising is running, so StartBackgroundConfiguration does not start it
        /// a second time.
        /// </summary>
        private IDisposable _advertiseDisposable;
        /// <summary>
        /// Null means no run is active, and StartBackgroundConfiguration uses that to decide
        /// whether the in-progress batteries must be queued again.
        /// </summary>
        private CancellationTokenSource _backgroundConfigurationCancellationTokenSource;
        /// <summary>
        /// The outer collection holds one row per shelf and each row holds one slot per position,
        /// both numbered from 1 by CreateCabinetMatrix.
        /// </summary>
        private ObservableCollection<ObservableCollection<InstallBatterySlotViewModel>> _batteries;
        private IDisposable _centralStateChanged;
        /// <summary>
        /// This subscription survives restarts because of the ?? assignment, so each result reaches
        /// ConfigurationUpdated once; only StopBackgrounConfiguration clears it.
        /// </summary>
        private IDisposable _configurationCompleteDisposable;
        private IDisposable _peripheralStateChanged;

        public InstallBatteriesViewModelBase(INavigationService navigationService,
            IPageDialogService pageDialogService,
            IBattByteService battByteService,
            ILogWriter logWriter,
            IEventAggregator eventAggregator,
            IDataService dataService, AceView aceView, ILanguageHelper languageHelper)
            : base(aceView, navigationService, logWriter)
        {
            this.PageDialogService = pageDialogService;
            this.BattByteService = battByteService;
            this._dataService = dataService;
            this.LanguageHelper = languageHelper;

            // The command is disabled whenever CanNavigate is false.
            BatteryCellSelectedCommand = new DelegateCommand<InstallBatterySlotViewModel>(BatteryCellSelected).ObservesCanExecute(() => CanNavigate);

            // Subscribed at construction, so Bluetooth power changes can stop or start the run for
            // as long as the view model lives.
            _centralStateChanged = BattByteService?.CentralStateChanged.Subscribe(CentralStateChanged);

            _appPausedSubscription = eventAggregator.GetEvent<OnApplicationPausedEvent>()
                .Subscribe(OnApplicationPaused);

            _appResumedSubscription = eventAggregator.GetEvent<OnApplicationResumedEvent>()
                .Subscribe(OnApplicationResumed);
        }

        public DelegateCommand<InstallBatterySlotViewModel> BatteryCellSelectedCommand { get; }

        public ObservableCollection<ObservableCollection<InstallBatterySlotViewModel>> Batteries
        {
            get => _batteries;
            set => SetProperty(ref _batteries, value);
        }

        /// <summary>
        /// Works only when a SetupPayload arrives. CurrentCabinet is read after
        /// UpdateData(setupPayload), so the grid takes its size and contents from the cabinet that
        /// call leaves current.
        /// </summary>
        public void OnNavigatingTo(NavigationParameters parameters)
        {
            var setupPayload = parameters.GetPayload<SetupPayload>();

            if (setupPayload != null)
            {
                UpdateData(setupPayload);

                // The grid is first built with every slot empty; UpdateMatrix then paints each
                // cabinet battery onto it, and it needs Batteries to be set.
                Batteries = CreateCabinetMatrix(CurrentCabinet.Shelves, CurrentCabinet.BatteriesPerShelf);
                UpdateMatrix(CurrentCabinet.Batteries);

                StartBackgroundConfiguration();
            }
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            Save();
        }

        /// <summary>
        /// Handles a return from another page, where the payloads can carry a slot edit or a
        /// decision about an error.
        /// </summary>
        public void OnNavigatedTo(NavigationParameters parameters)
        {
            var batteryConfigPayload = parameters.GetPayload<BatteryConfigurationPayload>();

            if (batteryConfigPayload != null)
            {
                UpdateBatteryStatus(batteryConfigPayload);

                // check if an exising battery has a configuration in progress
                if (!string.IsNullOrWhiteSpace(batteryConfigPayload.SerialNumber) &&
                    !string.IsNullOrWhiteSpace(batteryConfigPayload.MacAddress))
                {
                    // A slot with both serial and MAC is queued for configuration, and the
                    // cabinet's GatewayConfigured flag is cleared each time a battery is queued
                    // this way.
                    var info = new ConfigurationInfo(batteryConfigPayload.MacAddress,
                        batteryConfigPayload.SerialNumber,
                        batteryConfigPayload.Shelf,
                        batteryConfigPayload.PositionOnShelf,
                        batteryConfigPayload.String,
                        batteryConfigPayload.PositionInString);
                    CurrentCabinet.GatewayConfigured = false;
                    BattByteService?.AddBattByteConfiguration(info);
                }
                else
                {
                    // A payload without serial or MAC cancels any pending configuration for that
                    // shelf and position.
                    BattByteService?.CancelBattByteConfiguration(batteryConfigPayload.Shelf, batteryConfigPayload.PositionOnShelf);
                }
            }

            var errorPayload = parameters.GetPayload<BatteryErrorResultPayload>();
            if (errorPayload != null)
            {
                HandleErrorResult(errorPayload);
            }

            // Runs on every arrival, even one without payloads; if a run is already active,
            // nothing is re-queued, but the stored token source is replaced by the one the new
            // ConfigureBattBytesAsync call returns.
            StartBackgroundConfiguration();
            CheckForPhotos(CurrentCabinet);
        }

        /// <summary>
        /// The Bluetooth subscriptions are disposed before the run is stopped, so a late state
        /// change cannot restart it during teardown.
        /// </summary>
        public void Destroy()
        {
            _peripheralStateChanged?.Dispose();
            _peripheralStateChanged = null;
            _centralStateChanged?.Dispose();
            _centralStateChanged = null;
            StopBackgrounConfiguration();
            Save();
            _appPausedSubscription.Dispose();
            _appResumedSubscription.Dispose();
        }

        #region Background

        /// <summary>
        /// Virtual, so subclasses can change what is saved; it is called on leaving the page and on
        /// Destroy.
        /// </summary>
        protected virtual void Save()
        {
            _dataService.Save(CurrentReport);
        }

        private void OnApplicationPaused()
        {
            StopBackgrounConfiguration();
        }

        private void OnApplicationResumed()
        {
            StartBackgroundConfiguration();
        }

        private void StartBackgroundConfiguration()
        {
            // not running (first start, or stopped by a pause or Bluetooth off, which cleared the queue): the batteries still in progress go in it
            if (_backgroundConfigurationCancellationTokenSource == null && CurrentCabinet != null)
            {
                foreach (var battery in CurrentCabinet.Batteries.Where(x => x.InstallStatus == InstallStatus.InProgress))
                {
                    BattByteService?.AddBattByteConfiguration(new ConfigurationInfo(battery.MacAddress, battery.SerialNumber,
                        battery.ShelfNumber, battery.PositionOnShelf, battery.StringNumber, battery.PositionInString));
                }
            }

            // The returned source is the one StopBackgrounConfiguration cancels.
            _backgroundConfigurationCancellationTokenSource = BattByteService?.ConfigureBattBytesAsync();

            // Subscribes only the first time after a stop, which keeps ConfigurationUpdated from
            // receiving each result twice.
            _configurationCompleteDisposable = _configurationCompleteDisposable ??
                                               BattByteService?.BattByteConfigurationUpdated
                                                   .Subscribe(ConfigurationUpdated);
            if (_advertiseDisposable == null)
            {
                StartAdvertising();
            }
        }

        /// <summary>
        /// Besides cancelling the run and ending the result and advertising subscriptions, it
        /// empties the service queue, so the next start rebuilds the queue from the batteries whose
        /// InstallStatus is InProgress.
        /// </summary>
        protected void StopBackgrounConfiguration()
        {
            _backgroundConfigurationCancellationTokenSource?.Cancel();
            _backgroundConfigurationCancellationTokenSource = null;
            _configurationCompleteDisposable?.Dispose();
            _configurationCompleteDisposable = null;
            _advertiseDisposable?.Dispose();
            _advertiseDisposable = null;
            BattByteService.ClearBattByteConfigurations();
        }

        /// <summary>
        /// The advertisement is subscribed with no handlers; disposing the subscription is how it
        /// is stopped.
        /// </summary>
        private void StartAdvertising()
        {
            // stop any advertisement currently running
            _advertiseDisposable?.Dispose();

            try
            {
                _advertiseDisposable = BattByteService?.StartAdvertising().Subscribe();
            }
            catch (AdvertisingNotSupportedException)
            {
                PageDialogService.DisplayAlertAsync(LanguageHelper.Get(LanguageKeys.Bluetooth.Error),
                    LanguageHelper.Get(LanguageKeys.Bluetooth.AdvertisingNotSupported),
                    LanguageHelper.Get(LanguageKeys.General.Ok));
            }
            catch (Exception e)
            {
                LogWriter.Log("Advertise error", e);
            }
        }

        /// <summary>
        /// PoweredOn and Restoring start the run, the states in which Bluetooth cannot be used stop
        /// it, and any value not listed throws.
        /// </summary>
        private void CentralStateChanged(ManagerState managerState)
        {
            switch (managerState)
            {
                case ManagerState.PoweredOff:
                case ManagerState.Resetting:
                case ManagerState.Unauthorized:
                case ManagerState.Unknown:
                case ManagerState.Unsupported:
                    StopBackgrounConfiguration();
                    break;
                case ManagerState.PoweredOn:
                case ManagerState.Restoring:
                    StartBackgroundConfiguration();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(managerState), managerState, null);
            }
        }

        #endregion

        protected abstract void BatteryCellSelected(InstallBatterySlotViewModel batterySlotViewModel);

        protected override async void TakePhoto()
        {
            await TakePhoto(CurrentCabinet);
        }


        /// <summary>
        /// Example: 2 shelves with 3 per shelf gives two rows of three empty slots, (1,1) to (1,3)
        /// and (2,1) to (2,3). A count of zero or less gives an empty grid or empty rows.
        /// </summary>
        private ObservableCollection<ObservableCollection<InstallBatterySlotViewModel>> CreateCabinetMatrix(int shelves, int batteriesPerShelf)
        {
            var batteries = new ObservableCollection<ObservableCollection<InstallBatterySlotViewModel>>();

            for (var shelf = 1; shelf <= shelves; shelf++)
            {
                var batteryRow = new ObservableCollection<InstallBatterySlotViewModel>();
                for (var position = 1; position <= batteriesPerShelf; position++)
                {
                    var battery = new InstallBatterySlotViewModel
                    {
                        ShelfNumber = shelf,
                        PositionOnShelf = position,
                        Status = CabinetBatterySlotStatusTypes.Empty
                    };
                    batteryRow.Add(battery);
                }
                batteries.Add(batteryRow);
            }
            return batteries;
        }

        /// <summary>
        /// An empty MAC means the slot was cleared and maps to Empty; any other value maps to
        /// InProgress. Date, temperature, voltage and firmware are filled with placeholder values
        /// because the payload carries none.
        /// </summary>
        private void UpdateBatteryStatus(BatteryConfigurationPayload payload)
        {
            var status = string.IsNullOrEmpty(payload.MacAddress) ? InstallStatus.Empty : InstallStatus.InProgress;

            UpdateBatteryStatus(status, payload.MacAddress, payload.Shelf, payload.PositionOnShelf, payload.SerialNumber,
                payload.String, payload.PositionInString, DateTimeOffset.MinValue, 0, 0, "");
        }

        /// <summary>
        /// Pending and InProgress both become InProgress. An Error result only marks the grid slot
        /// and leaves the cabinet's battery model unchanged.
        /// </summary>
        private void UpdateBatteryStatus(ConfigurationResult result)
        {
            InstallStatus status;
            switch (result.Status)
            {
                case ConfigurationResult.ConfigurationStatus.Pending:
                case ConfigurationResult.ConfigurationStatus.InProgress:
                    status = InstallStatus.InProgress;
                    UpdateBatteryStatus(status, result.MacAddress, result.Shelf, result.PositionOnShelf,
                        result.SerialNumber, result.String, result.PositionInString, result.InstallationDate,
                        result.Temperature, result.Ocv, result.FirmwareVersion);
                    break;
                case ConfigurationResult.ConfigurationStatus.Completed:
                    status = InstallStatus.Installed;
                    UpdateBatteryStatus(status, result.MacAddress, result.Shelf, result.PositionOnShelf,
                        result.SerialNumber, result.String, result.PositionInString, result.InstallationDate,
                        result.Temperature, result.Ocv, result.FirmwareVersion);
                    break;
                case ConfigurationResult.ConfigurationStatus.Error:
                    status = InstallStatus.Error;
                    UpdateSlotWithError(result.ErrorCode, result.Shelf, result.PositionOnShelf);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// First it resets every cabinet battery that has the same MAC, so a battery moved between
        /// slots is not listed twice. Example: the MAC at shelf 1 position 2 reported at shelf 3
        /// position 1 resets (1,2) and fills (3,1). With an empty MAC, every battery that holds the
        /// same empty value is reset too. The cabinet must have an entry for the given shelf and
        /// position.
        /// </summary>
        protected virtual void UpdateBatteryStatus(InstallStatus status, string macAddress, int shelf, int positionOnShelf,
            string serialNumber, int stringNumber, int positionInString, DateTimeOffset installationDate,
            float temperature, float voltage, string firmware)
        {
            foreach (var battery in CurrentCabinet.Batteries.Where(x => x.MacAddress == macAddress).ToList())
            {
                battery.Reset();
            }

            // update the cabinet's entry for the shelf & position with the supplied status & serial
            var cabinetBattery = CurrentCabinet.Batteries
                .FirstOrDefault(x => x.ShelfNumber == shelf && x.PositionOnShelf == positionOnShelf);

            cabinetBattery.InstallStatus = status;
            cabinetBattery.MacAddress = macAddress;
            cabinetBattery.SerialNumber = serialNumber;
            cabinetBattery.StringNumber = stringNumber;
            cabinetBattery.PositionInString = positionInString;
            cabinetBattery.InstallationDate = installationDate;
            cabinetBattery.Temperature = temperature;
            cabinetBattery.OCV = voltage;
            cabinetBattery.FirmwareVersion = firmware;

            // The whole grid is repainted, so slots of the batteries reset above are updated as
            // well.
            UpdateMatrix(CurrentCabinet.Batteries);
        }

        private void ConfigurationUpdated(ConfigurationResult result)
        {
            LogWriter?.Log($"ConfigurationUpdated for {result.MacAddress}", LogLevel.Info);
            UpdateBatteryStatus(result);
        }

        /// <summary>
        /// AddAnyway cancels configuration and keeps the slot as Error, Remove cancels it and
        /// resets the battery, Continue leaves it queued, and any other action throws.
        /// </summary>
        private void HandleErrorResult(BatteryErrorResultPayload errorResultPayload)
        {
            foreach (var battery in CurrentCabinet.Batteries
                .Where(x => x.ShelfNumber == errorResultPayload.Shelf &&
                            x.PositionOnShelf == errorResultPayload.PositionOnShelf).ToList())
            {
                switch (errorResultPayload.Action)
                {
                    case BatteryErrorResultPayload.ActionOption.AddAnyway:
                        BattByteService.CancelBattByteConfiguration(battery.ShelfNumber,
                            battery.PositionOnShelf);
                        battery.InstallStatus = InstallStatus.Error;
                        break;
                    case BatteryErrorResultPayload.ActionOption.Remove:
                        BattByteService.CancelBattByteConfiguration(battery.ShelfNumber,
                            battery.PositionOnShelf);
                        battery.Reset();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                    case BatteryErrorResultPayload.ActionOption.Continue:
                        break;
                }
            }

            UpdateMatrix(CurrentCabinet.Batteries);
        }

        /// <summary>
        /// The tuple's type says which enum the integer belongs to. Codes are appended, so they
        /// build up until the slot is reset or updated to Installed. A null code leaves the slot
        /// unchanged, while a code of either or any other type still sets the status to Error.
        /// </summary>
        private void UpdateSlotWithError(Tuple<Type, int> errorCode, int shelf, int positionOnShelf)
        {
            var batteryView = Batteries.SelectMany(x => x)
                .FirstOrDefault(y => y.ShelfNumber == shelf && y.PositionOnShelf == positionOnShelf);

            if (errorCode != null)
            {
                if (errorCode.Item1 == typeof(ErrorCode))
                {
                    var incomingCode = (ErrorCode)errorCode.Item2;
                    batteryView.BattByteErrorCodes.Add(incomingCode);
                }

                if (errorCode.Item1 == typeof(ManagerErrorCode))
                {
                    var incomingCode = (ManagerErrorCode)errorCode.Item2;
                    batteryView.ManagerErrorCodes.Add(incomingCode);
                }
                batteryView.Status = CabinetBatterySlotStatusTypes.Error;
            }
        }

        /// <summary>
        /// The grid is flattened once and each battery is matched by shelf and position. Each
        /// battery needs a matching slot, because the slot found is used without a null check.
        /// </summary>
        private void UpdateMatrix(IList<Model.Battery> batteries)
        {
            var matrix = Batteries.SelectMany(x => x).ToList();

            foreach (var battery in batteries)
            {
                var cabinetBattery = matrix.FirstOrDefault(x =>
                    x.ShelfNumber == battery.ShelfNumber && x.PositionOnShelf == battery.PositionOnShelf);
                UpdateBatterySlot(battery, cabinetBattery);
            }
        }

        /// <summary>
        /// The single-battery form, for subclasses that change one battery and do not need the
        /// whole grid repainted.
        /// </summary>
        protected void UpdateBatterySlot(Model.Battery battery)
        {
            var cabinetBattery = Batteries.SelectMany(x => x).ToList().FirstOrDefault(x =>
                x.ShelfNumber == battery.ShelfNumber &&
                x.PositionOnShelf == battery.PositionOnShelf);

            UpdateBatterySlot(battery, cabinetBattery);
        }

        private static void UpdateBatterySlot(Model.Battery battery, InstallBatterySlotViewModel slot)
        {
            slot.Update(battery);
        }
    }
}
