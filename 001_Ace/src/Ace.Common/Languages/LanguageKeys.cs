/*
 * Holds the keys by which LanguageHelper.Get looks up a text in the per-culture json given to
 * Update; each value is the nested class name, a dot and the member name, e.g. General.Ok is
 * "General.Ok". Get tries the current UI culture's full name, then its two-letter language, then
 * "en", and returns the key itself when none has it. A key missing from the json therefore shows
 * on screen as raw text like "Start.NotConnected" instead of failing. Cultures are lowercased, but
 * keys are matched case-sensitively.
 */
namespace Ace.Common.Languages
{
	/// <summary>
	/// Keys of the texts in the language files (Ace.Languages.&lt;culture&gt;.json).
	/// </summary>
	public static class LanguageKeys
	{
		/// <summary>
		/// Being const, each value is copied into the code that uses it, so a changed value only
		/// takes effect in other assemblies once they are rebuilt.
		/// </summary>
		public static class General
		{
			/// <summary>
			/// The value must equal the json key character for character, spelling included;
			/// changing it here without changing every language file makes Get return this string
			/// itself.
			/// </summary>
			public const string AnErrorOccured = "General.AnErrorOccured";
			public const string Cancel = "General.Cancel";
			public const string Continue = "General.Continue";
			public const string GoBack = "General.GoBack";
			public const string No = "General.No";
			/// <summary>
			/// NoConnection and NoConnectionBody are separate keys, each needing its own json
			/// entry; Report.NoConnectionBody is a third key that is looked up on its own.
			/// </summary>
			public const string NoConnection = "General.NoConnection";
			public const string NoConnectionBody = "General.NoConnectionBody";
			public const string Ok = "General.Ok";
			public const string Open = "General.Open";
			public const string TryAgain = "General.TryAgain";
			public const string Yes = "General.Yes";
		}

		/// <summary>
		/// Both keys share the Start prefix, so they need "Start."-prefixed entries in every
		/// language file.
		/// </summary>
		public static class Start
		{
			public const string NotConnected = "Start.NotConnected";
			public const string NotConnectedReplaceText = "Start.NotConnectedReplaceText";
		}

		/// <summary>
		/// Off, PartialSupport and UnSupported each come as a ...Title and ...Text key; a file
		/// holding one of a pair but not the other shows the raw key for the missing half.
		/// </summary>
		public static class Bluetooth
		{
			public const string AdvertisingNotSupported = "Bluetooth.AdvertisingNotSupported";
			public const string Error = "Bluetooth.Error";
			public const string OffText = "Bluetooth.OffText";
			public const string OffTitle = "Bluetooth.OffTitle";
			public const string PartialSupportText = "Bluetooth.PartialSupportText";
			public const string PartialSupportTitle = "Bluetooth.PartialSupportTitle";
			public const string UnSupportedText = "Bluetooth.UnSupportedText";
			public const string UnSupportedTitle = "Bluetooth.UnSupportedTitle";
		}

		public static class SiteSetup
		{
			public const string InvalidName = "SiteSetup.InvalidName";
		}

		/// <summary>
		/// Same member names as PowerDomainConfiguration but a different prefix, so
		/// "PowerDomainSetup.Warning" and "PowerDomainConfiguration.Warning" are looked up as
		/// separate texts.
		/// </summary>
		public static class PowerDomainSetup
		{
			public const string Warning = "PowerDomainSetup.Warning";
			public const string WarningText = "PowerDomainSetup.WarningText";
		}

		public static class PowerDomainConfiguration
		{
			public const string Warning = "PowerDomainConfiguration.Warning";
			public const string WarningText = "PowerDomainConfiguration.WarningText";
		}

		/// <summary>
		/// Body/Title pair; both keys must be present for the text to be shown instead of its key.
		/// </summary>
		public static class CabinetSetup
		{
			public const string BatteriesInstalledBody = "CabinetSetup.BatteriesInstalledBody";
			public const string BatteriesInstalledTitle = "CabinetSetup.BatteriesInstalledTitle";
		}

		/// <summary>
		/// MissingPhoto and NotInstalled each come as a Text and Title pair.
		/// </summary>
		public static class PlaceTempSensor
		{
			public const string MissingPhotoText = "PlaceTempSensor.MissingPhotoText";
			public const string MissingPhotoTitle = "PlaceTempSensor.MissingPhotoTitle";
			public const string NotInstalledText = "PlaceTempSensor.NotInstalledText";
			public const string NotInstalledTitle = "PlaceTempSensor.NotInstalledTitle";
		}

		public static class InstallBatteries
		{
			public const string CannotContinue = "InstallBatteries.CannotContinue";
			public const string NoBatteriesConfigured = "InstallBatteries.NoBatteriesConfigured";
			public const string PendingConfigurations = "InstallBatteries.PendingConfigurations";
		}

		/// <summary>
		/// Mixes suffixes: CabinetError uses Body/Title while Warning uses Text/Title, so each key
		/// must match its own suffix in the json.
		/// </summary>
		public static class ConfigureGateway
		{
			public const string CabinetErrorBody = "ConfigureGateway.CabinetErrorBody";
			public const string CabinetErrorTitle = "ConfigureGateway.CabinetErrorTitle";
			public const string WarningText = "ConfigureGateway.WarningText";
			public const string WarningTitle = "ConfigureGateway.WarningTitle";
		}

		public static class ConfigureReplace
		{
			public const string ReportIncorrect = "ConfigureReplace.ReportIncorrect";
		}

		public static class PhotoSummary
		{
			public const string Gateway = "PhotoSummary.Gateway";
		}

		public static class Finalize
		{
			public const string BatteriesAddedWithWarning = "Finalize.BatteriesAddedWithWarning";
			public const string BatteriesNotConfiguredInGateway = "Finalize.BatteriesNotConfiguredInGateway";
			public const string GatewayConfigurationTitle = "Finalize.GatewayConfigurationTitle";
			public const string GatewayNotConfigured = "Finalize.GatewayNotConfigured";
			public const string MissingGatewayPhoto = "Finalize.MissingGatewayPhoto";
			public const string MissingPhoto = "Finalize.MissingPhoto";
		}

		public static class Report
		{
			public const string NoConnectionBody = "Report.NoConnectionBody";
		}

		/// <summary>
		/// Three ImageUploadFailed keys plus InternalServerError, each resolved by the same
		/// fallback chain.
		/// </summary>
		public static class ReportUpload
		{
			public const string ImageUploadFailedText = "ReportUpload.ImageUploadFailedText";
			public const string ImageUploadFailedTimeoutText = "ReportUpload.ImageUploadFailedTimeoutText";
			public const string ImageUploadFailedTitle = "ReportUpload.ImageUploadFailedTitle";
			public const string InternalServerError = "ReportUpload.InternalServerError";
		}

		public static class Check
		{
			public const string InstallStatusCharge = "Check.InstallStatusCharge";
			public const string InstallStatusDontInstall = "Check.InstallStatusDontInstall";
			public const string InstallStatusOk = "Check.InstallStatusOk";
			public const string OnlineManualText = "Check.OnlineManualText";
			public const string OpenPage = "Check.OpenPage";
		}

		/// <summary>
		/// Eleven keys, each "Gateway." plus the member name exactly as written here.
		/// </summary>
		public static class Gateway
		{
			public const string AddingInstalledBatteries = "Gateway.AddingInstalledBatteries";
			public const string ClearConfuration = "Gateway.ClearConfuration";
			public const string Completed = "Gateway.Completed";
			public const string Connecting = "Gateway.Connecting";
			public const string Discarding = "Gateway.Discarding";
			public const string Failed = "Gateway.Failed";
			public const string GettingCurrentStatus = "Gateway.GettingCurrentStatus";
			public const string GettingModemConfiguration = "Gateway.GettingModemConfiguration";
			public const string RemovingPreviousBatteries = "Gateway.RemovingPreviousBatteries";
			public const string WaitingForStatusUpdate = "Gateway.WaitingForStatusUpdate";
			public const string WritingModemConfiguration = "Gateway.WritingModemConfiguration";
		}
	}
}
