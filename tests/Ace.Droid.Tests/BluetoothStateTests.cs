/*
 * Starts the app on the simulated phone with a devices file that sets only the Bluetooth central's
 * state, then checks the first page or alert the app shows. StartWith writes that file into a
 * fresh temporary folder and points the simulation's environment variable at it. Its finally block
 * closes the phone, puts the previous variable value back and deletes the folder, so later tests
 * see their own devices file again.
 */
using System;
using System.IO;
using Android.Host;
using ReactiveBluetooth.Simulation;
using Xamarin.Forms;
using Xunit;
using static Ace.Droid.Tests.Driving;

namespace Ace.Droid.Tests
{
    /// <summary>
    /// Tests of the "Phone" collection do not run in parallel with one another, which the
    /// process-wide environment variable set below needs.
    /// </summary>
    [Collection("Phone")]
    public class BluetoothStateTests
    {
        // starts the app with a devices file that gives the phone's Bluetooth central the state; returns the screen as first shown
        private static string StartWith(string centralState, string expected, Action<Screen> then)
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory("ace-bt-").FullName, "devices.json");
            // The state is the file's only setting; it is spliced into the JSON unescaped, so it
            // has to be a plain word such as PoweredOff.
            File.WriteAllText(file, "{ \"centralState\": \"" + centralState + "\" }");
            var before = Environment.GetEnvironmentVariable(SimulatedWorld.DevicesFileVariable);
            Environment.SetEnvironmentVariable(SimulatedWorld.DevicesFileVariable, file);
            Phone phone = null;
            try
            {
                phone = Phone.Start<MainActivity>();
                var screen = new Screen(phone);
                var shown = Shown(screen, expected);
                then(screen);
                return shown;
            }
            finally
            {
                phone?.Close();
                Environment.SetEnvironmentVariable(SimulatedWorld.DevicesFileVariable, before);
                Directory.Delete(Path.GetDirectoryName(file), true);
            }
        }

        [Fact]
        public void BluetoothOffShowsTheOffWarningOnTheStartPage()
        {
            var shown = StartWith("PoweredOff", "! Bluetooth is off", screen => Do(screen, "Bluetooth is off", "OK"));
            Assert.Contains("(StartPage)", shown);
            // Tapping OK closed the alert, so none remains.
            Assert.Null(AlertArguments.Current);
        }

        [Fact]
        public void BluetoothUnauthorizedOpensTheCompatibilityProblemPage()
        {
            var shown = StartWith("Unauthorized", "(CompatibilityProblemPage)", screen => { });
            Assert.Contains("Ace may not use Bluetooth on this phone.", shown);
        }
    }
}
