namespace Ace.Common
{
	/// <summary>
	/// Site report types. The ultimate report is the install report: it documents the site with photos,
	/// which are uploaded with it.
	/// </summary>
	public static class SiteReportType
	{
		/// <summary>
		/// Report with photos.
		/// </summary>
		public const ReportType ULTIMATE = ReportType.Install;
	}
}
