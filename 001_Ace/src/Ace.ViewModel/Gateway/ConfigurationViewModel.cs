/*
 * Drives configuring a gateway with a set of batteries and shows progress as a grid of battery
 * slots. OnNavigatingTo reads a GatewayConfigurationPayload and builds a shelf-by-position matrix
 * of slot view models, plus a parallel BatteryInfo list that links each slot to its installed and
 * removed battery. OnNavigatedTo then calls StartProcess, which sends the installed and removed
 * batteries to the configuration factory and subscribes to the progress observable. Each progress
 * update sets DisplayState and marks slots whose battery MAC address the gateway reports as
 * configured. Completion, cancellation and the app going to background publish
 * ConfigurationCompleteEvent, and errors show a dialog that leads back or offers a retry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Ace.Ble.Gateway;
using Ace.Ble.Gateway.Packet;
using Ace.Ble.Operation.Gateway;
using Ace.Ble.Services;
using Ace.Common;
using Ace.Extensions;
using Ace.Model;
using Ace.Payload.Gateway;
using Ace.ViewModel.Install;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Prism.Unity;
using Xamarin.Forms;
using GatewayConfigurationPayload = Ace.Payload.Gateway.GatewayConfigurationPayload;
using ErrorCode = Ace.Ble.Gateway.ErrorCode;

namespace Ace.ViewModel.Gateway
{
    using Battery = Ace.Model.Battery;
    public class ConfigurationViewModel : Prism.Mvvm.BindableBase, INavigationAware, IDestructible
    {
        /// <summary>
        /// Token for the application-paused subscription; Destroy disposes it so AppEnterBackground
        /// stops being called for this instance.
        /// </summary>
        private readonly SubscriptionToken _subscriptionToken;

        public ConfigurationViewModel(
            INavigationService navigationService, 
            IEventAggregator eventAggregator,
            IGatewayConfigurationFactory gatewayService,
            IPageDialogService pageDialogService)
        {
            _eventAggregator = eventAggregator;
            _gatewayService = gatewayService;
            _pageDialogService = pageDialogService;
            // Subscribing in the constructor means the configuration is cancelled whenever the app
            // is paused during this view model's lifetime, even before configuration starts.
            _subscriptionToken = eventAggregator.GetEvent<OnApplicationPausedEvent>().Subscribe(AppEnterBackground);
            TryAgainCommand = new DelegateCommand(StartProcess);
            CancelCommand = new DelegateCommand(Cancel);
            _navigationService = navigationService;
        }

        private readonly IEventAggregator _eventAggregator;
        private readonly IGatewayConfigurationFactory _gatewayService;
        private readonly IPageDialogService _pageDialogService;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Outer collection holds one entry per shelf, and each inner collection holds that shelf's
        /// slots in position order, as built by CreateBatteryMatrix.
        /// </summary>
        private ObservableCollection<ObservableCollection<ConfigureGatewayBatterySlotViewModel>> _batteries;

        private GatewayConfigurationPayload _gatewayConfigurationPayload;
        private string _macAddress;
        private DisplayState _displayState;
        /// <summary>
        /// Subscription to the running configuration. StartProcess only starts a run while this is
        /// null, and the error handler resets it to null so that a retry can start a new run.
        /// </summary>
        private IDisposable _configurationDisposable;
        private int _configuredBatteriesCount;

        /// <summary>
        /// One entry per slot, in the same order as the slots in Batteries. It stays null until
        /// OnNavigatingTo receives a payload.
        /// </summary>
        private List<BatteryInfo> BatteryInfos { get; set; }

        public DelegateCommand TryAgainCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public string MacAddress
        {
            get => _macAddress; 
            set => SetProperty(ref _macAddress, value);
        }

        public string SerialNumber { get; set; }

        public DisplayState DisplayState
        {
            get => _displayState;
            // The change is posted to the main thread, so the stored value and the binding
            // notification are updated only when the posted call runs, not at the moment of
            // assignment.
            set => Device.BeginInvokeOnMainThread(() => SetProperty(ref _displayState, value));
        }

        public ObservableCollection<ObservableCollection<ConfigureGatewayBatterySlotViewModel>> Batteries
        {
            get => _batteries;
            set => SetProperty(ref _batteries, value);
        }

        public int ConfiguredBatteriesCount
        {
            get => _configuredBatteriesCount;
            set => SetProperty(ref _configuredBatteriesCount, value);
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
            // Starting here relies on OnNavigatingTo having already stored the payload that
            // StartProcess reads.
            StartProcess();
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            var data = parameters.GetPayload<GatewayConfigurationPayload>();
            // Without a payload, the serial number, MAC address and matrix keep their previous
            // values.
            if (data != null)
            {
                _gatewayConfigurationPayload = data;
                SerialNumber = _gatewayConfigurationPayload.SerialNumber;
                MacAddress = _gatewayConfigurationPayload.MacAddress;
                var batteryMatrix = CreateBatteryMatrix(data.Batteries, _gatewayConfigurationPayload.Shelves, _gatewayConfigurationPayload.BatterisPerShelf);
                Batteries = batteryMatrix.Item1;
                BatteryInfos = batteryMatrix.Item2;
            }
        }

        private void StartProcess()
        {
            // Guards against starting a second run while one is still subscribed.
            if (_configurationDisposable == null)
            {
                // Puts every slot back to its initial status and clears confirmed connections, so
                // a retry shows only the batteries the new run reports.
                ResetMatrix();

                // Installed batteries are the ones to add to the gateway; the removed ones
                // collected next are the ones to remove from it.
                var batByts =
                    _gatewayConfigurationPayload.Batteries.Where(x => x.InstallStatus == InstallStatus.Installed)
                        .Select(x => new BattByteInfo(x.SerialNumber, x.MacAddress)).ToList();

                var previousBatByts =
                    _gatewayConfigurationPayload.Batteries.Where(x => x.InstallStatus == InstallStatus.Removed)
                        .Select(x => new BattByteInfo(x.SerialNumber, x.MacAddress)).ToList();

                // Clearing is requested only when the payload asks for it and no removed batteries
                // are listed. For example, ClearConfig true with two removed batteries gives
                // false, so those two are removed instead.
                var clearConfiguration = _gatewayConfigurationPayload.ClearConfig && 
                                         previousBatByts != null && previousBatByts.Count == 0;

                var configurationInformation = new BattByteConfigurationInfo(
                    MacAddress,
                    SerialNumber,
                    batByts,
                    previousBatByts,
                    clearConfiguration,
                    _gatewayConfigurationPayload.StringsPerSystem,
                    _gatewayConfigurationPayload.BatteriesPerString);

                var configurataionStarted =
                    _gatewayService.CreateGatewayBattByteConfiguration(configurationInformation);

                // Progress, error and completion callbacks are posted to the synchronization
                // context current when StartProcess runs, so when it is called from navigation or
                // a command they update the UI-bound properties on that context.
                _configurationDisposable =
                        configurataionStarted
                            .ObserveOn(SynchronizationContext.Current)
                            .Subscribe(
                            GatewayProgressUpdate,
                            exception =>
                            {
                                _configurationDisposable?.Dispose();
                                // Clearing the field lets the Try again choice in HandleError pass
                                // the guard in StartProcess.
                                _configurationDisposable = null;
                                HandleError(exception);
                            },
                            () =>
                            {
                                // On completion the field is disposed but not cleared, so later
                                // StartProcess calls, including TryAgainCommand, do not start
                                // another run.
                                _configurationDisposable?.Dispose();
                                Complete();
                            });
            }
        }

        /// <summary>
        /// The two known exception types show a message and go straight back. Any other exception
        /// offers a retry or going back.
        /// </summary>
        private async void HandleError(Exception exception)
        {
            if (exception is AuthenticationFailedException)
            {
                await
                    _pageDialogService.DisplayAlertAsync("An error occured",
                        "Could not complete authentication, please make sure the serial number is correct",
                        "Go back");
                await _navigationService.GoBackAsync(null, true);
            } 
            else if (exception is BatteryNotPresentException)
            {
                await
                    _pageDialogService.DisplayAlertAsync("An error occured",
                        "The battery you are trying to remove is not present in the gateways configuration.",
                        "Go back");
                await _navigationService.GoBackAsync(null, true);
            }
            else
            {
                var tryAgainAction =
                    await _pageDialogService.DisplayAlertAsync("An error occured", $"An unknown error occured ({exception.GetType()})", "Try again", "Go back");
                if (tryAgainAction)
                {
                    StartProcess();
                }
                else
                {
                    // When going back this way, the page navigated back to receives a Complete
                    // value of false.
                    _navigationService.GoBackAsync(new NavigationParameters { { "Complete", false } }, true);
                }
            }            
        }

        /// <summary>
        /// Builds the message from result.Error, a pair of enum type and numeric value. A gateway
        /// ErrorCode also appends the not-acknowledged packet's description when a packet is
        /// present, and a manager ErrorCode gives just name and number, for example "Error:
        /// &lt;name&gt; (&lt;number&gt;)". Any other type keeps the generic text.
        /// </summary>
        private async void HandleError(GatewayResult result)
        {
            var error = "An unknown error occured";
            if (result.Error.Item1 == typeof(ErrorCode))
            {
                var packet = (NotAcknowledgedPacket) result.Packet;
                if (packet != null)
                {
                    var ackErrorCode = (ErrorCode) result.Error.Item2;
                    error = $"Error: {Enum.GetName(typeof (ErrorCode), ackErrorCode)} ({result.Error.Item2})\n{packet.Description}";
                }
                else
                {
                    var errorCode = (ErrorCode) result.Error.Item2;
                    error = $"Error: {Enum.GetName(typeof(ErrorCode), errorCode)} ({result.Error.Item2})";
                }
            }
            else if (result.Error.Item1 == typeof(Ble.Manager.ErrorCode))
            {
                var errorCode = (Ble.Manager.ErrorCode) result.Error.Item2;
                error = $"Error: {Enum.GetName(typeof(Ble.Manager.ErrorCode), errorCode)} ({result.Error.Item2})";
            }
                        
            var tryAgainAction =
                await _pageDialogService.DisplayAlertAsync("An error occured", error, "Try again", "Go back");
            if (tryAgainAction)
            {
                StartProcess();
            }
            else
            {
                _navigationService.GoBackAsync(new NavigationParameters { { "Complete", false } }, true);
            }
        }

        /// <summary>
        /// Publishes a failed result with no battery list. It does not navigate, and it leaves the
        /// field set, so StartProcess will not restart afterwards.
        /// </summary>
        private void Cancel()
        {
            _configurationDisposable?.Dispose();
            _eventAggregator.GetEvent<ConfigurationCompleteEvent>().Publish(new Tuple<bool, List<Battery>>(false, null));
        }

        /// <summary>
        /// Publishes success with the installed battery of every slot in slot order; empty slots
        /// contribute null entries to the list.
        /// </summary>
        private void Complete()
        {
            _configurationDisposable?.Dispose();
            _eventAggregator.GetEvent<ConfigurationCompleteEvent>().Publish(
                new Tuple<bool, List<Battery>>(true,
                    BatteryInfos.Select(x => x.Battery).ToList()));
        }

        /// <summary>
        /// Numbers slots across shelves, so with 2 shelves of 3 slots the indexes run 1 to 6 and
        /// shelf 2, position 1 gets index 4. A slot starts Empty unless its installed battery was
        /// added with a warning, in which case it starts as NotABattByte. Zero shelves or zero per
        /// shelf give an empty matrix.
        /// </summary>
        private Tuple<ObservableCollection<ObservableCollection<ConfigureGatewayBatterySlotViewModel>>, List<BatteryInfo>> CreateBatteryMatrix(
            List<Battery> batteries, int shelves, int batteriePerShelf)
        {
            var batteryInfos = new List<BatteryInfo>();
            var list = new ObservableCollection<ObservableCollection<ConfigureGatewayBatterySlotViewModel>>();
            var index = 1;
            for (var shelf = 1; shelf <= shelves; shelf++)
            {
                var batteryCollection = new ObservableCollection<ConfigureGatewayBatterySlotViewModel>();
                for (var positionOnShelf = 1; positionOnShelf <= batteriePerShelf; positionOnShelf++)
                {
                    // Several batteries may share a slot; the first installed one and the first
                    // removed one are kept for that slot.
                    var batteryResult = batteries.Where(b => b.ShelfNumber == shelf && b.PositionOnShelf == positionOnShelf).ToList();
                    
                    var status = GatewayBatterySlotStatusTypes.Empty;
                    var batt = batteryResult.FirstOrDefault(x => x.InstallStatus == InstallStatus.Installed);
                    if (batt != null && batt.AddedWithWarning)
                    {
                        status = GatewayBatterySlotStatusTypes.NotABattByte;
                    }

                    var viewModel = new ConfigureGatewayBatterySlotViewModel {Index = index, Status = status};
                    batteryCollection.Add(viewModel);
                    batteryInfos.Add(new BatteryInfo(batt, batteryResult.FirstOrDefault(x => x.InstallStatus == InstallStatus.Removed), viewModel));
                    index++;
                }
                list.Add(batteryCollection);
            }
            return new Tuple<ObservableCollection<ObservableCollection<ConfigureGatewayBatterySlotViewModel>>, List<BatteryInfo>>(list, batteryInfos);
        }

        private void AppEnterBackground()
        {
            Cancel();
        }

        public void Destroy()
        {
            _configurationDisposable?.Dispose();
            _subscriptionToken?.Dispose();
        }

        /// <summary>
        /// Restores the same initial statuses that CreateBatteryMatrix assigns, and clears each
        /// installed battery's confirmed connection. It does nothing before a matrix exists.
        /// </summary>
        private void ResetMatrix()
        {
            if (BatteryInfos != null)
            {
                foreach (var batteryInfo in BatteryInfos)
                {
                    batteryInfo.SlotViewModel.Status = GatewayBatterySlotStatusTypes.Empty;
                    if (batteryInfo.Battery != null)
                    {
                        batteryInfo.Battery.ConfirmedGatewayConnection = false;
                        if (batteryInfo.Battery.AddedWithWarning)
                        {
                            batteryInfo.SlotViewModel.Status = GatewayBatterySlotStatusTypes.NotABattByte;
                        }
                    }
                }
            }
        }

        

        /// <summary>
        /// Maps the operation to a DisplayState, then marks reported batteries as connected and
        /// recounts them.
        /// </summary>
        private void GatewayProgressUpdate(GatewayConfigurationProgress gatewayConfigurationProgress)
        {
            switch (gatewayConfigurationProgress.CurrentOperation)
            {                
                case GatewayConfigurationProgress.Operation.Connect:
                    DisplayState = DisplayState.Connecting;
                    break;
                case GatewayConfigurationProgress.Operation.ClearConfiguration:
                    DisplayState = DisplayState.ClearingConfiguration;
                    break;
                case GatewayConfigurationProgress.Operation.Discard:
                    DisplayState = DisplayState.Discarding;
                    break;
                case GatewayConfigurationProgress.Operation.RemovingPrevious:
                    DisplayState = DisplayState.RemovingPreviousBatteries;
                    break;
                case GatewayConfigurationProgress.Operation.AddingInstalled:
                    DisplayState = DisplayState.AddingInstalledBatteries;
                    break;
                case GatewayConfigurationProgress.Operation.GetStatus:
                    DisplayState = DisplayState.GettingCurrentStatus;
                    break;
                case GatewayConfigurationProgress.Operation.Done:
                    DisplayState = DisplayState.Completed;
                    Complete();
                    // Done returns early, so the slot marking and the recount below are skipped
                    // for this update.
                    return;
                case GatewayConfigurationProgress.Operation.Waiting:
                    DisplayState = DisplayState.WaitingForStatusUpdate;
                    break;
                default:
                    // An operation value not listed above is thrown from inside the progress
                    // callback.
                    throw new ArgumentOutOfRangeException();
            }

            if (gatewayConfigurationProgress.ConfiguredBattBytes != null)
            {
                foreach (var battByteMacAddress in gatewayConfigurationProgress.ConfiguredBattBytes)
                {
                    // Matches only installed batteries by MAC address. Empty slots have no battery
                    // and never match, and reported addresses with no matching slot are ignored.
                    var batteryInfo = BatteryInfos.FirstOrDefault(x => x.Battery?.MacAddress == battByteMacAddress);
                    if (batteryInfo != null)
                    {
                        batteryInfo.Battery.ConfirmedGatewayConnection = true;
                        batteryInfo.SlotViewModel.Status = GatewayBatterySlotStatusTypes.Connected;
                    }
                }
            }
            
            // Recounted from all slot statuses rather than from this update alone, so reports
            // accumulate until ResetMatrix runs. For example, two earlier reports and one new one
            // give a count of 3.
            ConfiguredBatteriesCount = _batteries.SelectMany(x => x).Where(y => y.Status == GatewayBatterySlotStatusTypes.Connected).Count();
        }

        /// <summary>
        /// Links one slot to its installed battery and its removed battery; either battery may be
        /// null when the slot has none.
        /// </summary>
        public class BatteryInfo
        {
            public BatteryInfo(Battery battery, Battery removedBattery, ConfigureGatewayBatterySlotViewModel configureGatewayBatterySlotViewModel)
            {
                Battery = battery;
                RemovedBattery = removedBattery;
                SlotViewModel = configureGatewayBatterySlotViewModel;
            }

            public Battery Battery { get; }
            public Battery RemovedBattery { get; }
            public ConfigureGatewayBatterySlotViewModel SlotViewModel { get; }                        
        }
    }   
}
