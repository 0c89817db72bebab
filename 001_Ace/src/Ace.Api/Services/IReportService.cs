using System;
using Newtonsoft.Json;
using Ace.Model.CloudReport;

namespace Ace.Api.Services
{
	/// <summary>
	/// Maps between local Ace.Model types and the Ace.Model.CloudReport types that ICloudService
	/// exchanges. The Create methods and GenerateReport go from local to cloud form, and
	/// GenerateSite converts back. JsonSettings are exposed so the same serializer settings can be
	/// used elsewhere.
	/// </summary>
	public interface IReportService
	{
		/// <value> The JSON serializer settings.</value>
		JsonSerializerSettings JsonSettings { get; }

		/// <summary>
		/// Creates the site report.
		/// </summary>
		/// <returns>SiteReport.</returns>
		/// <param name="site">Site.</param>
		/// <param name="reportId">Optional reportID for the site report</param>
		Site CreateSiteReport(Ace.Model.Site site, Guid? reportId = null);

		/// <summary>
		/// Creates the cabinet report.
		/// </summary>
		/// <returns>CabinetReport.</returns>
		/// <param name="cabinet">Cabinet.</param>
		/// <param name="cabinetId">Optional cabinetID for the cabinet report</param>
		Cabinet CreateCabinetReport(Ace.Model.Cabinet cabinet, Guid? cabinetId = null);

		/// <summary>
		/// Creates the power domain report.
		/// </summary>
		/// <returns>PowerDomainReport.</returns>
		/// <param name="powerDomain">Power domain.</param>
		/// <param name="powerDomainId">Optional PowerDomainID for the powerDomain report</param>
		PowerDomain CreatePowerDomainReport(Ace.Model.PowerDomain powerDomain, Guid? powerDomainId = null);

		/// <summary>
		/// Creates the battery report.
		/// </summary>
		/// <returns>BatteryReport.</returns>
		/// <param name="battery">Battery.</param>
		Battery CreateBatteryReport(Ace.Model.Battery battery);

		/// <summary>
		/// Generates the report.
		/// </summary>
		/// <returns>The report.</returns>
		/// <param name="site">Site.</param>
		string GenerateReport(Site site);

		/// <summary>
		/// Generates the site.
		/// </summary>
		/// <returns>The site.</returns>
		/// <param name="site">Site.</param>
		Ace.Model.Site GenerateSite(Site site);
	}
}
