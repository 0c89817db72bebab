/*
 * Runs the modem configuration for one gateway and shows its progress, starting as soon as the
 * page is shown. The ConfigurationPayload received while navigating to the page is turned into a
 * ModemConfigurationInfo and handed to the gateway factory, whose observable drives DisplayState
 * through progress values, errors and completion. Cancel, Done and the application being paused
 * all publish CMCloseEvent. The two empty event classes carry no data and act as plain signals;
 * the configuration view model subscribes to both.
 */
using System;
using Ace.Ble.Gateway;
using Ace.Ble.Operation.Gateway;
using Ace.Common.Events;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Payload.Gateway.Modem;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Ace.ViewModel.Gateway.Modem
{
    public class ModemStatusCancelledEvent : PubSubEvent
    {
        
    }

    public class ModemStatusCompletedEvent : PubSubEvent
    {
        
    }

    public class ModemStatusViewModel: BindableBase, INavigationAware, IDestructible
    {
        public ModemStatusViewModel(INavigationService navigationService,
            IGatewayConfigurationFactory gatewayService,
            ILogWriter logWriter,
            IEventAggregator eventAggregator)
        {
            _gatewayService = gatewayService;
            _logWriter = logWriter;
            _eventAggregator = eventAggregator;
            _navigationService = navigationService;

            _subscriptionToken = eventAggregator
                .GetEvent<OnApplicationPausedEvent>()
                .Subscribe(AppEnterBackground);
            TryAgainCommand = new DelegateCommand(StartProcess);
            CancelCommand = new DelegateCommand(Cancel);
            DoneCommand = new DelegateCommand(Done);
        }

        public DelegateCommand CancelCommand { get; }

        public DelegateCommand DoneCommand { get; }

        public DelegateCommand TryAgainCommand { get; }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value); }
        }

        public DisplayState DisplayState
        {
            get
            {
                return _displayState;
            }
            set
            {
                // The assignment is posted to the UI thread, so reading DisplayState right after
                // setting it can still return the previous state.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetProperty(ref _displayState, value);
                });
            }
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {

        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
            // Prism calls OnNavigatingTo before this, so the payload is already stored when the
            // process starts.
            StartProcess();
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            var payload = parameters.GetPayload<ConfigurationPayload>();
            _configurationPayload = payload;
        }

        public void Destroy()
        {
            // Disposing the update subscription stops progress from reaching this view model for a
            // run still under way.
            _updateDisposable?.Dispose();
            _subscriptionToken?.Dispose();
        }

        private void StartProcess()
        {
            // A non-null handle marks a run in progress, so Try again while running does nothing;
            // completion and errors clear the handle to allow a restart.
            if (_updateDisposable != null)
                return; //already running

            // Precondition: _configurationPayload must have been set by OnNavigatingTo, or this
            // dereference throws.
            ModemConfigurationInfo info = new ModemConfigurationInfo(_configurationPayload.MacAddress,
                _configurationPayload.SerialNumber,
                _configurationPayload.ApnSetting,
                _configurationPayload.SimPin,
                _configurationPayload.SimPuk,
                _configurationPayload.User,
                _configurationPayload.Password);
            _updateDisposable = _gatewayService.CreateModemConfiguration(info)
                .Subscribe(GatewayProgressUpdate, OnError, () =>
                {
                    _updateDisposable?.Dispose();
                    _updateDisposable = null;
                });
        }

        private async void OnError(Exception exception)
        {
            var errorMessage = "An unknown error occured";
            // Only a ModemConfigurationFailedException with a non-empty FailedMessage gets
            // specific text, e.g. "timeout" becomes "Error: TIMEOUT"; any other error shows the
            // generic message.
            if (exception is ModemConfigurationFailedException ex && !string.IsNullOrEmpty(ex.FailedMessage))
            {
                errorMessage = $"Error: {ex.FailedMessage.ToUpperInvariant()}";
            }

            DisplayState = DisplayState.Failed;
            ErrorMessage = errorMessage;
            // Clearing the handle lets TryAgainCommand start a fresh run.
            _updateDisposable?.Dispose();
            _updateDisposable = null;
        }

        private void Cancel()
        {
            _eventAggregator?.GetEvent<CMCloseEvent>().Publish();
        }

        private void Complete()
        {

        }

        private void Done()
        {
            // Done and Cancel publish the same CMCloseEvent; what closing does is decided by its
            // subscribers.
            _eventAggregator?.GetEvent<CMCloseEvent>().Publish();
        }

        private void GatewayProgressUpdate(GatewayModemConfigurationProgress gatewayModemConfigurationProgress)
        {
            // Each progress value is logged as JSON at Debug level before it changes the display.
            _logWriter.Log(
                $"Got status: {JsonConvert.SerializeObject(gatewayModemConfigurationProgress)}",
                LogLevel.Debug);

            switch (gatewayModemConfigurationProgress.CurrentOperation)
            {
                case GatewayModemConfigurationProgress.Operation.Connect:
                    DisplayState = DisplayState.Connecting;
                    break;
                case GatewayModemConfigurationProgress.Operation.SetConfiguration:
                    DisplayState = DisplayState.WritingModemConfiguration;
                    break;
                case GatewayModemConfigurationProgress.Operation.GetConfiguration:
                    DisplayState = DisplayState.GettingModemConfiguration;
                    break;
                case GatewayModemConfigurationProgress.Operation.Success:
                    DisplayState = DisplayState.Completed;
                    break;
                case GatewayModemConfigurationProgress.Operation.Waiting:
                    DisplayState = DisplayState.WaitingForStatusUpdate;
                    break;
                // A Failed progress sets the message but, unlike OnError, keeps the subscription
                // handle, so Try again is ignored until the sequence ends.
                case GatewayModemConfigurationProgress.Operation.Failed:
                    DisplayState = DisplayState.Failed;
                    ErrorMessage = gatewayModemConfigurationProgress.ErrorMessage;
                    break;
                default:
                    // An operation value not listed above throws inside the progress callback.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void AppEnterBackground()
        {
            // Backgrounding the app ends the run the same way the Cancel button does, by
            // publishing CMCloseEvent.
            Cancel();
        }
        
        private readonly IGatewayConfigurationFactory _gatewayService;
        private IDisposable _updateDisposable;
        private readonly ILogWriter _logWriter;
        private ConfigurationPayload _configurationPayload;
        private readonly IEventAggregator _eventAggregator;
        private DisplayState _displayState;
        private readonly SubscriptionToken _subscriptionToken;
        private string _errorMessage;
        private INavigationService _navigationService;
    }
}
