using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ace.Api;
using Ace.Api.Services;
using Ace.Common;
using Ace.Droid;
using Ace.Model;
using Ace.ViewModel.Common;
using Ace.ViewModel.Replace;
using Android.Host;
using Newtonsoft.Json.Linq;
using Plugin.DeviceInfo;
using Prism.Unity;
using ReactiveBluetooth.Simulation;
using Unity;
using Xamarin.Forms;
using Xunit;
using static Ace.Droid.Tests.Driving;

namespace Ace.Droid.Tests
{
    [Collection("Phone")]
    public class ReplaceTests
    {
        // the gateway of the devices file that keeps BattBytes 1 and 2 in its whitelist; BattByte 3 is the new battery
        private const string GatewayMac = "0123456789AB";

        private static CloudService Cloud() => new CloudService(new HttpService(new ProductionHttpServiceOption()), new ProductionCloudServiceOption());

        private static Cabinet Cabinet(int number, string mac, string serial)
        {
            // With one shelf, one string and one battery per position, each cabinet holds just the
            // battery added below. GatewayConfigured and ConfirmedGatewayConnection mark it as
            // already behind the gateway.
            var cabinet = new Cabinet { Name = "Cabinet " + number, Shelves = 1, BatteriesPerShelf = 1, Strings = 1, BatteriesPerString = 1, GatewayConfigured = true };
            cabinet.Batteries.Add(new Battery { ShelfNumber = 1, PositionOnShelf = 1, StringNumber = 1, PositionInString = 1, MacAddress = mac, SerialNumber = serial, InstallStatus = InstallStatus.Installed, ConfirmedGatewayConnection = true });
            return cabinet;
        }

        // a done install in the cloud, uploaded as the app uploads it: BattBytes 1 and 2 in two 1 x 1 cabinets behind the gateway
        private static Guid UploadInstalledSite(string name)
        {
            var cabinets = new[] { Cabinet(1, "C4BE84A10001", "BB1704000001"), Cabinet(2, "C4BE84A10002", "BB1704000002") };
            var site = new Site { Name = name, Status = SiteStatusTypes.Done, ReportType = ReportType.Install, PowerDomains = { new PowerDomain { Name = "Power Domain 1", GatewayMacAddress = GatewayMac, GatewaySerialNumber = "NG1801000001", Cabinets = cabinets.ToList() } } };
            var reportService = new ReportService(CrossDeviceInfo.Current);
            var id = Guid.NewGuid();
            // The first item of Authenticate's result holds the auth code the upload needs, and
            // .Result waits for the call.
            var token = Cloud().Authenticate("1234", CancellationToken.None).Result.Item1.AuthCode;
            // Item3 of the upload result must be HTTP 200, so a refused upload fails here rather
            // than later in the flow.
            Assert.Equal(HttpStatusCode.OK, Cloud().UploadReport(token, reportService.GenerateReport(reportService.CreateSiteReport(site, id)), CancellationToken.None).Result.Item3);
            return id;
        }

        // signed in by the link, on the replace page
        private static Screen SignedIn(Phone phone)
        {
            var screen = new Screen(phone);
            Do(screen, "Change customer", "Continue");
            Shown(screen, "(ConfigureReplacePage)");
            return screen;
        }

        [Fact]
        public void ReplacesABatteryRewritesTheGatewayAndUploadsTheReplaceReport()
        {
            var id = UploadInstalledSite("Site T5");
            var log = new StringWriter();
            var phone = Phone.Start<MainActivity>("aceonsite://replace/1234");
            try
            {
                var screen = SignedIn(phone);
                Assert.DoesNotContain("Step", Shown(screen, "(ConfigureReplacePage)")); // the replace flow counts no steps
                screen.Do("Scan QR code");
                // The scanned link carries the serial and MAC of BattByte 1, the battery being
                // replaced.
                Do(screen, "(BatteryScanPage)", "scan http://x/b/BB1704000001/C4BE84A10001");
                Do(screen, "entry: BB1704000001", "Next");
                Do(screen, "Complete", "Continue");
                log.WriteLine(Shown(screen, "(ReplaceBatteriesPage)"));
                Do(screen, "position 1 | Empty", "position 1");
                // Fields 1 and 2 take the new battery's MAC and serial, which is BattByte 3.
                Do(screen, "(BatteryConfigurationPage)", "1=C4BE84A10003", "2=BB1704000003", "Done");
                log.WriteLine(Shown(screen, "position 1 | HasBattery"));

                screen.Do("Next");
                // the gateway's whitelist is written on the ConfigurationPage, which then goes on by itself
                StartTests.WaitFor(() => screen.Show(log).Contains("(ReplaceFinalizePage)"));
                // The committed whitelist must hold BattBytes 2 and 3 and no longer BattByte 1.
                // Ordering both sides makes the check independent of the order of the writes.
                Assert.Equal(new[] { ("BB1704000002", "C4BE84A10002"), ("BB1704000003", "C4BE84A10003") },
                    SimulatedWorld.Current.Gateway(GatewayMac).Committed.Select(x => (x.Serial, x.Mac)).OrderBy(x => x));

                Do(screen, "(ReplaceFinalizePage)", "Send report");
                log.WriteLine(Shown(screen, "Complete"));
                Report report = null;
                // The data service is read on the app's main thread, and the report is found by
                // the name the upload gave its site.
                phone.OnMainThread(() => report = ((PrismApplication)phone.Application).Container.Resolve<IDataService>().LoadReports().Single(r => r.Site.Name == "Site T5"));
                Assert.Equal(("BB1704000001", SiteStatusTypes.Uploaded), (report.ReplaceBatterySerialNumber, report.Site.Status));
                var batteries = report.Site.PowerDomains.Single().Cabinets.First().Batteries;
                Assert.Equal(InstallStatus.Removed, batteries.Single(b => b.SerialNumber == "BB1704000001").InstallStatus);
                Assert.Equal(InstallStatus.Installed, batteries.Single(b => b.SerialNumber == "BB1704000003").InstallStatus);

                // PhoneFixture started the cloud server on a "cloud" folder beside the phone's
                // data folder. The uploaded report is read from there as reports/<site id>.json.
                var cloud = Path.Combine(Path.GetDirectoryName(Phone.DataFolder), "cloud");
                var uploaded = JObject.Parse(File.ReadAllText(Path.Combine(cloud, "reports", id + ".json")));
                Assert.Equal("Replace", (string)uploaded["reporttype"]);
                // The uploaded replace report lists only the batteries left in place, 2 and the
                // new 3.
                Assert.Equal(new[] { "BB1704000002", "BB1704000003" },
                    uploaded.SelectTokens("powerdomains[*].cabinets[*].batteries[*].serial_number").Select(x => (string)x).OrderBy(x => x));
            }
            finally
            {
                phone.Close();
                Console.WriteLine(log);
            }
        }

        // and a cloud that does not answer (the network is down) is an error, which can be tried again
        [Fact]
        public void SerialInNoReportIsNotFoundAndAnUnreachableCloudIsAnError()
        {
            // The address is saved first so finally can put it back, since later tests share the
            // process environment.
            var url = Environment.GetEnvironmentVariable("ACE_CLOUD_URL");
            var phone = Phone.Start<MainActivity>("aceonsite://replace/1234");
            try
            {
                var screen = SignedIn(phone);
                screen.Do("1=BB1704009999");
                screen.Do("Next");
                Shown(screen, "NotFound");
                Assert.Equal(Status.NotFound, ViewModel<GetReportViewModel>(phone).Status);
                screen.Do("Cancel");
                Shown(screen, "(ConfigureReplacePage)");

                // The next search goes to an address the test expects no cloud to answer. It must
                // end in Error with a retry offered, not in NotFound.
                Environment.SetEnvironmentVariable("ACE_CLOUD_URL", "http://127.0.0.1:9/");
                screen.Do("Next");
                Shown(screen, "Try again");
                Assert.Equal(Status.Error, ViewModel<GetReportViewModel>(phone).Status);
            }
            finally
            {
                phone.Close();
                Environment.SetEnvironmentVariable("ACE_CLOUD_URL", url);
            }
        }

        // a cloud that did not hand out the app's token (a session that ended) answers 401: the pin page opens again
        [Fact]
        public void ReportSearchRefusedWith401OpensThePinPage()
        {
            var url = Environment.GetEnvironmentVariable("ACE_CLOUD_URL");
            // Port 0 lets the system choose a free port. Its number is kept after the listener
            // stops, so the second server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var folder = Directory.CreateTempSubdirectory("ace-cloud-").FullName;
            // A second CloudServer with its own empty folder has never handed out the app's token,
            // so it refuses the search with 401.
            var otherCloud = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Path.Combine(AppContext.BaseDirectory, "CloudServer.dll"), port.ToString(), folder },
                RedirectStandardOutput = true
            });
            otherCloud.BeginOutputReadLine();
            var phone = Phone.Start<MainActivity>("aceonsite://replace/1234");
            try
            {
                var screen = SignedIn(phone);
                screen.Do("1=BB1704000001");
                // The app signed in against the fixture's cloud before this switch, so the token
                // it holds comes from the other server.
                Environment.SetEnvironmentVariable("ACE_CLOUD_URL", $"http://127.0.0.1:{port}/");
                // Waits until the new server accepts connections, so the search gets a 401 rather
                // than an unreachable error.
                StartTests.WaitFor(() => { try { using (new TcpClient("127.0.0.1", port)) return true; } catch (SocketException) { return false; } });
                screen.Do("Next");

                Shown(screen, "(PinCodePage)");
                // The pin page must open in Replace mode, the mode of the flow that was refused.
                Assert.Equal(Ace.Payload.Common.Mode.Replace, ViewModel<PinCodeViewModel>(phone).Mode);
            }
            finally
            {
                phone.Close();
                Environment.SetEnvironmentVariable("ACE_CLOUD_URL", url);
                otherCloud.Kill();
                otherCloud.WaitForExit();
                Directory.Delete(folder, true);
            }
        }
    }
}
