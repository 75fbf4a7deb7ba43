/// <summary>
/// The room's user list ("us" property) packed into one comma separated string and back.
/// </summary>
public static class RoomHelper
{
    public static string Pack(string[] users)
    {
        return string.Join(",", users);
    }

    public static string[] GetUsers(string packed)
    {
        return packed.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
    }
}
