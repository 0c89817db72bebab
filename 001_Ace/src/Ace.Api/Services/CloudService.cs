/*
 * Wraps the cloud server's REST endpoints for sign-in and installation-site reports. Each report
 * call first passes its token to SetCurrentToken, which writes it into the shared HTTP client's
 * default authorization header and a cookie. Only then does the call send its request through
 * IHttpService, to an endpoint taken from ICloudServiceOption. Results come back either as tuples
 * pairing the payload with the HTTP status, or as null when the status is not OK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Ace.Model.CloudReport;
// ReSharper disable UnusedAutoPropertyAccessor.Local
// ReSharper disable MemberCanBePrivate.Local
// ReSharper disable UnusedMemberInSuper.Global
// ReSharper disable UnusedMemberInSuper.Global
// ReSharper disable UnusedAutoPropertyAccessor.Global
// ReSharper disable ClassNeverInstantiated.Global
// ReSharper disable ClassNeverInstantiated.Local

namespace Ace.Api.Services
{
  public class CloudService : ICloudService
  {
    /// <summary>
    /// This HTTP service is shared state: headers and cookies set on its client stay in place for
    /// every later request.
    /// </summary>
    private readonly IHttpService _httpService;
    private readonly ICloudServiceOption _cloudServiceOption;

    public CloudService(IHttpService httpService, ICloudServiceOption cloudServiceOption)
    {
      _httpService = httpService;
      _cloudServiceOption = cloudServiceOption;
    }

    /// <summary>
    /// Authenticates the metod with cloud server.
    /// If return null then somthing wrong with authentication process.
    /// </summary>
    /// <param name="pinCode">The pin code.</param>
    /// <param name="token">The token.</param>
    /// <returns>System.Threading.Tasks.Task&lt;System.Tuple&lt;Ace.Api.Models.Cloud.Authorize.AuthResult, System.Net.HttpStatusCode&gt;&gt;.</returns>
    /// <exception cref="System.ArgumentNullException">pinCode;Invalid pin code</exception>
    // ReSharper disable once UnusedMember.Global
    public async Task<Tuple<AuthResult, HttpStatusCode>> Authenticate(string pinCode, CancellationToken token)
    {
      // Both null and empty pin codes are rejected before any request is sent.
      if (string.IsNullOrEmpty(pinCode))
      {
        throw new ArgumentNullException(nameof(pinCode), "Invalid pin code");
      }

      // The pin is sent as the single form field "otp".
      var httpAuthResultTuple =
        await _httpService.PostFormEncoded<AuthResult>(_cloudServiceOption.EndpointsRestAuthorize,
                                                       new Dictionary<string, string>() {{"otp", pinCode}}, token);

      // Any status other than OK gives null rather than a tuple, so callers must check for null.
      // The HTTP service's (status, result) order is swapped here to (result, status).
      return httpAuthResultTuple.Item1 == HttpStatusCode.OK
               ? new Tuple<AuthResult, HttpStatusCode>(httpAuthResultTuple.Item2, httpAuthResultTuple.Item1)
               : null;
    }

    /// <summary>
    /// Uploads the report.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="data">The data.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Task&lt;Tuple&lt;bool, string, HttpStatusCode&gt;&gt;.</returns>
    public async Task<Tuple<bool, string, HttpStatusCode>> UploadReport(
      string token,
      string data,
      CancellationToken cancellationToken)
    {
      SetCurrentToken(token);

      var result = await _httpService.Put(_cloudServiceOption.EndpointsRestWarehouseInstallsite,
                                          data,
                                          cancellationToken);

      // The string part is the status enum's name, such as "OK" or "NotFound". The flag is true
      // only for OK.
      return new Tuple<bool, string, HttpStatusCode>(result == HttpStatusCode.OK, result.ToString(), result);
    }


    public async Task<IList<Site>> GetReports(string token, CancellationToken cancellationToken)
    {
      SetCurrentToken(token);

      var result =
        await
        _httpService.GetJson<List<Site>>(
                                         _cloudServiceOption.EndpointsRestWarehouseInstallsite,
                                         cancellationToken);

      // A non-OK response returns null rather than an empty list.
      if (result.Item1 == HttpStatusCode.OK)
      {
        return result.Item2;
      }

      return null;
    }
    
    public async Task<Tuple<IList<Site>,HttpStatusCode>> GetReport(string token,string batterySerialNumber, CancellationToken cancellationToken)
    {
      SetCurrentToken(token);

      var result =
        await
          _httpService.GetJson<List<Site>>(
            string.Format(_cloudServiceOption.EndpointsRestSearchReport,batterySerialNumber),
            cancellationToken);

      // Unlike GetReports, this returns the list together with the status whatever the status is,
      // so callers must use the status to decide whether the list is usable.
      return new Tuple<IList<Site>, HttpStatusCode>( result.Item2, result.Item1);
    }

    public async Task<bool> DeleteReport(string token, Guid reportId, CancellationToken cancellationToken)
    {
      SetCurrentToken(token);

      // The report id is appended directly to the delete endpoint text, so that text has to end
      // with its own separator.
      return await _httpService.Delete(
                              $"{_cloudServiceOption.EndpointsRestWarehouseDeleteReport}{reportId}",
                              cancellationToken);
    }

    public async Task<HttpStatusCode?> UploadPhoto(string authCode, Guid reportId, string filename, Stream stream, CancellationToken token)
    {
      SetCurrentToken(authCode);

      // The upload format string gets the report id as argument 0 and the file name as argument 1.
      return await _httpService.PostData(string.Format(_cloudServiceOption.EndpointsRestUploadFormat, reportId, filename), stream, token);
    }

    /// <summary>
    /// Sets the current token.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <exception cref="System.NullReferenceException">authCode must be set</exception>
    private void SetCurrentToken(string token)
    {
      // A null token throws NullReferenceException; an empty token is not rejected.
      if (token == null)
      {
        throw new NullReferenceException("authCode must be set");
      }

      // Removing first keeps a single authorization value, since Add alone would add to a value
      // left by an earlier call.
      _httpService
        .HttpClient
        .DefaultRequestHeaders
        .Remove("authorization");

      _httpService
        .HttpClient
        .DefaultRequestHeaders
        .Add("authorization", $"Bearer {token}");

      // The token is also sent as the KBSID cookie for the client's base address.
      _httpService
        .CookieContainer
        .SetCookies(_httpService.HttpClient.BaseAddress,
                    $"KBSID={token}");
    }

    /// <summary>
    /// Lowercases every JSON property name, so "FirmwareVersion" becomes "firmwareversion".
    /// ReportService uses it when serializing reports.
    /// </summary>
    public class LowercaseContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
    {
      // ReSharper disable once RedundantOverridenMember
      protected override string ResolvePropertyName(string propertyName)
      {
        // ReSharper disable once ArrangeStaticMemberQualifier
        return propertyName.ToLower();
      }
    }
  }
}
