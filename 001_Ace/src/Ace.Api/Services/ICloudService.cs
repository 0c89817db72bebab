using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ace.Model.CloudReport;

namespace Ace.Api.Services
{
	/// <summary>
	/// Wraps the cloud calls. Most results carry the HttpStatusCode beside the payload, so callers
	/// can tell why a call failed. GetReports and DeleteReport return no status code. Authenticate
	/// takes only the pin code. The other calls take a token string first, which UploadPhoto names
	/// authCode. UploadPhoto's status code is nullable, so callers must handle a missing value as
	/// well as each code.
	/// </summary>
	public interface ICloudService
	{
		/// <summary>
		/// Authenticate the specified pinCode, token and cancellationToken.
		/// </summary>
		/// <param name="pinCode">Pin code.</param>
		/// <param name="token">Token.</param>
		Task<Tuple<AuthResult, HttpStatusCode>> Authenticate(string pinCode, CancellationToken token);

		/// <summary>
		/// Uploads the report.
		/// </summary>
		/// <returns>The report.</returns>
		/// <param name="token">Token.</param>
		/// <param name="data">Data.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		Task<Tuple<bool, string, HttpStatusCode>> UploadReport(string token, string data, CancellationToken cancellationToken);

		/// <summary>
		/// Gets all reports.
		/// </summary>
		/// <returns>The reports.</returns>
		/// <param name="token">Token.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		Task<IList<Site>> GetReports(string token, CancellationToken cancellationToken);

		/// <summary>
		/// Gets the report filtered by battery serial number.
		/// </summary>
		/// <returns>The report.</returns>
		/// <param name="token">Token.</param>
		/// <param name="batterySerialNumber">Battery serial number.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		Task<Tuple<IList<Site>, HttpStatusCode>> GetReport(string token, string batterySerialNumber, CancellationToken cancellationToken);

		/// <summary>
		/// Deletes the report with the specific id.
		/// </summary>
		/// <returns>Boolean</returns>
		/// <param name="reportId">Report Id.</param>
		/// <param name="token">Token.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		Task<bool> DeleteReport(string token, Guid reportId, CancellationToken cancellationToken);

		/// <summary>
		/// Uploads the photo.
		/// </summary>
		/// <returns>The photo.</returns>
		/// <param name="authCode">Auth code.</param>
		/// <param name="reportId">Report Id.</param>
		/// <param name="filename">Filename.</param>
		/// <param name="stream">Data.</param>
		/// <param name="token">Token.</param>
		Task<HttpStatusCode?> UploadPhoto(string authCode, Guid reportId, string filename, Stream stream, CancellationToken token);
	}
}
