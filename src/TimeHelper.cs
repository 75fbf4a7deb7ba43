using System;
using System.Globalization;

/// <summary>
/// UTC time as an ISO 8601 string (the form the server parses) and back.
/// </summary>
public static class TimeHelper
{
    const string Format = "yyyy-MM-ddTHH:mm:ss.fffZ";

    public static string TimeToString(DateTime time)
    {
        if (time.Kind == DateTimeKind.Local)
            time = time.ToUniversalTime();
        return time.ToString(Format, CultureInfo.InvariantCulture);
    }

    public static DateTime StringToTime(string time)
    {
        return DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
    }
}
