/*
 * Answers cloud calls with canned results and never touches the network. Authenticate,
 * UploadReport and GetReport return already-completed tasks and ignore their pin code, tokens and
 * cancellation tokens. Authenticate always reports success with a fixed AuthResult and HTTP OK.
 * UploadReport always reports a successful upload. GetReport deserializes the embedded JSON sample
 * into a list of Site objects. No state is kept between calls, so they can be made in any order.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using Ace.Common;
using Ace.Common.FileSystem;
using System.Threading;
using Ace.Api.Services;
using Ace.Model.CloudReport;
using System.Net;

namespace Ace.Api.Services.Stub
{
	/// <summary>
	/// Implements ICloudService without making any network request.
	/// </summary>
	public class CloudService : ICloudService
	{
		/// <summary>
		/// Accepts any pin code, including null or empty, because the argument is never read, so
		/// callers checking the status code or AuthResult always see a successful login.
		/// </summary>
		public Task<Tuple<AuthResult, HttpStatusCode>> Authenticate(string pinCode, CancellationToken token)
		{
			// Task.FromResult hands back a completed task, so awaiting it continues at once and
			// cancellation cannot interrupt it.
			return Task.FromResult(new Tuple<AuthResult, HttpStatusCode>(new AuthResult
				{
					AuthCode = "00000000-0000-0000-0000-000000000000",
					Name = "Stub User",
					CustomerName = "norvaLia Sweden"
				}, HttpStatusCode.OK));
		}

		/// <summary>
		/// Neither the token nor the report data is inspected, so empty or malformed report text
		/// still yields success.
		/// </summary>
		public Task<Tuple<bool, string, HttpStatusCode>> UploadReport(string token, string data, CancellationToken cancellationToken)
		{
			// Item1 true marks success, Item2 is an empty message and Item3 is OK; callers reading
			// Item2 get an empty string, not null.
			return Task.FromResult(new Tuple<bool, string, HttpStatusCode>(true, "", HttpStatusCode.OK));
		}

	    public Task<IList<Site>> GetReports(string token, CancellationToken cancellationToken)
	    {
	        throw new NotImplementedException();
	    }

	    /// <summary>
	    /// The serial number filter is ignored: every call returns the same one-site list whatever
	    /// batterySerialNumber holds.
	    /// </summary>
	    public Task<Tuple<IList<Site>, HttpStatusCode>> GetReport(string token, string batterySerialNumber, CancellationToken cancellationToken)
	    {
	       // JSON is parsed again on every call, so each caller gets its own new Site objects and
	       // may change them without affecting later calls.
	       return Task.FromResult(new Tuple<IList<Site>, HttpStatusCode>(JsonConvert.DeserializeObject<List<Site>>(JSON), HttpStatusCode.OK));
		}

	    public Task<bool> DeleteReport(string token, Guid reportId, CancellationToken cancellationToken)
	    {
	        throw new NotImplementedException();
	    }

	    public Task<HttpStatusCode?> UploadPhoto(string authCode, Guid reportId, string filename, byte[] data, CancellationToken token)
	    {
	        throw new NotImplementedException();
	    }

		public Task<HttpStatusCode?> UploadPhoto(string authCode, Guid reportId, string filename, Stream stream, CancellationToken token)
		{
		    throw new NotImplementedException();
		}

	    /// <summary>
	    /// A single site report as a JSON array: one power domain holding one cabinet of one shelf
	    /// and one string, with four installed batteries in positions 1 to 4. The embedded \r\n
	    /// line breaks are only whitespace to the parser.
	    /// </summary>
	    private const string JSON = "[\r\n  {\r\n    \"timestamp\": \"1480494235119\",\r\n    \"id\": \"17046d43-6ab9-46e2-ae8a-6efecc01bc72\",\r\n    \"powerdomains\": [\r\n      {\r\n        \"id\": \"d7e27661-6b0e-492f-9c5a-28026eaea44e\",\r\n        \"cabinets\": [\r\n          {\r\n            \"placement\": \"Indoor\",\r\n            \"ventilationtubesinstalled\": false,\r\n            \"electricalsetupverifiedtorque\": false,\r\n            \"numberofbatteriespershelf\": 4,\r\n            \"gatewayconfigured\": false,\r\n            \"shelves\": 1,\r\n            \"batteries\": [\r\n              {\r\n                \"positioninstring\": 1,\r\n                \"shelfnumber\": 1,\r\n                \"addedwithwarning\": false,\r\n                \"status\": \"Installed\",\r\n                \"macaddress\": \"701dc4000046\",\r\n                \"bb_fw_version\": \"0.8\",\r\n                \"confirmedgatewayconnection\": true,\r\n                \"serial_number\": \"JD1748949527\",\r\n                \"stringnumber\": 1,\r\n                \"voltage\": 0,\r\n                \"positiononshelf\": 1,\r\n                \"installdate\": 1480493837962,\r\n                \"temp\": 20.66\r\n              },\r\n              {\r\n                \"positioninstring\": 2,\r\n                \"shelfnumber\": 1,\r\n                \"addedwithwarning\": false,\r\n                \"status\": \"Installed\",\r\n                \"macaddress\": \"701dc4000051\",\r\n                \"bb_fw_version\": \"0.8\",\r\n                \"confirmedgatewayconnection\": true,\r\n                \"serial_number\": \"JD1928895434\",\r\n                \"stringnumber\": 1,\r\n                \"voltage\": 0,\r\n                \"positiononshelf\": 2,\r\n                \"installdate\": 1480493859480,\r\n                \"temp\": 20.11\r\n              },\r\n              {\r\n                \"positioninstring\": 3,\r\n                \"shelfnumber\": 1,\r\n                \"addedwithwarning\": false,\r\n                \"status\": \"Installed\",\r\n                \"macaddress\": \"701dc4000047\",\r\n                \"bb_fw_version\": \"0.8\",\r\n                \"confirmedgatewayconnection\": true,\r\n                \"serial_number\": \"JD1243246865\",\r\n                \"stringnumber\": 1,\r\n                \"voltage\": 0,\r\n                \"positiononshelf\": 3,\r\n                \"installdate\": 1480493879146,\r\n                \"temp\": 20.55\r\n              },\r\n              {\r\n                \"positioninstring\": 4,\r\n                \"shelfnumber\": 1,\r\n                \"addedwithwarning\": false,\r\n                \"status\": \"Installed\",\r\n                \"macaddress\": \"701dc4000044\",\r\n                \"bb_fw_version\": \"0.8\",\r\n                \"confirmedgatewayconnection\": true,\r\n                \"serial_number\": \"JD1148699173\",\r\n                \"stringnumber\": 1,\r\n                \"voltage\": 0,\r\n                \"positiononshelf\": 4,\r\n                \"installdate\": 1480493895856,\r\n                \"temp\": 20.33\r\n              }\r\n            ],\r\n            \"strings\": 1,\r\n            \"activecooling\": true,\r\n            \"id\": \"f8eacf11-6110-428c-bfca-9988cdb5003c\",\r\n            \"name\": \"Cabinet 1\",\r\n            \"electricalsetuptooltype\": \"Manual\",\r\n            \"installdate\": 1480493733037,\r\n            \"installedtempsensor\": true,\r\n            \"ventilationtubes\": false\r\n          }\r\n        ],\r\n        \"gatewaydevicename\": \"701DC4F0BE1F\",\r\n        \"name\": \"Power Domain 1\",\r\n        \"gatewayfirmwareversion\": \"NA\",\r\n        \"reservetimedesign\": 6,\r\n        \"installdate\": 1480493730364,\r\n        \"gatewayserialnumber\": \"XZ9000000212\",\r\n        \"reservetimemin\": 3\r\n      }\r\n    ],\r\n    \"created\": 1480493730310,\r\n    \"complete\": false,\r\n    \"name\": \"T314024\",\r\n    \"appplatform\": \"iOS\",\r\n    \"customerUuid\": \"2f3db3af-cf84-4515-9435-3c27ddab5f46\",\r\n    \"reporttype\": \"Install\",\r\n    \"appversion\": \"1.0.6\",\r\n    \"longitude\": 10.5,\r\n    \"latitude\": 50.5,\r\n    \"appdevicemodel\": \"iPhone\"\r\n  }\r\n]";
    }
}
