/// <summary>
/// Reads a room's settings back from its custom properties.
/// </summary>
public static class RoomInfoHelper
{
    /// <summary>
    /// Starts from GetDefault, so each property missing from the room keeps its default: empty
    /// strings, an empty bet array, zero time, bets and bet option, and a random room number from
    /// 1000 to 9999.
    /// </summary>
    public static RoomInfoStruct GetInfo(RoomInfo room)
    {
        var info = RoomInfoStruct.GetDefault();
        var properties = room.CustomProperties;
        info.name = room.Name;
        if (properties.ContainsKey("p")) info.password = (string)properties["p"];
        // The casts unbox, so "t" and "b" must hold bytes, as GetRoomOption stores them.
        if (properties.ContainsKey("t")) info.time = (byte)properties["t"];
        if (properties.ContainsKey("b")) info.betOption = (byte)properties["b"];
        if (properties.ContainsKey("min")) info.betMin = (int)properties["min"];
        if (properties.ContainsKey("max")) info.betMax = (int)properties["max"];
        if (properties.ContainsKey("bv")) info.betValues = (int[])properties["bv"];
        if (properties.ContainsKey("rn")) info.number = (int)properties["rn"];
        if (properties.ContainsKey("us")) info.users = (string)properties["us"];
        return info;
    }
}
