/*
 * Drives the running app through the modem configuration flow and checks what reaches the
 * simulated gateway. ToModemConfiguration clears the stored pin, signs in with a typed pin and
 * opens gateway selection, so both tests start on the same page. One test picks the gateway by
 * typing its MAC and serial and then reads the settings the gateway holds. The other picks it by
 * scanning a QR link and expects the gateway's failure text and a working retry.
 */
using System.IO;
using Ace.Api.Services;
using Ace.Droid;
using Ace.ViewModel.Common;
using Ace.ViewModel.Gateway;
using PinState = Ace.ViewModel.Common.DisplayState;
using GatewayState = Ace.ViewModel.Gateway.DisplayState;
using Ace.ViewModel.Gateway.Modem;
using Ace.ViewModel.Start;
using Android.Host;
using ReactiveBluetooth.Simulation;
using Xunit;
using static Ace.Droid.Tests.SignInTests;

namespace Ace.Droid.Tests
{
    [Collection("Phone")]
    public class ModemTests
    {
        // Start -> Configure modem -> sign in with pin 1234 -> ModemConfigurationPage
        private static Screen ToModemConfiguration(Phone phone)
        {
            var screen = new Screen(phone);
            // Clearing the stored pin stops the pin page from signing in by itself, so the typed
            // pin is the one that gets used.
            Resolve<ISettingsService>(phone).PinCode = null;
            On<StartViewModel>(phone, screen, "Configure modem");
            var pin = On<PinCodeViewModel>(phone, screen, "1=1234", "Sign in");
            StartTests.WaitFor(() => pin.DisplayState == PinState.UserInfo);
            On<PinCodeViewModel>(phone, screen, "Continue");
            On<ModemConfigurationViewModel>(phone, screen, "Select gateway");
            return screen;
        }

        [Fact]
        public void ModemSettingsAreWrittenToTheSelectedGatewayWhichReportsOk()
        {
            var phone = Phone.Start<MainActivity>();
            var screen = ToModemConfiguration(phone);

            On<GatewaySelectViewModel>(phone, screen, "1=0123456789AB", "2=NG1801000001", "Done");
            // Entries of the form "n=text" type into the n-th field. The second and third fields
            // become the gateway's apn_setting and sim_pin, as checked below.
            var modem = On<ModemConfigurationViewModel>(phone, screen, "2=internet.example", "3=0000", "Configure");
            Assert.Equal("0123456789AB", modem.GatewayMacAddress);
            var status = On<ModemStatusViewModel>(phone, screen);
            StartTests.WaitFor(() => status.DisplayState == GatewayState.Completed);

            var gateway = SimulatedWorld.Current.Gateway("0123456789AB");
            Assert.Equal("internet.example", (string)gateway.ModemSettings["apn_setting"]);
            Assert.Equal("0000", (string)gateway.ModemSettings["sim_pin"]);
            On<ModemStatusViewModel>(phone, screen, "Done");
            // Done must return to the same configuration view model instance, not to a newly built
            // page.
            Assert.Same(modem, On<ModemConfigurationViewModel>(phone, screen));
            phone.Close();
        }

        [Fact]
        public void ModemTestFailureShowsTheGatewaysReasonAndCanBeTriedAgain()
        {
            var phone = Phone.Start<MainActivity>();
            var screen = ToModemConfiguration(phone);

            On<GatewaySelectViewModel>(phone, screen, "Scan QR code");
            On<GatewayScanQrViewModel>(phone, screen, "scan http://x/gw/NG1801000002/0123456789AC");
            On<GatewaySelectViewModel>(phone, screen, "Done");
            var modem = On<ModemConfigurationViewModel>(phone, screen, "2=internet.example", "Configure");
            var status = On<ModemStatusViewModel>(phone, screen);
            StartTests.WaitFor(() => status.DisplayState == GatewayState.Failed);
            Assert.Contains("Error: SIM PIN REJECTED", screen.Show(TextWriter.Null));
            Assert.Contains("Try again", screen.Show(TextWriter.Null));

            On<ModemStatusViewModel>(phone, screen, "Try again");
            // Waiting for the state to leave Failed first proves the retry really ran. Waiting
            // only for Failed would pass at once on the old state.
            StartTests.WaitFor(() => status.DisplayState != GatewayState.Failed);
            StartTests.WaitFor(() => status.DisplayState == GatewayState.Failed);
            On<ModemStatusViewModel>(phone, screen, "Cancel");
            Assert.Same(modem, On<ModemConfigurationViewModel>(phone, screen));
            phone.Close();
        }
    }
}
