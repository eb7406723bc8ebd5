using System;

// Server dates are Unix timestamps in milliseconds (UTC).
// Weeks start on Monday (UTC); daily, weekly and monthly resets happen at 00:00 UTC.
public static class DateUtil
{
    private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static long GetCurrentUnixTimestamp()
    {
        return ConvertDateTimeToUnixTimestamp(DateTime.UtcNow);
    }

    public static long ConvertDateTimeToUnixTimestamp(DateTime dateTime)
    {
        return (long)(dateTime.ToUniversalTime() - UNIX_EPOCH).TotalMilliseconds;
    }

    public static long AddMinutesToUnixTimestamp(long unixTimestamp, int minutes)
    {
        return unixTimestamp + minutes * 60000L;
    }

    // Local time, to compare with DateTime.Now.
    public static DateTime UnixTimeStampToDateTime(long unixTimestamp)
    {
        return UnixTimeStampToDateTimeUtc(unixTimestamp).ToLocalTime();
    }

    public static DateTime UnixTimeStampToDateTimeUtc(long unixTimestamp)
    {
        return UNIX_EPOCH.AddMilliseconds(unixTimestamp);
    }

    public static DateTime GetStartOfDayUTCWithDayOffSet(int dayOffset)
    {
        return DateTime.UtcNow.Date.AddDays(dayOffset);
    }

    public static DateTime GetStartOfNextDayUtc()
    {
        return GetStartOfDayUTCWithDayOffSet(1);
    }

    public static DateTime GetStartOfNextWeekUtc()
    {
        DateTime today = DateTime.UtcNow.Date;
        return today.AddDays(8 - GetDayOfWeek(today));
    }

    public static DateTime GetStartOfNextMonthUtc()
    {
        DateTime now = DateTime.UtcNow;
        return new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(1);
    }

    // Monday = 1 ... Sunday = 7.
    public static int GetDayOfWeek(DateTime date)
    {
        return date.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)date.DayOfWeek;
    }

    // Index (1-5) of the Monday-to-Sunday week in the month its Monday falls in,
    // so it stays the same for the whole week until the weekly reset.
    public static int GetFullWeekOfMonth(DateTime date)
    {
        DateTime monday = date.Date.AddDays(1 - GetDayOfWeek(date));
        return (monday.Day - 1) / 7 + 1;
    }

    // "2d 03:04:05", or "03:04:05" under a day.
    public static string GetDuration(TimeSpan duration)
    {
        if (duration < TimeSpan.Zero)
        {
            duration = TimeSpan.Zero;
        }

        string time = string.Format("{0:00}:{1:00}:{2:00}", duration.Hours, duration.Minutes, duration.Seconds);
        if (duration.Days > 0)
        {
            return duration.Days + "d " + time;
        }
        return time;
    }

    // The two largest units: "2d 3h", "3h 4m" or "4m 5s".
    public static string GetDurationShort(TimeSpan duration)
    {
        if (duration < TimeSpan.Zero)
        {
            duration = TimeSpan.Zero;
        }

        if (duration.Days > 0)
        {
            return duration.Days + "d " + duration.Hours + "h";
        }
        if (duration.Hours > 0)
        {
            return duration.Hours + "h " + duration.Minutes + "m";
        }
        return duration.Minutes + "m " + duration.Seconds + "s";
    }
}
