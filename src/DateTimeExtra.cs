/// <summary>
/// The time stamp of the debug tools (MyDebug.GetTime) as an extension.
/// </summary>
public static class DateTimeExtra
{
    public static string GetTime(this System.DateTime time)
    {
        return MyDebug.GetTime(time);
    }
}
