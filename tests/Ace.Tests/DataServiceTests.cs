/*
 * Runs the report history store against a real SQLite file. Each test instance makes its own
 * temporary file named by a new GUID and deletes it on dispose, so no data is shared between
 * tests. The test saves one report twice, then loads it through a second connection on the same
 * file, which proves the rows reached the file and not only the first connection.
 */
using System;
using System.IO;
using Ace.Api;
using Ace.Common;
using Ace.Model;
using SQLite;
using Xunit;

namespace Ace.Tests
{
    // The report history on a real SQLite file, opened as PlatformInitializer opens it.
    public sealed class DataServiceTests : IDisposable
    {
        readonly string _path = Path.Combine(Path.GetTempPath(), $"ace-{Guid.NewGuid()}.db");
        readonly SQLiteConnection _connection;

        public DataServiceTests()
        {
            // In sqlite-net the true argument stores DateTime values as ticks.
            _connection = new SQLiteConnection(_path, true);
        }

        public void Dispose()
        {
            // The connection is closed before the file is deleted, because an open handle can
            // block File.Delete.
            _connection.Dispose();
            File.Delete(_path);
        }

        [Fact]
        public void Save_KeepsOneRowPerReport_WithItsSite_UntilDeleted()
        {
            var data = new DataService(_connection);
            var report = new Report { AuthCode = "token", Site = new Site { Name = "Site A", ReportType = ReportType.Install } };
            report.Site.Pictures[AceViews.SiteSetup.Id] = new Picture(AceViews.SiteSetup);
            report.Site.PowerDomains.Add(new PowerDomain { Name = "Power Domain 1", GatewayMacAddress = "701DC4F0BE1F" });
            data.Save(report);
            report.Site.Name = "Site B";
            report.Site.Status = SiteStatusTypes.Done;
            // The second Save of the same report has to update its row; Assert.Single below fails
            // if it added another one.
            data.Save(report);

            using (var reopened = new SQLiteConnection(_path, true))
            {
                var loaded = Assert.Single(new DataService(reopened).LoadReports());
                Assert.Equal(report.Id, loaded.Id);
                Assert.Equal("token", loaded.AuthCode);
                Assert.Equal(("Site B", SiteStatusTypes.Done), (loaded.Site.Name, loaded.Site.Status));
                // The picture is stored under its view's Id and comes back with its title.
                Assert.Equal("Site Setup", loaded.Site.Pictures[AceViews.SiteSetup.Id].ViewTitle);
                Assert.Equal("701DC4F0BE1F", Assert.Single(loaded.Site.PowerDomains).GatewayMacAddress);
            }

            // Deletion goes through the first connection and its DataService, and LoadReports then
            // sees no rows left.
            data.DeleteReport(report);
            Assert.Empty(data.LoadReports());
        }
    }
}
