/*
 * Converts between the local site model and the cloud report model in both directions, and
 * serializes reports to JSON. The Create...Report methods walk site, power domains, cabinets and
 * batteries from the top down. On the way they turn dates into Unix-epoch milliseconds, enums into
 * their names, and MAC addresses into lowercase without colons. GenerateReport then writes that
 * tree out with lowercase property names. The Create...LocalDto methods walk the same tree back:
 * they parse enum names, convert milliseconds to dates and uppercase MAC addresses.
 */
using System;
using System.Linq;
using Ace.Common.Extensions;
using Ace.Common;
using Ace.Model.CloudReport;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Plugin.DeviceInfo.Abstractions;

namespace Ace.Api.Services
{
  public class ReportService : IReportService
  {
    private readonly IDeviceInfo _deviceInfo;

    public ReportService(IDeviceInfo deviceInfo)
    {
      _deviceInfo = deviceInfo;
    }

    public Site CreateSiteReport(Model.Site site,Guid? reportId = null)
    {
      // For replacement reports, Modified is set to now on the caller's own site object before it
      // is copied.
      if (site.ReportType == ReportType.Replace)
      {
        site.Modified=DateTimeOffset.Now;
      }
      // A supplied report id is kept; without one a new Guid is made. Complete is false when any
      // cabinet is not gateway-configured, or has a battery added with a warning or without a
      // confirmed gateway connection. A null domain list, a null cabinet list or a cabinet with
      // null batteries also makes it false, while an empty domain list gives true. Example: one
      // domain with one configured cabinet and two confirmed batteries without warnings leaves
      // every test false, so Complete is true.
      var siteReport = new Site
      {
        Id = reportId ?? Guid.NewGuid(),
        CustomerId = site.CustomerId,
        Name = site.Name,
        Created = site.Created.ToMilliSecondsFromUnixEpoch(),
        Modified = site.Modified?.ToMilliSecondsFromUnixEpoch(),
        Latitude = site.PositionLatitude,
        Longitude = site.PositionLongitude,
        Comment = site.Comment,
        AppPlatform = Enum.GetName(typeof(Platform),_deviceInfo.Platform),
        AppDeviceModel = _deviceInfo.Model,
        AppVersion = "1.2.7",
        ReportType = Enum.GetName(typeof(ReportType),site.ReportType),
        PowerDomains = site.PowerDomains?.Select(x=>CreatePowerDomainReport(x,x.Id)).ToList(),
        Complete =
          !(site.PowerDomains?.Any(
            x =>
            x.Cabinets?.Any(
                            y => (y.Batteries?.Any(z => z.AddedWithWarning | !z.ConfirmedGatewayConnection) | !y.GatewayConfigured) ?? true) ?? true) ?? true)
      };
      return siteReport;
    }

    public PowerDomain CreatePowerDomainReport(Model.PowerDomain powerDomain, Guid? powerDomainId = null)
    {
      // The gateway MAC loses its colons and is lowercased, so "AA:BB:CC" becomes "aabbcc". A
      // missing firmware version is sent as "NA", and a null cabinet list becomes an empty list.
      var powerDomainReport = new PowerDomain
      {
        Id = powerDomainId ?? Guid.NewGuid(),
        Name = powerDomain.Name,
        GatewayMacAddress = powerDomain.GatewayMacAddress?.Replace(":","").ToLower(),
        GatewaySerialNumber = powerDomain.GatewaySerialNumber,
        GatewayFirmwareVersion = powerDomain.GatewayFirmwareVersion??"NA",
        InstallDate = powerDomain.InstallDate.ToMilliSecondsFromUnixEpoch(),
             
        Cabinets =
          powerDomain.Cabinets?.Select(x => CreateCabinetReport(x, x.Id)).ToList() ??
          new System.Collections.Generic.List<Cabinet>()
      };
      return powerDomainReport;
    }

    public Cabinet CreateCabinetReport(Model.Cabinet cabinet, Guid? cabinetId = null)
    {
      // Batteries marked Removed are left out, and a null battery list becomes empty. Enum fields
      // are sent by name.
      var cabinetReport = new Cabinet
      {
        Id = cabinetId ?? Guid.NewGuid(),
        Name = cabinet.Name,
        InstallDate = cabinet.InstallDate.ToMilliSecondsFromUnixEpoch(),
        VentilationTubes = cabinet.VentilationTubes,
        ActiveCooling = cabinet.ActiveCooling,
        InstalledTempSensor = cabinet.InstalledTempSensor,
        ElectricalSetupVerifiedTorque = cabinet.ElectricalSetupVerifiedTorque,
        ElectricalSetupToolType = Enum.GetName(typeof (CabinetToolTypes),cabinet.ElectricalSetupToolType),
        ElectricalSetupComment = cabinet.ElectricalSetupComment,
        VentilationTubesInstalled = cabinet.VentilationTubesInstalled,
        Placement = Enum.GetName(typeof(PlacementTypes),cabinet.Placement),
        Shelves = cabinet.Shelves,
        Strings = cabinet.Strings,
        NumberOfBatteriesPerShelf = cabinet.BatteriesPerShelf,
        GatewayConfigured = cabinet.GatewayConfigured,

        Batteries = cabinet.Batteries?.Where(x=>x.InstallStatus!=Model.InstallStatus.Removed).Select(CreateBatteryReport).ToList()??new System.Collections.Generic.List<Battery>()
      };
      return cabinetReport;
    }

    public Battery CreateBatteryReport(Model.Battery battery)
    {
      // Same MAC normalization as the gateway: colons removed, then lowercased.
      var mac = battery.MacAddress?.Replace(":", "").ToLower();
      // Battery reports carry no id of their own. OCV is sent as Voltage, and the install status
      // is sent by its enum name.
      var battertReport = new Battery
      {
        PositionOnShelf = battery.PositionOnShelf,
        SerialNumber = battery.SerialNumber,
        MacAddress = mac,
        Status = Enum.GetName(typeof(Model.InstallStatus), battery.InstallStatus),
        StringNumber = battery.StringNumber,
        PositionInString = battery.PositionInString,
        ShelfNumber = battery.ShelfNumber,
        AddedWithWarning = battery.AddedWithWarning,
        ConfirmedGatewayConnection = battery.ConfirmedGatewayConnection,
        FirmwareVersion = battery.FirmwareVersion,
        InstallDate = battery.InstallationDate.ToMilliSecondsFromUnixEpoch(),
        Temperature = battery.Temperature,
        Voltage = battery.OCV
      };
      return battertReport;
    }

    /// <summary>
    /// Generates the report.
    /// </summary>
    /// <param name="site">The site.</param>
    /// <returns>System.String.</returns>
    public string GenerateReport(Site site)
    {
      // Because it uses JsonSettings, properties are lowercase, null values are left out and the
      // output is indented.
      return JsonConvert.SerializeObject(site, JsonSettings);
    }

    /// <summary>
    /// A new settings object is built on every read, so changing a returned instance does not
    /// affect later calls.
    /// </summary>
    public JsonSerializerSettings JsonSettings => new JsonSerializerSettings
    {
      ContractResolver = new CloudService.LowercaseContractResolver(),
      DateTimeZoneHandling = DateTimeZoneHandling.Utc,
      DateFormatHandling = DateFormatHandling.IsoDateFormat,
      DateFormatString = "yyyy-MM-ddTHH:mm:ssZ",
      NullValueHandling = NullValueHandling.Ignore,
      Formatting = Formatting.Indented
    };

    public Ace.Model.Site GenerateSite(Site site)
    {
      return CreateSiteLocalDto(site);
    }

    public Model.Site CreateSiteLocalDto(Site site)
    {
      // Enum.Parse throws if the report type name is null or not a ReportType member. Modified is
      // not copied back.
      var siteLocalDto = new Model.Site()
      {
        Id= site.Id,
        Name = site.Name,
        Created = site.Created.ToDateTimeFromUnixEpochMilliseconds(),
        PositionLatitude = site.Latitude,
        PositionLongitude = site.Longitude,
        Comment = site.Comment,
        ReportType = (ReportType) Enum.Parse(typeof (ReportType), site.ReportType),
        CustomerId = site.CustomerId,
        PowerDomains = site.PowerDomains?.Select(CreatePowerDomainLocalDto).ToList()
      };
      // When the report has no power domains, the local list stays null.
      if (site.PowerDomains != null)
      {
        siteLocalDto.PowerDomains=new System.Collections.Generic.List<Model.PowerDomain>();
        foreach (var item in site.PowerDomains)
        {
          var pd = CreatePowerDomainLocalDto(item);
          siteLocalDto.PowerDomains.Add(pd);
        }
      }
      return siteLocalDto;
    }
    public Model.PowerDomain CreatePowerDomainLocalDto(Model.CloudReport.PowerDomain powerDomain)
    {
      // ReSharper disable once UseNullPropagation
      if (powerDomain.GatewayMacAddress == null && powerDomain.GatewayDeviceName != null)
      {
        // With no MAC address, the gateway device name takes its place and is written back onto
        // the incoming report object.
        powerDomain.GatewayMacAddress = powerDomain.GatewayDeviceName;
      }
      if (powerDomain.GatewayMacAddress == null)
      {
        // With neither a MAC address nor a device name, the whole site conversion fails.
        throw new InvalidReportException("Invalid Gateway MacAddress");
      }
      // The MAC is uppercased but keeps any colons, unlike battery MACs, which also lose them.
      var powerDomainDto = new Model.PowerDomain()
      {
        Id=powerDomain.Id,
        Name = powerDomain.Name,
        GatewayMacAddress = powerDomain.GatewayMacAddress.ToUpper(),
        GatewaySerialNumber = powerDomain.GatewaySerialNumber,
        GatewayFirmwareVersion = powerDomain.GatewayFirmwareVersion,
        InstallDate = powerDomain.InstallDate.ToDateTimeFromUnixEpochMilliseconds()
      };
      // Null cabinets leave the local list null rather than empty.
      if (powerDomain.Cabinets != null)
      {
        powerDomainDto.Cabinets=new System.Collections.Generic.List<Model.Cabinet>();
        foreach (var item in powerDomain.Cabinets)
        {
          var cd = CreateCabinetLocalDto(item);
          powerDomainDto.Cabinets.Add(cd);
        }
      }
     return powerDomainDto;
    }
    public Model.Cabinet CreateCabinetLocalDto(Model.CloudReport.Cabinet cabinet)
    {
      // Tool type and placement are parsed by name, so an unknown or null name throws.
      var cabinetLocalDto = new Model.Cabinet
      {
        Id=cabinet.Id,
        Name = cabinet.Name,
        InstallDate = cabinet.InstallDate.ToDateTimeFromUnixEpochMilliseconds(),
        VentilationTubes = cabinet.VentilationTubes,
        ActiveCooling = cabinet.ActiveCooling,
        InstalledTempSensor = cabinet.InstalledTempSensor,
        ElectricalSetupVerifiedTorque = cabinet.ElectricalSetupVerifiedTorque,
        ElectricalSetupToolType = (CabinetToolTypes) Enum.Parse(typeof (CabinetToolTypes), cabinet.ElectricalSetupToolType),
        ElectricalSetupComment = cabinet.ElectricalSetupComment,
        VentilationTubesInstalled = cabinet.VentilationTubesInstalled,
        Placement = (PlacementTypes) Enum.Parse(typeof (PlacementTypes), cabinet.Placement),
        Shelves = cabinet.Shelves,
        Strings = cabinet.Strings,
        BatteriesPerShelf = cabinet.NumberOfBatteriesPerShelf,
        GatewayConfigured = cabinet.GatewayConfigured
      };
      // The report has no batteries-per-string field, so it is derived here with float division
      // and then truncated. For example, 4 shelves × 6 per shelf = 24 batteries over 5 strings
      // gives 4.8, stored as 4.
      var numberOfBatteries = (float)(cabinetLocalDto.Shelves * cabinetLocalDto.BatteriesPerShelf);
      var batteriesPerString = numberOfBatteries / cabinetLocalDto.Strings;
      cabinetLocalDto.BatteriesPerString = (int) batteriesPerString;

      if (cabinet.Batteries != null)
      {
        cabinetLocalDto.Batteries=new System.Collections.Generic.List<Model.Battery>();
        foreach(var item in cabinet.Batteries)
        {
          var b = CreateBatteryLocalDto(item);
          cabinetLocalDto.Batteries.Add(b);
        }
      }
      return cabinetLocalDto;
    }

    public Model.Battery CreateBatteryLocalDto(Model.CloudReport.Battery battery)
    {
      // Every downloaded battery gets InstallStatus Previous, whatever status the report carried.
      // Its MAC is stripped of colons and uppercased, so "aa:bb" becomes "AABB". Temperature and
      // voltage are not copied back.
      var batteryDto = new Model.Battery
      {
        PositionOnShelf = battery.PositionOnShelf,
        SerialNumber = battery.SerialNumber,
        MacAddress = battery.MacAddress?.Replace(":", "").ToUpper(),
        InstallStatus = Model.InstallStatus.Previous,
        StringNumber = battery.StringNumber,
        PositionInString = battery.PositionInString,
        ShelfNumber = battery.ShelfNumber,
        AddedWithWarning = battery.AddedWithWarning,
        ConfirmedGatewayConnection = battery.ConfirmedGatewayConnection,
        FirmwareVersion =battery.FirmwareVersion,
        InstallationDate = battery.InstallDate.ToDateTimeFromUnixEpochMilliseconds()
      };
      return batteryDto;
    }
  }
}
