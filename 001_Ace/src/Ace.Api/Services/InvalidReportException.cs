/*
 * Exception carrying only a message; ReportService throws it for a power domain without a gateway
 * address.
 */
using System;

namespace Ace.Api.Services
{
  public class InvalidReportException : Exception
  {
    public InvalidReportException(string message) : base(message) { }
  }
}
