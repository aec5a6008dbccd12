using System;

/// <summary>
/// Conversions between epoch times, as the server sends them (milliseconds since 1970-01-01 UTC),
/// and DateTime.
/// </summary>
public static class TimeUtil
{
	private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// The result is the UTC time of the epoch value. isUTC marks it as DateTimeKind.Utc;
	/// otherwise its kind is left unspecified, so results from either form can be compared and
	/// subtracted. isInMilliseconds false reads the value as seconds.
	/// </summary>
	public static DateTime EpochToDateTime(long epoch, bool isUTC = false, bool isInMilliseconds = true)
	{
		DateTime dateTime = isInMilliseconds ? Epoch.AddMilliseconds(epoch) : Epoch.AddSeconds(epoch);
		return DateTime.SpecifyKind(dateTime, isUTC ? DateTimeKind.Utc : DateTimeKind.Unspecified);
	}

	/// <summary>
	/// Milliseconds since the epoch. A local time is converted to UTC first; any other kind is
	/// read as UTC.
	/// </summary>
	public static long DateTimeToEpoch(DateTime dateTime)
	{
		if (dateTime.Kind == DateTimeKind.Local)
		{
			dateTime = dateTime.ToUniversalTime();
		}
		return (long)(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc) - Epoch).TotalMilliseconds;
	}
}
