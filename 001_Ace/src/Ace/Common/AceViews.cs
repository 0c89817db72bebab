/*
 * A static catalogue of view descriptors, each with an Id and a display Title, and for two entries
 * a Page name. Every entry is one shared instance, so all references to a field reach the same
 * object. The AceView objects stay mutable in both groups of fields.
 */
namespace Ace.Common
{
    public static class AceViews
    {
        /// <summary>
        /// Each entry built here has an Id equal to its field name. The two alias fields below are
        /// the exception: they carry the Id of the view they point to.
        /// </summary>
        public static readonly AceView SiteSetup = new AceView {Id = "SiteSetup", Title = "Site Setup"};
        public static readonly AceView PowerDomain = new AceView {Id = "PowerDomain", Title = "Power Domain Overview"};
        /// <summary>
        /// Only Cabinet and InstallBatteries set Page, so callers reading Page must handle null for
        /// every other entry.
        /// </summary>
        public static readonly AceView Cabinet = new AceView {Id = "Cabinet", Title = "Cabinet Overview", Page = "CabinetSetupPage"};
        public static readonly AceView VentilationTubes = new AceView {Id = "VentilationTubes", Title = "Ventilation Tubes"};
        public static readonly AceView ConfigureGateway = new AceView { Id = "ConfigureGateway", Title = "Configure Gateway" };
        public static readonly AceView FinalizeInstallation = new AceView { Id = "FinalizeInstallation", Title = "Finalize Installation" };
        public static readonly AceView InstallBatteries = new AceView {Id = "InstallBatteries", Title = "Install Batteries", Page = "InstallBatteriesPage"};
        public static readonly AceView PlaceTempSensor = new AceView {Id = "PlaceTempSensor", Title = "Temperature Sensor"};
        public static readonly AceView ElectricalSetup = new AceView {Id = "ElectricalSetup", Title = "Electrical Setup"};
        public static readonly AceView PowerDomainSetup = new AceView {Id = "PowerDomainSetup", Title = "Power Domains"};
        public static readonly AceView PhotoSummary = new AceView {Id = "PhotoSummary", Title = "Photo Summary"};
        public static readonly AceView ConfigureReplace = new AceView {Id = "ConfigureReplace", Title = "Configure Replace"};
        public static readonly AceView ReplaceBattery = new AceView {Id = "ReplaceBattery", Title = "Replace Battery"};
        /// <summary>
        /// These are aliases, not copies, so a property change on one shows through the other.
        /// Static initializers run in textual order, so these lines must stay below their targets
        /// or they would read null.
        /// </summary>
        public static readonly AceView CabinetSetupPage = Cabinet;
        public static readonly AceView InstallBatteriesPage = InstallBatteries;


        /// <summary>
        /// These fields are not readonly, so code can replace them at run time, while holders of an
        /// earlier reference keep the old instance.
        /// </summary>
        public static AceView BatteryInstall = new AceView {Id = "BatteryInstall", Title = "Battery Install"};
        public static AceView SelectBattery = new AceView {Id = "SelectBattery", Title = "Battery Select"};
        public static AceView ManualSelectBattery = new AceView {Id = "ManualSelectBattery", Title = "Battery Scan Manual"};
        public static AceView ScanBattery = new AceView {Id = "ScanBattery", Title = "Battery Scan QR"};
        public static AceView BatteryInfo = new AceView {Id = "BatteryInfo", Title = "Battery Info"};
        public static AceView HistoryAll = new AceView { Id = "HistoryAll", Title = "History All" };
        public static AceView HistoryRecent = new AceView { Id = "HistoryRecent", Title = "History Recent" };
        public static AceView HistoryOpen = new AceView { Id = "HistoryOpen", Title = "History Open" };
        public static AceView ScanGateway = new AceView { Id = "ScanGateway", Title = "Gateway Scan QR"};
        public static AceView ManualSelectGateway = new AceView { Id = "ManualSelectGateway", Title = "Gateway Scan Manual" };
        public static AceView SelectGateway = new AceView { Id = "SelectGateway", Title = "Select Gateway" };
    }

    public class AceView
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Page { get; set; }
    }

}
