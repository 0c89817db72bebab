using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ace.Api.Services;
using Ace.Common;
using Ace.Model;
using Plugin.DeviceInfo;
using Xunit;

namespace Ace.Tests
{
    // The battery-cloud stand-in (stubs/CloudServer) on a free port of 127.0.0.1; ACE_CLOUD_URL points the app at it.
    public sealed class CloudServerFixture : IDisposable
    {
        readonly Process _server;

        public CloudServerFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), $"ace-cloud-{Guid.NewGuid():N}");
            _server = new Process { StartInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false } };
            _server.StartInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "CloudServer.dll"));
            _server.StartInfo.ArgumentList.Add("0");
            _server.StartInfo.ArgumentList.Add(DataFolder);
            var firstLine = new TaskCompletionSource<string>();
            _server.OutputDataReceived += (s, e) => firstLine.TrySetResult(e.Data);
            _server.Start();
            _server.BeginOutputReadLine();
            if (!firstLine.Task.Wait(TimeSpan.FromSeconds(30)) || firstLine.Task.Result == null)
            {
                Dispose();
                throw new TimeoutException("the cloud server did not start");
            }
            // "Battery cloud stand-in listening on http://127.0.0.1:<port>/ (data: ...)"
            Environment.SetEnvironmentVariable("ACE_CLOUD_URL", firstLine.Task.Result.Split(' ').First(x => x.StartsWith("http://")));
        }

        public string DataFolder { get; }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ACE_CLOUD_URL", null);
            if (!_server.HasExited)
                _server.Kill(true);
            _server.WaitForExit();
            _server.Dispose();
            if (Directory.Exists(DataFolder))
                Directory.Delete(DataFolder, true);
        }
    }

    // Sign-in, report upload and search, photo upload through CloudService and HttpService as the app joins them.
    // Shares the PagesTests collection: neither runs beside the other while an ACE_* variable is set.
    [Collection(nameof(PagesTests))]
    public class CloudServiceTests : IClassFixture<CloudServerFixture>
    {
        readonly CloudServerFixture _cloud;

        public CloudServiceTests(CloudServerFixture cloud)
        {
            _cloud = cloud;
        }

        // as App.RegisterTypes joins them
        static ICloudService NewCloudService() =>
            new CloudService(new HttpService(new ProductionHttpServiceOption()), new ProductionCloudServiceOption());

        static async Task<string> SignIn() =>
            (await NewCloudService().Authenticate("1234", CancellationToken.None)).Item1.AuthCode;

        // the JSON ReportViewModel uploads: ReportService.CreateSiteReport + GenerateReport of the app's site
        static string Report(Guid id, string serialNumber)
        {
            var cabinet = new Cabinet { Name = "Cabinet 1", Shelves = 1, BatteriesPerShelf = 1, Strings = 1, BatteriesPerString = 1, GatewayConfigured = true };
            cabinet.Batteries.Add(new Battery { ShelfNumber = 1, PositionOnShelf = 1, MacAddress = "70:1D:C4:00:00:46", SerialNumber = serialNumber, InstallStatus = InstallStatus.Installed });
            var site = new Site { Name = "Site " + serialNumber, Created = DateTimeOffset.Now, ReportType = ReportType.Install, PowerDomains = { new PowerDomain { Name = "Power Domain 1", Cabinets = { cabinet } } } };
            var reportService = new ReportService(CrossDeviceInfo.Current);
            return reportService.GenerateReport(reportService.CreateSiteReport(site, id));
        }

        [Fact]
        public async Task SignIn_WithAListedPin_AnswersTheAccount_AnyOtherPin_Null()
        {
            var result = await NewCloudService().Authenticate("1234", CancellationToken.None);

            Assert.Equal(HttpStatusCode.OK, result.Item2);
            Assert.Equal(("Northwind Telecom", "Alex Installer"), (result.Item1.CustomerName, result.Item1.Name));
            Assert.False(string.IsNullOrEmpty(result.Item1.AuthCode));
            Assert.Null(await NewCloudService().Authenticate("0000", CancellationToken.None));
        }

        [Fact]
        public async Task UploadedReport_IsFoundByBatterySerial_NewestWins()
        {
            var token = await SignIn();
            var older = Guid.NewGuid();
            var newer = Guid.NewGuid();

            Assert.Equal(HttpStatusCode.OK, (await NewCloudService().UploadReport(token, Report(older, "JD1748949527"), CancellationToken.None)).Item3);
            Assert.Equal(HttpStatusCode.OK, (await NewCloudService().UploadReport(token, Report(newer, "JD1748949527"), CancellationToken.None)).Item3);
            var found = await NewCloudService().GetReport(token, "JD1748949527", CancellationToken.None);
            var none = await NewCloudService().GetReport(token, "JD0000000000", CancellationToken.None);

            Assert.Equal(HttpStatusCode.OK, found.Item2);
            Assert.Equal(newer, Assert.Single(found.Item1).Id);
            Assert.Equal("JD1748949527", found.Item1[0].PowerDomains[0].Cabinets[0].Batteries[0].SerialNumber);
            Assert.Empty(none.Item1);
        }

        [Fact]
        public async Task UploadedPhoto_IsKeptUnderItsReport()
        {
            var token = await SignIn();
            var reportId = Guid.NewGuid();
            var photo = Path.Combine(_cloud.DataFolder, "photo.jpg");
            File.WriteAllBytes(photo, new byte[] { 0xff, 0xd8, 0xff, 0xe0, 1, 2, 3, 0xff, 0xd9 });

            HttpStatusCode? status;
            using (var stream = File.OpenRead(photo))
                status = await NewCloudService().UploadPhoto(token, reportId, "Power Domain 1, Cabinet 1, Front", stream, CancellationToken.None);

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(Path.Combine(_cloud.DataFolder, "media", reportId.ToString(), "Power Domain 1, Cabinet 1, Front")));
        }

        [Fact]
        public async Task Calls_WithoutAValidToken_AreUnauthorized()
        {
            var upload = await NewCloudService().UploadReport("not-a-token", Report(Guid.NewGuid(), "JD1928895434"), CancellationToken.None);
            var search = await NewCloudService().GetReport("not-a-token", "JD1928895434", CancellationToken.None);

            Assert.Equal(HttpStatusCode.Unauthorized, upload.Item3);
            Assert.Equal(HttpStatusCode.Unauthorized, search.Item2);
        }
    }
}
