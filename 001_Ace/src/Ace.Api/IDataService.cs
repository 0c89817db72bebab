using System.Collections.Generic;
using System.Linq;
using Ace.Model;
using Xamarin.Forms;

namespace Ace.Api
{
	/// <summary>
	/// DataService interface.
	/// </summary>
	public interface IDataService
	{
		/// <summary>
		/// Loads the reports from db.
		/// </summary>
		/// <returns>List of <see cref="Report"/>.</returns>
		List<Report> LoadReports();

		/// <summary>
		/// Save the and inserting or updating report in db.
		/// </summary>
		/// <param name="report">Report to save.</param>
		void Save(Report report);

		/// <summary>
		/// Deletes the report from the db.
		/// </summary>
		/// <param name="report">Report to delete.</param>
		void DeleteReport(Report report);
	}
}
