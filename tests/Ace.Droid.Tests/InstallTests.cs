using System;
using System.IO;
using System.Linq;
using Ace.Api;
using Ace.Common;
using Ace.Droid;
using Ace.Model;
using Android.Host;
using Prism.Unity;
using ReactiveBluetooth.Simulation;
using Unity;
using Xunit;
using static Ace.Droid.Tests.Driving;
using Xunit.Abstractions;

namespace Ace.Droid.Tests
{
    [Collection("Phone")]
    public class InstallTests
    {
        // the gateway that starts with an empty whitelist, and BattBytes 1, 2 (cabinet 1) and 3 (cabinet 2) of the devices file
        private const string GatewayMac = "0123456789AC";
        /// <summary>
        /// The gateway's QR code carries its serial, then its MAC.
        /// </summary>
        private const string GatewayCode = "http://x/gw/NG1801000002/0123456789AC";
        private static readonly string[] BatteryCodes = { "http://x/b/BB1704000001/C4BE84A10001", "http://x/b/BB1704000002/C4BE84A10002" };
        private readonly ITestOutputHelper _output;

        public InstallTests(ITestOutputHelper output)
        {
            _output = output;
        }

        private static Report Report(Phone phone, string site)
        {
            Report report = null;
            // Read on the phone's main thread; Single needs exactly one report with the site name,
            // so each test uses its own site name.
            phone.OnMainThread(() => report = ((PrismApplication)phone.Application).Container.Resolve<IDataService>().LoadReports().Single(r => r.Site.Name == site));
            return report;
        }

        // signed in by the link: site (1 power domain, 2 cabinets), gateway scanned, cabinet 1 a 1 x 2 (refused with 3 strings, taken with 1)
        private static Screen ToInstallBatteries(Phone phone, string site)
        {
            var screen = new Screen(phone);
            Do(screen, "Change customer", "Continue");
            // "1=" types the text into the page's first entry, as "1=" and "2=" do for the MAC and
            // serial in Configure.
            Do(screen, "(SiteSetupPage)", "1=" + site, "Take photo", "Next");
            Do(screen, "(PowerDomainsSetupPage)", "3", "Next"); // 2 cabinets
            Do(screen, "(PowerDomainConfigurationPage)", "Select gateway");
            Do(screen, "(GatewaySelectPage)", "Scan QR code");
            Do(screen, "(GatewayScanPage)", "scan " + GatewayCode);
            Do(screen, "entry: NG1801000002", "Done");
            Do(screen, "0123456789AC", "Take photo", "Next");
            Do(screen, "(CabinetSetupPage)", "1", "11", "Next"); // 1 shelf x 2 batteries, 3 strings
            // The three-string setup is refused with an alert; after OK the same page is given one
            // string.
            Do(screen, "! Invalid configuration", "Ok");
            Do(screen, "(CabinetSetupPage)", "19", "Take photo", "Next"); // 1 string
            Do(screen, "(PlaceTempSensorPage)", "Yes", "Take photo", "Next");
            Shown(screen, "(InstallBatteriesPage)");
            return screen;
        }

        private static void Configure(Screen screen, string slot, string mac, string serial, string code = null)
        {
            Do(screen, "(InstallBatteriesPage)", slot);
            // Without a code, the MAC and serial are typed into entries 1 and 2; with one, the QR
            // scan fills them.
            Do(screen, "(BatteryConfigurationPage)", code == null ? new[] { "1=" + mac, "2=" + serial } : new[] { "Scan QR code" });
            if (code != null) Do(screen, "(BatteryScanPage)", "scan " + code);
            // Either way, Done is tapped only once the entry shows the serial.
            Do(screen, "entry: " + serial, "Done");
        }

        [Fact]
        public void InstallsASiteConfiguresBattBytesAndGatewayAndUploadsTheReport()
        {
            var position = Environment.GetEnvironmentVariable("ACE_POSITION");
            // A fixed phone position, which has to reach the uploaded report; the previous value
            // is put back in the finally block.
            Environment.SetEnvironmentVariable("ACE_POSITION", "55.6761,12.5683");
            var log = new StringWriter();
            try
            {
                var phone = Phone.Start<MainActivity>("aceonsite://install/1234");
                var screen = ToInstallBatteries(phone, "Site T4");
                Configure(screen, "position 1", "C4BE84A10001", "BB1704000001", BatteryCodes[0]);
                Configure(screen, "position 2", "C4BE84A10002", "BB1704000002", BatteryCodes[1]);
                // Waits until both slots of cabinet 1 end in "| HasBattery".
                StartTests.WaitFor(() => screen.Show(log).Split('\n').Count(l => l.EndsWith("| HasBattery")) == 2);
                Do(screen, "(InstallBatteriesPage)", "Next");
                Shown(screen, "(ElectricalSetupPage)"); // the report as kept when the step is left
                // Cabinet 1's batteries as stored when the battery step was left.
                var kept = Report(phone, "Site T4").Site.PowerDomains.Single().Cabinets.First().Batteries;
                Assert.All(kept, b => Assert.Equal(InstallStatus.Installed, b.InstallStatus));
                Do(screen, "(ElectricalSetupPage)", "Verified", "Next"); // no photo: a warning at Finalize
                Do(screen, "(VentilationTubesPage)", "Yes", "Take photo", "Next");
                // the gateway's whitelist is written on the ConfigurationPage, which then goes on by itself
                Shown(screen, "(ConfigurationPage)");
                Do(screen, "Cabinet 2", "1", "10", "19", "Take photo", "Next"); // 1 x 1, all photos taken
                Do(screen, "(PlaceTempSensorPage)", "Yes", "Take photo", "Next");
                Configure(screen, "position 1", "C4BE84A10003", "BB1704000003");
                Do(screen, "position 1 | HasBattery", "Next");
                Do(screen, "(ElectricalSetupPage)", "Verified", "Take photo", "Next");
                Do(screen, "(VentilationTubesPage)", "Yes", "Take photo", "Next");
                // Then the whitelist must hold all three pairs; the committed tuples are sorted by
                // serial, then MAC, to match the expected order.
                StartTests.WaitFor(() => screen.Show(log).Contains("(PhotoSummaryPage)"));
                // the second cabinet's batteries are added to the whitelist in force
                Assert.Equal(new[] { ("BB1704000001", "C4BE84A10001"), ("BB1704000002", "C4BE84A10002"), ("BB1704000003", "C4BE84A10003") },
                    SimulatedWorld.Current.Gateway(GatewayMac).Committed.Select(x => (x.Serial, x.Mac)).OrderBy(x => x));

                Do(screen, "(PhotoSummaryPage)", "Next");
                // Text before "Cabinet 2" belongs to cabinet 1, the rest to cabinet 2; only
                // cabinet 1 lacks its electrical photo.
                var cabinets = Shown(screen, "(FinalizePage)").Split("Cabinet 2"); // each cabinet judged by its own photos
                Assert.Contains("Electrical Setup | needs attention", cabinets[0]);
                Assert.DoesNotContain("needs attention", cabinets[1]);
                screen.Do("Electrical Setup");
                Assert.Contains("Missing photo", Shown(screen, "(InfoPage)"));
                screen.Do("OK");
                Do(screen, "(FinalizePage)", "Send report");
                Shown(screen, "(ReportPage)");
                log.WriteLine(Shown(screen, "Complete"));

                var report = Report(phone, "Site T4");
                Assert.Equal(SiteStatusTypes.Uploaded, report.Site.Status);
                // The simulated cloud folder sits beside the phone's data folder, and reports are
                // stored under the site's id.
                var cloud = Path.Combine(Path.GetDirectoryName(Phone.DataFolder), "cloud");
                var json = File.ReadAllText(Path.Combine(cloud, "reports", report.Site.Id + ".json"));
                Assert.Contains("BB1704000001", json);
                Assert.Contains("BB1704000002", json);
                Assert.Contains("55.6761", json);
                Assert.Contains("BB1704000003", json);
                // Nine media files, one for each Take photo tap: four on the way to the battery
                // page and five in this test, since cabinet 1's electrical step took none.
                Assert.Equal(9, Directory.GetFiles(Path.Combine(cloud, "media", report.Site.Id.ToString())).Length);
                phone.Close();
            }
            finally
            {
                Environment.SetEnvironmentVariable("ACE_POSITION", position);
                // The collected pages go to the xUnit output whether or not the test passed.
                _output.WriteLine(log.ToString());
            }
        }

        [Fact]
        public void BattByteWhoseSerialDoesNotMatchOpensTheErrorPageAndCanBeRemovedOrAddedAnyway()
        {
            var phone = Phone.Start<MainActivity>("aceonsite://install/1234");
            var screen = ToInstallBatteries(phone, "Site T4 error");
            // a MAC address that is too short is refused with the reason
            Do(screen, "(InstallBatteriesPage)", "position 2");
            // An eight-character MAC is refused on Done, with the reason shown.
            Do(screen, "(BatteryConfigurationPage)", "1=C4BE84A1", "Done");
            Do(screen, "MacAddress is too short", "OK", "back");
            // BB1704000009 is not the serial of the BattByte with this MAC.
            Configure(screen, "position 2", "C4BE84A10002", "BB1704000009");

            // the slot stays in progress (it is tried again) but has errors: tapping it opens the error page
            Shown(screen, "position 2 | InProgress");
            // Each poll that does not yet see the error page taps the slot; "&& false" keeps that
            // branch false, so the wait goes on until the error page shows.
            StartTests.WaitFor(() => screen.Show(TextWriter.Null).Contains("(BatteryErrorPage)") || screen.Do("position 2") && false);
            // The error page names the failure AuthenticationFailed.
            Assert.Contains("AuthenticationFailed", Shown(screen, "(BatteryErrorPage)"));
            screen.Do("Remove battery");
            Shown(screen, "position 2 | Empty");

            // added anyway, it is not installed: with no battery installed, the gateway is not written
            Configure(screen, "position 2", "C4BE84A10002", "BB1704000009");
            StartTests.WaitFor(() => screen.Show(TextWriter.Null).Contains("(BatteryErrorPage)") || screen.Do("position 2") && false);
            Do(screen, "(BatteryErrorPage)", "Add anyway");
            // Added anyway, the slot is marked Error rather than installed.
            Shown(screen, "position 2 | Error");
            // Next, once the cancelled configuration has stopped
            StartTests.WaitFor(() => screen.Show(TextWriter.Null) is var shown && shown.Contains("(ElectricalSetupPage)")
                || screen.Do(shown.Contains("! Cannot continue") ? "OK" : "Next") && false);
            Do(screen, "(ElectricalSetupPage)", "Verified", "Next");
            Do(screen, "(VentilationTubesPage)", "Yes", "Next");
            // With no battery installed, going on brings the "No batteries" alert.
            Do(screen, "! No batteries", "OK");
            // Cabinet 1's gateway was never written.
            Assert.False(Report(phone, "Site T4 error").Site.PowerDomains.Single().Cabinets.First().GatewayConfigured);
            phone.Close();
        }
    }
}
