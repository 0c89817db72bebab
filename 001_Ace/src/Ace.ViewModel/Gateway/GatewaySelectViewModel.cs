/*
 * Lets the user enter or receive a gateway serial number and MAC address, validates the MAC, and
 * hands both back to the page that opened it. Values arrive through navigation parameters, and
 * Done normalizes the MAC before going back modally with a GatewaySelectionPayload. When going
 * back reports no result, the same payload is published as GatewaySelectedEvent so the caller can
 * still pick it up. CanNavigate is cleared around each asynchronous action, which disables every
 * command except Clear until that action finishes.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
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

namespace Ace.ViewModel.Gateway
{
    public class GatewaySelectViewModel : AceViewModelBase, INavigationAware
    {
        public GatewaySelectViewModel(INavigationService navigationService, IPageDialogService pageDialogService, ILogWriter logWriter, IEventAggregator eventAggregator) : base(navigationService, logWriter)
        {
            _pageDialogService = pageDialogService;
            _eventAggregator = eventAggregator;

            DoneCommand = new DelegateCommand(Done).ObservesCanExecute(() => CanNavigate);
            ClearCommand = new DelegateCommand(Clear);
            ScanGatewayCommand = new DelegateCommand(ScanGateway).ObservesCanExecute(() => CanNavigate);
            ConfigureCommand = new DelegateCommand(ConfigureModem).ObservesCanExecute(() => CanNavigate);
        }
        
        public string MacAddress
        {
            get { return _macAddress; }
            set { SetProperty(ref _macAddress, value); }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            // Upper-cases on every assignment, including values that arrive in payloads; null
            // stays null.
            set { SetProperty(ref _serialNumber, value?.ToUpper()); }
        }

        public bool ConfigureModemEnabled
        {
            get { return _configureModemEnabled; }
            set { SetProperty(ref _configureModemEnabled, value); }
        }

        public DelegateCommand DoneCommand { get; }

        public DelegateCommand ClearCommand { get; }
        
        public DelegateCommand ScanGatewayCommand { get; }
        
        public DelegateCommand ConfigureCommand { get; }

        public void Clear()
        {
            MacAddress = string.Empty;
            SerialNumber = string.Empty;
        }

        private async void Done()
        {
            CanNavigate = false;

            // An empty or blank MAC skips validation and is sent back as it is, so the caller may
            // receive it empty.
            if (!string.IsNullOrWhiteSpace(MacAddress))
            {
                var error = false;
                var message = "";
                // Normalizes, for example, "aa:bb:cc:dd:ee:ff" to "AABBCCDDEEFF" (twelve
                // characters) before the length check, and writes the cleaned value back to the
                // bound property.
                MacAddress = MacAddress.ToUpper().Replace(":", "");

                if (MacAddress.Length != 12)
                {
                    if (MacAddress.Length > 12)
                    {
                        message = "MacAddress is too long";
                    }
                    else if (MacAddress.Length < 12)
                    {
                        message = "MacAddress is too short";
                    }
                    error = true;
                }
                else if (Ble.Gateway.GatewayNameHelper.ToDeviceName(MacAddress) == null)
                {
                    message = "Macaddress contains invalid characters";
                    error = true;
                }

                if (error)
                {
                    await _pageDialogService.DisplayAlertAsync("Invalid MacAdress", message, "OK");
                    // Re-enables the commands before returning so the user can correct the address
                    // and press Done again.
                    CanNavigate = true;
                    return;
                }
            }

            await NavigateBack(new GatewaySelectionPayload(SerialNumber, MacAddress));
            
            CanNavigate = true;
        }

        private async Task NavigateBack(GatewaySelectionPayload payload)
        {
            try
            {
                // Goes back from the modal stack, passing the payload to the previous page as
                // navigation parameters.
                var didResult = await NavigationService.GoBackAsync(payload, useModalNavigation: true);

                if (!didResult)
                {
                    //This hack is needed to signal back to the calling view that it should still set values. Because when result is false, it means no result data maintained, but
                    //we still want the viewmodel of the calling view to be set with the values gathered.
                    _eventAggregator.GetEvent<GatewaySelectedEvent>().Publish(payload);
                }
            }
            catch (Exception e)
            {
                // Navigation exceptions are caught here so that Done still re-enables CanNavigate
                // afterwards.
                var message = e.Message;
            }
        }
        public void OnNavigatingTo(NavigationParameters parameters)
        {
            var payload = parameters.GetPayload<GatewaySelectionPayload>();
            if (payload != null)
            {
                SerialNumber = payload.SerialNumber;
                MacAddress = payload.MacAddress;
            }

            // A ScanPayload is read after the selection payload, so if both are present the
            // scanned values win.
            var scan = parameters.GetPayload<ScanPayload>();
            if (scan != null)
            {
                SerialNumber = scan.SerialNumber;
                MacAddress = scan.MacAddress;
            }
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
            // Configuring the modem is offered only when both a MAC address and a serial number
            // are already filled in when the page is reached.
            ConfigureModemEnabled = (!string.IsNullOrEmpty(MacAddress) && !string.IsNullOrEmpty(SerialNumber));
        }

        private async void ScanGateway()
        {
            CanNavigate = false;
            await NavigationService.NavigateAsync("GatewayScanPage");
            CanNavigate = true;
        }

        private async void ConfigureModem()
        {
            CanNavigate = false;
            // ConfigurationPayload takes the MAC first and the serial number second, the reverse
            // of GatewaySelectionPayload.
            var payload = new ConfigurationPayload(MacAddress, SerialNumber);
            await NavigationService.NavigateAsync("ModemConfigurationPage", payload);
            CanNavigate = true;
        }

        private readonly IPageDialogService _pageDialogService;
        private string _serialNumber;
        private string _macAddress;
        private bool _configureModemEnabled;
        private INavigationService _navigationService;
        private IEventAggregator _eventAggregator;
    }
}
