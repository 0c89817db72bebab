using System;

namespace Ace.Common.Extensions
{
	/// <summary>
	/// Conversions between dates and the milliseconds since the Unix epoch that the battery cloud uses.
	/// </summary>
	public static class DateTimeExtensions
	{
		public static long ToMilliSecondsFromUnixEpoch(this DateTimeOffset dateTime)
		{
			return dateTime.ToUnixTimeMilliseconds();
		}

		public static DateTimeOffset ToDateTimeFromUnixEpochMilliseconds(this long milliseconds)
		{
			return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds);
		}
	}
}
