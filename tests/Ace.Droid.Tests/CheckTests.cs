/*
 * Runs the battery-check job end to end on the simulated phone. It first installs one BattByte
 * through the app's own IBattByteService. It then drives the screen through the scan, that
 * BattByte's data page, the find-battery page with a wrong and a right QR code, and the online
 * manual. Pages are printed into one StringWriter, which goes to the console at the end whether or
 * not the test passed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Ace.Ble.BattByte;
using Ace.Ble.Services;
using Ace.Droid;
using Ace.ViewModel.Battery;
using Ace.ViewModel.Check;
using Android.Host;
using Prism.Unity;
using Unity;
using Xunit;
using static Ace.Droid.Tests.Driving;

namespace Ace.Droid.Tests
{
    [Collection("Phone")]
    public class CheckTests
    {
        // BattByte 4 of the devices file: 9.8 V, rssi -77
        private const string Mac = "C4BE84A10004";
        private const string Serial = "BB1704000004";

        // the BattByte installed as InstallBatteries configures it: shelf 2, position 1, string 1, position 2 in the string
        private static void Install(Phone phone)
        {
            // Resolves the service from the running app's Prism container, so the BattByte is
            // configured by the app's own service.
            var service = ((PrismApplication)phone.Application).Container.Resolve<IBattByteService>();
            // Subscribed before the configuration is added, so a Completed status that arrives
            // quickly is not missed.
            var done = service.BattByteConfigurationUpdated.FirstAsync(x => x.Status == ConfigurationResult.ConfigurationStatus.Completed)
                .Timeout(TimeSpan.FromSeconds(30)).ToTask();
            service.AddBattByteConfiguration(new ConfigurationInfo(Mac, Serial, 2, 1, 1, 2));
            var running = service.ConfigureBattBytesAsync();
            // Blocks until Completed arrives, or throws once the 30-second timeout fires.
            done.Wait();
            // Cancels the configuration run once its Completed status has arrived.
            running.Cancel();
        }

        [Fact]
        public void ChecksTheBattBytesFindsOneByItsCodeAndReadsItsInstallation()
        {
            var log = new StringWriter();
            var phone = Phone.Start<MainActivity>();
            try
            {
                Install(phone);
                var screen = new Screen(phone);
                Shown(screen, "(StartPage)");
                screen.Do("Check");
                // scan, then the OCV of each BattByte; a voltage not read yet is not shown
                StartTests.WaitFor(() =>
                {
                    var shown = screen.Show(log);
                    // Checked on every poll, not only at the end, so any moment that shows an
                    // unread voltage fails the test.
                    Assert.DoesNotContain(".000 V", shown);
                    return new[] { "12.840 V", "12.710 V", "11.950 V", "BBC4BE84A10004 | Don't install | 9.800 V" }.All(shown.Contains);
                });

                screen.Do("BBC4BE84A10004");
                // Waits for DataUpdated as well as the page, so the values below are read only
                // after the update.
                StartTests.WaitFor(() => screen.Show(log).Contains("(BatteryDataPage)") && ViewModel<BatteryDataViewModel>(phone).DataUpdated);
                var data = ViewModel<BatteryDataViewModel>(phone);
                // The voltage is rounded to three decimals before comparing, matching the 9.800 V
                // shown in the list.
                Assert.Equal((Mac, 9.8, "2.1.0"), (data.MacAddress, Math.Round(data.Voltage, 3), data.FirmwareRevision));
                Assert.Equal((0, DateTime.MinValue), (data.Shelf, data.InstallationDate)); // not authenticated: no installation data

                screen.Do("Find battery");
                Shown(screen, "(FindBatteryScanPage)");
                StartTests.WaitFor(() => ViewModel<FindBatteryScanQrViewModel>(phone).SignalStrength > 0);
                Assert.Equal(0.575, ViewModel<FindBatteryScanQrViewModel>(phone).SignalStrength, 3);
                // This is BattByte 3's code, not the one being found, so the page reports it as
                // wrong; the next scan is BattByte 4's own code.
                screen.Do("scan http://x/b/BB1704000003/C4BE84A10003");
                log.WriteLine(Shown(screen, "Wrong"));
                screen.Do("scan http://x/b/BB1704000004/C4BE84A10004");

                // back on the data page, read again with the serial: the installation comes back
                StartTests.WaitFor(() => screen.Show(log).Contains("(BatteryDataPage)") && ViewModel<BatteryDataViewModel>(phone).Shelf != 0);
                data = ViewModel<BatteryDataViewModel>(phone);
                Assert.Equal((2, 1, 1, 2), (data.Shelf, data.PositionOnShelf, data.String, data.PositionInString));
                // Only the date parts are compared, in UTC.
                Assert.Equal(DateTime.UtcNow.Date, data.InstallationDate.Date);

                screen.Do("Done");
                Shown(screen, "(BatteryListPage)");
                // the manual opens in the phone's browser, which the console (the phone's screen) shows as "[open] <url>"
                var printed = new StringWriter();
                var console = Console.Out;
                // The phone can write to the console from other threads; TextWriter.Synchronized
                // locks on the returned writer, so locking it while printed is read keeps a write
                // from running at the same moment.
                var screenOut = TextWriter.Synchronized(printed);
                Console.SetOut(screenOut);
                try
                {
                    screen.Do("Online manual");
                    // "! " marks an alert on the printed screen.
                    Shown(screen, "! ");
                    screen.Do("Open");
                    StartTests.WaitFor(() => { lock (screenOut) return printed.ToString().Contains("[open] " + new Uri(Constants.OnlineManuals)); });
                }
                finally
                {
                    // Restored before the phone is closed, so later output goes to the real
                    // console.
                    Console.SetOut(console);
                }
            }
            finally
            {
                phone.Close();
                // Prints the collected pages whether or not the test passed.
                Console.WriteLine(log);
            }
        }
    }
}
