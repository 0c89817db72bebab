/*
 * Helps locate one battery by its MAC address. While the page is shown, it advertises and scans
 * over Bluetooth and turns the matching device's RSSI into SignalStrength. A scanned QR code is
 * accepted only when it is a configuration strip carrying that MAC. OnNavigatingTo takes the
 * target MAC from a FindBatteryScanQrPayload, OnNavigatedTo starts the Bluetooth work, and
 * OnPageDisappearing disposes both subscriptions. A matching code shows the Correct status for one
 * second, then goes back with a ScanPayload.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ace.Ble.BattByte;
using Ace.Ble.Services;
using Ace.Common;
using Ace.Common.Behaviors;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Payload;
using Ace.Payload.Battery;
using Ace.ViewModel.Check;
using Prism.Commands;
using Prism.Navigation;
using ReactiveBluetooth.Core.Central;
using Xamarin.Forms;
using ZXing;
using BatteryErrorPayload = Ace.Payload.Battery.BatteryErrorPayload;

namespace Ace.ViewModel.Battery
{
    public class FindBatteryScanQrViewModel : ScanQrViewModel, INavigationAware, IPageApperaingAware
    {
        private readonly IBattByteService _battByteService;
        private double _signalStrength;
        private string _macAddress;
        private string _pageTitle;
        /// <summary>
        /// Subscriptions for advertising and discovery. Both are released in OnPageDisappearing.
        /// </summary>
        private IDisposable _advertisingDisposable;
        private IDisposable _scanDisposable;

        public FindBatteryScanQrViewModel(INavigationService navigationService, IBattByteService battByteService, ILogWriter logWriter) : base(navigationService, logWriter)
        {
            _battByteService = battByteService;

            DoneCommand = new DelegateCommand(Done).ObservesCanExecute(() => CanNavigate);
            PageTitle = "Find battery";
        }

        public double SignalStrength
        {
            get => _signalStrength;
            set => SetProperty(ref _signalStrength, value);
        }

        public string PageTitle
        {
            get => _pageTitle;
            set => SetProperty(ref _pageTitle, value);
        }

        public DelegateCommand DoneCommand { get; }

        public string MacAddress
        {
            get => _macAddress;
            set => SetProperty(ref _macAddress, value);
        }

        public override void ScanResult(Result result)
        {
            try
            {
                var parseResult = DeviceHelper.GetDeviceTypeMacAddressSerialNumber(result.Text);

                // The scanned MAC must equal the target MAC as text, so a strip for another
                // battery leads to the Wrong status.
                if (parseResult.Item1 == DeviceTypes.BatteryConfigurationStrip && parseResult.Item2 == MacAddress)
                {
                    // Once Correct is shown or a navigation is pending, repeated reads of the same
                    // code are ignored, so only one GoBackAsync runs.
                    if (Status == StatusTypes.Correct || !CanNavigate)
                    {
                        return;
                    }
                    CanNavigate = false;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        Status = StatusTypes.Correct;

                        // Keeps the Correct status on screen for one second before leaving the
                        // page.
                        await Task.Delay(TimeSpan.FromSeconds(1));

                        var payload = new ScanPayload(parseResult.Item2, parseResult.Item3);

                        await NavigationService.GoBackAsync(payload);
                        CanNavigate = true;
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Status = StatusTypes.Wrong;
                    });
                }
            }
            catch (Exception)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Status = StatusTypes.Wrong;
                });
            }
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            var payload = parameters.GetPayload<FindBatteryScanQrPayload>();

            if (payload == null)
            {
                return;
            }

            // Must be set before OnNavigatedTo starts the scan, because the discovery callback
            // compares device names against this MAC.
            MacAddress = payload.MacAddress;
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
            Scan();
        }

        public void OnPageAppearing()
        {
            
        }

        public void OnPageDisappearing()
        {
            // Stops advertising and discovery when the page leaves the screen. The null checks
            // cover a page that disappears before Scan has run.
            _advertisingDisposable?.Dispose();
            _scanDisposable?.Dispose();
        }

        private async void Done()
        {
            CanNavigate = false;
            await NavigationService.GoBackAsync();
            CanNavigate = true;
        }

        private void Scan()
        {
            _advertisingDisposable?.Dispose();
            // Subscribing with no handlers keeps advertising running until the subscription is
            // disposed.
            _advertisingDisposable = _battByteService.StartAdvertising().Subscribe();
            _scanDisposable = _battByteService.FindBattBytes().Subscribe((device) =>
            {
                // Only the device whose name is the BattByte name for the target MAC updates the
                // signal strength. All other devices are skipped.
                if (BattByteNameHelper.ToBattByteDeviceName(MacAddress) != device.Name)
                {
                    return;
                }
                // Takes the first RSSI reading, blocking this callback with Wait until it arrives,
                // then converts it to a signal strength value.
                SignalStrength = new Rssi(device.Rssi.Take(1).FirstOrDefaultAsync().Wait()).ToSignalStrength();
            });
        }
    }
}
