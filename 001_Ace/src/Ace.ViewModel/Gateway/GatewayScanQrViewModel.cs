/*
 * Handles QR scans for a gateway. Each scan's text is parsed into a device type, MAC address and
 * serial number. A gateway code marks the scan correct and goes back with a ScanPayload, another
 * device type resets the status, and text that fails to parse marks it wrong. Status changes and
 * the navigation are posted to the main thread.
 */
using System;
using Ace.Common;
using Ace.Common.Logging;
using Ace.Payload;
using Prism.Commands;
using Prism.Navigation;
using Prism.Unity;
using Xamarin.Forms;
using ZXing;

namespace Ace.ViewModel.Gateway
{
    public class GatewayScanQrViewModel : ScanQrViewModel
    {
        private readonly INavigationService _navigationService;

        public GatewayScanQrViewModel(INavigationService navigationService, ILogWriter logWriter) : base(navigationService, logWriter)
        {
            _navigationService = navigationService;
            // DoneCommand can run only while the base CanNavigate is true, and it is re-evaluated
            // whenever CanNavigate raises a property change.
            DoneCommand = new DelegateCommand(Done).ObservesCanExecute(() => CanNavigate);
        }

        public DelegateCommand DoneCommand { get; }

        public override void ScanResult(Result result)
        {
            try
            {
                var parseResult = DeviceHelper.GetDeviceTypeMacAddressSerialNumber(result.Text);

                if (parseResult.Item1 == DeviceTypes.Gateway)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Status = StatusTypes.Correct;
                        _navigationService.GoBackAsync(new ScanPayload(parseResult.Item2, parseResult.Item3));
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => { Status = StatusTypes.Default; });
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

        protected virtual void Done()
        {
            // Goes back with no payload, unlike a successful gateway scan.
            NavigationService.GoBackAsync();
        }
    }
}
