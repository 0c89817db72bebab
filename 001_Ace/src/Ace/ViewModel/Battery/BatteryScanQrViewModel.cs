/*
 * Handles QR codes read while scanning for a battery configuration strip. A strip's code sends its
 * MAC address and serial number back to the previous page in a ScanPayload. Any other code leaves
 * the scanner running.
 */
using Ace.Common;
using Ace.Common.Logging;
using Ace.Payload;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;
using System;
using ZXing;

namespace Ace.ViewModel.Battery
{
    public sealed class BatteryScanQrViewModel : ScanQrViewModel
    {
        public BatteryScanQrViewModel(INavigationService navigationService, ILogWriter logWriter) : base(navigationService, logWriter)
        {
            DoneCommand = new DelegateCommand(Done).ObservesCanExecute(() => CanNavigate);
        }

        public DelegateCommand DoneCommand { get; }

        public override void ScanResult(Result result)
        {
            // CanNavigate doubles as a lock: while a result is being handled or a navigation is
            // underway, further scan results are ignored.
            if (!CanNavigate)
            {
                return;
            }
            CanNavigate = false;

            try
            {
                // Item1 is the device type, Item2 the MAC address and Item3 the serial number, in
                // the order they are passed to ScanPayload below.
                var parseResult = DeviceHelper.GetDeviceTypeMacAddressSerialNumber(result.Text);

                if (parseResult.Item1 == DeviceTypes.BatteryConfigurationStrip)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        Status = StatusTypes.Correct;
                        var payload = new ScanPayload(parseResult.Item2, parseResult.Item3);
                        await NavigationService.GoBackAsync(payload);
                        // The lock is released only after GoBackAsync completes, so no second
                        // result can start another navigation.
                        CanNavigate = true;
                    });

                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Status = StatusTypes.Default;
                    });
                    CanNavigate = true;
                }

            }
            catch (Exception)
            {
                // A code that fails to parse shows the Wrong status and releases the lock, so
                // scanning continues.
                CanNavigate = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    Status = StatusTypes.Wrong;
                });

            }
        }

        private async void Done()
        {
            CanNavigate = false;
            await NavigationService.GoBackAsync();
            CanNavigate = true;
        }
    }
}
