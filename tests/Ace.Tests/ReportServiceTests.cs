/*
 * Tests the conversion between the local site model and the cloud report. NewSite builds one site
 * with one power domain, one cabinet and two batteries. CreateSiteReport maps it to the cloud
 * report, and GenerateReport writes that as JSON, whose field names and value formats are checked.
 * The JSON is also deserialized into the cloud Site and fed to GenerateSite to get a local site
 * back. Further tests cover the Complete flag, removed batteries, the modified stamp on replace
 * reports and the MAC fallback of a power domain. The aliases keep the cloud types apart from the
 * local types of the same names.
 */
using System;
using System.Linq;
using Ace.Api.Services;
using Ace.Common;
using Ace.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.DeviceInfo;
using Xunit;
using CloudSite = Ace.Model.CloudReport.Site;
using CloudPowerDomain = Ace.Model.CloudReport.PowerDomain;

namespace Ace.Tests
{
    // The install report as the app sends it to the battery cloud (ReportViewModel) and reads it back for a replace (GetReportViewModel).
    public class ReportServiceTests
    {
        /// <summary>
        /// A fixed UTC time with milliseconds, so the Unix-millisecond round trip is checked
        /// exactly.
        /// </summary>
        static readonly DateTimeOffset Created = new DateTimeOffset(2016, 11, 30, 8, 22, 10, 310, TimeSpan.Zero);

        readonly ReportService _service = new ReportService(CrossDeviceInfo.Current);

        /// <summary>
        /// The position sets both the shelf and string positions and the install minute, so battery
        /// 2 is installed two minutes after Created.
        /// </summary>
        static Battery NewBattery(int position, string mac, string serial) => new Battery
        {
            ShelfNumber = 1, PositionOnShelf = position, StringNumber = 1, PositionInString = position,
            MacAddress = mac, SerialNumber = serial, InstallStatus = InstallStatus.Installed, ConfirmedGatewayConnection = true,
            FirmwareVersion = "0.8", InstallationDate = Created.AddMinutes(position), OCV = 12.9, Temperature = 20.5
        };

        static Site NewSite()
        {
            var site = new Site { Name = "T314024", Created = Created, PositionLatitude = 50.5, PositionLongitude = 10.5, Comment = "Roof", ReportType = ReportType.Install };
            // The gateway MAC is given with colons in capitals; the report has to write it without
            // colons in lower case.
            var powerDomain = new PowerDomain { Name = "Power Domain 1", GatewayMacAddress = "70:1D:C4:F0:BE:1F", GatewaySerialNumber = "XZ9000000212", InstallDate = Created };
            var cabinet = new Cabinet
            {
                Name = "Cabinet 1", InstallDate = Created, Shelves = 1, BatteriesPerShelf = 2, Strings = 1, BatteriesPerString = 2, GatewayConfigured = true,
                Placement = PlacementTypes.Indoor, ElectricalSetupToolType = CabinetToolTypes.Manual, InstalledTempSensor = true
            };
            // One battery MAC has colons and the other has none, so both forms are checked to end
            // up in the same format.
            cabinet.Batteries.Add(NewBattery(1, "70:1D:C4:00:00:46", "JD1748949527"));
            cabinet.Batteries.Add(NewBattery(2, "701DC4000051", "JD1928895434"));
            powerDomain.Cabinets.Add(cabinet);
            site.PowerDomains.Add(powerDomain);
            return site;
        }

        /// <summary>
        /// The report goes through its JSON string and is parsed into a JObject, so the assertions
        /// see the field names the cloud receives.
        /// </summary>
        JObject Report(Site site, Guid id) => JObject.Parse(_service.GenerateReport(_service.CreateSiteReport(site, id)));

        [Fact]
        public void SiteReport_IsWrittenInTheCloudsNames()
        {
            var id = Guid.NewGuid();
            var report = Report(NewSite(), id);

            Assert.Equal(id.ToString(), (string)report["id"]);
            Assert.Equal("T314024", (string)report["name"]);
            // Dates are written as Unix milliseconds.
            Assert.Equal(Created.ToUnixTimeMilliseconds(), (long)report["created"]);
            Assert.Equal("Install", (string)report["reporttype"]);
            // Every battery is installed and confirmed with the gateway, and the gateway is
            // configured, so the report counts as complete.
            Assert.True((bool)report["complete"]);
            // An Install report has no modified stamp; ReplaceReport_IsStampedModified shows the
            // Replace case.
            Assert.Null(report["modified"]);
            var powerDomain = report["powerdomains"][0];
            // "70:1D:C4:F0:BE:1F" loses its colons and is lowercased to "701dc4f0be1f".
            Assert.Equal("701dc4f0be1f", (string)powerDomain["gatewaymacaddress"]);
            // No gateway firmware version is set on the power domain, and the report writes "NA".
            Assert.Equal("NA", (string)powerDomain["gatewayfirmwareversion"]);
            var cabinet = powerDomain["cabinets"][0];
            Assert.Equal("Indoor", (string)cabinet["placement"]);
            Assert.Equal("Manual", (string)cabinet["electricalsetuptooltype"]);
            Assert.Equal(2, (int)cabinet["numberofbatteriespershelf"]);
            var battery = cabinet["batteries"][0];
            Assert.Equal("701dc4000046", (string)battery["macaddress"]);
            Assert.Equal("JD1748949527", (string)battery["serial_number"]);
            Assert.Equal("0.8", (string)battery["bb_fw_version"]);
            Assert.Equal("Installed", (string)battery["status"]);
            Assert.Equal(20.5, (double)battery["temp"]);
            Assert.Equal(12.9, (double)battery["voltage"]);
            // Battery 1 was installed one minute after Created, per NewBattery.
            Assert.Equal(Created.AddMinutes(1).ToUnixTimeMilliseconds(), (long)battery["installdate"]);
        }

        [Fact]
        public void SiteReport_ReadBack_IsTheSiteWithItsBatteriesAsPrevious()
        {
            var id = Guid.NewGuid();
            var json = _service.GenerateReport(_service.CreateSiteReport(NewSite(), id));

            // The JSON is read back into the cloud Site type, and GenerateSite turns it into a
            // local Site.
            var site = _service.GenerateSite(JsonConvert.DeserializeObject<CloudSite>(json));

            Assert.Equal(id, site.Id);
            Assert.Equal("T314024", site.Name);
            Assert.Equal(Created, site.Created);
            Assert.Equal(ReportType.Install, site.ReportType);
            Assert.Equal((50.5, 10.5), (site.PositionLatitude, site.PositionLongitude));
            var powerDomain = Assert.Single(site.PowerDomains);
            // On the way back the MAC is uppercased and stays without colons.
            Assert.Equal("701DC4F0BE1F", powerDomain.GatewayMacAddress);
            var cabinet = Assert.Single(powerDomain.Cabinets);
            Assert.Equal(PlacementTypes.Indoor, cabinet.Placement);
            Assert.Equal(CabinetToolTypes.Manual, cabinet.ElectricalSetupToolType);
            Assert.Equal(2, cabinet.BatteriesPerString);
            Assert.Equal(new[] { "701DC4000046", "701DC4000051" }, cabinet.Batteries.Select(x => x.MacAddress));
            // Each battery read back is marked Previous instead of Installed.
            Assert.All(cabinet.Batteries, x => Assert.Equal(InstallStatus.Previous, x.InstallStatus));
            // Battery 2's time, Created plus two minutes, survives the round trip.
            Assert.Equal(Created.AddMinutes(2), cabinet.Batteries[1].InstallationDate);
        }

        [Theory]
        [InlineData("warning")]
        [InlineData("unconfirmed")]
        [InlineData("gateway")]
        public void Complete_IsFalse_WhenABatteryOrTheGatewayNeedsAttention(string problem)
        {
            var site = NewSite();
            var cabinet = site.PowerDomains[0].Cabinets[0];
            // Each case breaks exactly one condition of an otherwise complete site, so the false
            // result can only come from that condition.
            switch (problem)
            {
                case "warning": cabinet.Batteries[0].AddedWithWarning = true; break;
                case "unconfirmed": cabinet.Batteries[1].ConfirmedGatewayConnection = false; break;
                case "gateway": cabinet.GatewayConfigured = false; break;
            }

            Assert.False(_service.CreateSiteReport(site).Complete);
        }

        [Fact]
        public void RemovedBatteries_AreLeftOutOfTheReport()
        {
            var site = NewSite();
            // It takes the same shelf position as battery 1, but its status is Removed.
            var removed = NewBattery(1, "701DC4000099", "JD0000000001");
            removed.InstallStatus = InstallStatus.Removed;
            site.PowerDomains[0].Cabinets[0].Batteries.Add(removed);

            var batteries = _service.CreateSiteReport(site).PowerDomains[0].Cabinets[0].Batteries;

            // Only the two installed batteries remain, in their original order.
            Assert.Equal(new[] { "JD1748949527", "JD1928895434" }, batteries.Select(x => x.SerialNumber));
        }

        [Fact]
        public void ReplaceReport_IsStampedModified()
        {
            var site = NewSite();
            site.ReportType = ReportType.Replace;

            var report = Report(site, Guid.NewGuid());

            Assert.Equal("Replace", (string)report["reporttype"]);
            Assert.NotNull(report["modified"]);
        }

        [Fact]
        public void PowerDomain_WithoutMac_TakesTheGatewayDeviceName_ElseIsInvalid()
        {
            // A cloud power domain with no MAC takes its GatewayDeviceName, uppercased into the
            // local MAC.
            var named = _service.CreatePowerDomainLocalDto(new CloudPowerDomain { GatewayDeviceName = "701dc4f0be1f" });
            Assert.Equal("701DC4F0BE1F", named.GatewayMacAddress);

            // With neither a MAC nor a device name, the conversion throws InvalidReportException.
            Assert.Throws<InvalidReportException>(() => _service.CreatePowerDomainLocalDto(new CloudPowerDomain()));
        }
    }
}
