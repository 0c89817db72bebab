namespace Ace.Api.Services
{
	/// <summary>
	/// One endpoint string per cloud operation: authorize, install site, delete report, search
	/// report and upload.
	/// </summary>
	public interface ICloudServiceOption
	{
		/// <value>
		/// RestServices for the grid communication.
		/// </value>
		string EndpointsRestAuthorize { get; }

		/// <value>
		/// RestServices for the grid communication.
		/// </value>
		string EndpointsRestWarehouseInstallsite { get; }

		/// <value>
		/// RestServices for the grid communication.
		/// </value>
		string EndpointsRestWarehouseDeleteReport { get; }

        /// <value>
        /// RestServices for the grid communication.
        /// </value>
        string EndpointsRestSearchReport { get; }

		/// <value>
		/// RestServices for the grid communication.
		/// </value>
		string EndpointsRestUploadFormat { get; }

	}
}
