/*
 * Edits modem settings (APN, SIM PIN and PUK, user, password) for a chosen gateway and starts
 * writing them through a modal status page. Initial values come from a ConfigurationPayload, or
 * are built from a gateway selection or scan payload, and Update copies them into the bound
 * properties. The gateway can be changed by opening the selection page, whose result can come back
 * through GatewaySelectedEvent. Whenever the status page signals cancel or completion through its
 * events, this view model goes back one page; Destroy releases those two subscriptions.
 */
using System;
using System.Linq.Expressions;
using Ace.Common.Events;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Payload;
using Ace.Payload.Gateway;
using Ace.Payload.Gateway.Modem;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;

namespace Ace.ViewModel.Gateway.Modem
{
    public class ModemConfigurationViewModel : AceViewModelBase, INavigationAware, IDestructible
    {
        public ModemConfigurationViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator, ILogWriter logWriter) : base(navigationService, logWriter)
        {
            _pageDialogService = pageDialogService;
            ConfigureCommand = new DelegateCommand(WriteModemConfiguration).ObservesCanExecute(() => CanNavigate);
            // Both events go to the same handler, so cancelling and completing are handled
            // identically: one step back in navigation.
            _cancelledSubscription = eventAggregator.GetEvent<ModemStatusCancelledEvent>().Subscribe(ModemStatusCompleted);
            _completedSubscription = eventAggregator.GetEvent<ModemStatusCompletedEvent>().Subscribe(ModemStatusCompleted);

            // NavigationService comes from the base class; it is cached here and used for every
            // navigation this view model makes.
            _navigationService = NavigationService;
            _eventAggregator = eventAggregator;
            SelectGatewayCommand = new DelegateCommand(SelectGateway).ObservesCanExecute(() => CanNavigate);
        }

        public DelegateCommand SelectGatewayCommand { get; }

        public string ApnSetting
        {
            get { return _apnSetting; }
            set { SetProperty(ref _apnSetting, value); }
        }

        public string SimPin
        {
            get { return _simPin; }
            set { SetProperty(ref _simPin, value); }
        }

        public string SimPuk
        {
            get { return _simPuk; }
            set { SetProperty(ref _simPuk, value); }
        }

        public string User
        {
            get { return _user; }
            set { SetProperty(ref _user, value); }
        }

        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public string GatewayMacAddress
        {
            get { return _gatewayMacAddress; }
            set { SetProperty(ref _gatewayMacAddress, value); }
        }

        public string GatewaySerialNumber
        {
            get { return _gatewaySerialNumber; }
            set { SetProperty(ref _gatewaySerialNumber, value); }
        }
        
        public DelegateCommand ConfigureCommand { get; }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            var payload = parameters.GetPayload<ConfigurationPayload>();
            // A full ConfigurationPayload takes priority; only without one are the lighter
            // payloads converted, carrying just the MAC and serial number.
            if (payload == null)
            {
                var selectionPayload = parameters.GetPayload<GatewaySelectionPayload>();
                if (selectionPayload != null)
                {
                    payload = new ConfigurationPayload(selectionPayload.MacAddress, selectionPayload.SerialNumber);
                }
                
                // Read after the selection payload, so a scan result overrides a selection when
                // both are present.
                var scanPayload = parameters.GetPayload<ScanPayload>();
                if(scanPayload != null)
                {
                    payload = new ConfigurationPayload(scanPayload.MacAddress, scanPayload.SerialNumber);

                }

                if (payload == null)
                {
                    // The page cannot open without gateway identity from one of the three payload
                    // types.
                    throw new Exception("Payload missing");
                }
            }

            Update(payload);
        }

        private ConfigurationPayload GetPayload()
        {
            // Returns null until Update has run once, and WriteModemConfiguration then passes that
            // null on to the status page.
            if (_configurationPayload == null)
                return null;

            // The edited gateway fields win, and the stored payload is only a fallback when they
            // are null; a null MAC here falls back to the MAC received on arrival.
            var serialNumber = _gatewaySerialNumber ?? _configurationPayload.SerialNumber;
            var mac = _gatewayMacAddress ?? _configurationPayload.MacAddress;

            var payload = new ConfigurationPayload(mac, serialNumber)
            {
                ApnSetting = ApnSetting,
                SimPin = SimPin,
                SimPuk = SimPuk,
                Password = Password,
                User = User
            };
            return payload;
        }

        private void Update(ConfigurationPayload configurationPayload)
        {
            ApnSetting = configurationPayload.ApnSetting;
            SimPin = configurationPayload.SimPin;
            SimPuk = configurationPayload.SimPuk;
            User = configurationPayload.User;
            Password = configurationPayload.Password;
            GatewayMacAddress = configurationPayload.MacAddress;
            GatewaySerialNumber = configurationPayload.SerialNumber;
            // Stored last; GetPayload uses it both as the marker that Update has run and as the
            // fallback for gateway identity.
            _configurationPayload = configurationPayload;
        }

        private async void SelectGateway()
        {
            CanNavigate = false;
            // Subscribed before navigating so that the selection page's GatewaySelectedEvent,
            // published when going back returns no result, reaches GatewaySelected.
            _eventAggregator.GetEvent<GatewaySelectedEvent>().Subscribe(GatewaySelected);
            var payload = new GatewaySelectionPayload(GatewaySerialNumber, GatewayMacAddress);
            await _navigationService.NavigateAsync("BaseNavigationPage/GatewaySelectPage", payload, useModalNavigation: true);
            CanNavigate = true;
        }

        private void GatewaySelected(GatewaySelectionPayload args)
        {
            // Unsubscribes first so the handler runs once per SelectGateway call and repeated
            // selections don't stack handlers.
            _eventAggregator.GetEvent<GatewaySelectedEvent>().Unsubscribe(GatewaySelected);
            GatewayMacAddress = args.MacAddress;
            GatewaySerialNumber = args.SerialNumber;
        }
        
        private async void WriteModemConfiguration()
        {
            CanNavigate = false;
            var payload = GetPayload();
            // The payload is a snapshot of the field values at the moment Configure is pressed.
            await _navigationService.NavigateAsync("ModemStatusPage", payload, useModalNavigation: true);
            CanNavigate = true;
        }
        
        private async void ModemStatusCompleted()
        {
            CanNavigate = false;
            // Pops the status page; CanNavigate stays false meanwhile so the commands cannot start
            // another navigation.
            await _navigationService.GoBackAsync();
            CanNavigate = true;
        }

        public void Destroy()
        {
            _cancelledSubscription?.Dispose();
            _completedSubscription?.Dispose();
        }

        private readonly IPageDialogService _pageDialogService;
        private string _apnSetting;
        private string _password;
        private string _simPin;
        private string _simPuk;
        private string _user;
        private ConfigurationPayload _configurationPayload;
        private readonly SubscriptionToken _cancelledSubscription;
        private readonly SubscriptionToken _completedSubscription;
        private string _gatewayMacAddress;
        private string _gatewaySerialNumber;
        private INavigationService _navigationService;
        private IEventAggregator _eventAggregator;
    }
}
