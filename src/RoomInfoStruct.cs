using System;
using ExitGames.Client.Photon;

/// <summary>
/// A table's settings, kept in the room's custom properties: "t" time and "b" bet option as bytes,
/// "min"/"max" the bet range, "bv" the bet values, "rn" the room number, "p" the 4-digit password
/// and "us" the packed list of the seated players.
/// </summary>
[Serializable]
public struct RoomInfoStruct
{
    public string name;
    public string password;
    public byte time;
    public byte betOption;
    public int betMin;
    public int betMax;
    public int number;
    public int[] betValues;
    public string users;

    public const byte MaxSeat = 10;

    /// <summary>
    /// A dealer must hold 45 times the highest bet.
    /// </summary>
    public int MinimumDealerMoneyNeed { get { return betMax * 45; } }

    /// <summary>
    /// A hand must cover 5 times the lowest bet.
    /// </summary>
    public int MinimumClientMoneyNeed { get { return betMin * 5; } }

    public static RoomInfoStruct GetDefault()
    {
        return new RoomInfoStruct()
        {
            name = string.Empty,
            password = string.Empty,
            betValues = new int[0],
            users = string.Empty,
            number = UnityEngine.Random.Range(1000, 10000),
        };
    }

    /// <summary>
    /// Takes the bet values of the chosen tier.
    /// </summary>
    public void UpdateBetOption()
    {
        betValues = Pokdeng.BetUI.BetData.buttons[betOption].values;
    }

    /// <summary>
    /// The step between two bet options, so that the highest option bets betMax.
    /// </summary>
    public int GetBetMultiply(int option_max)
    {
        if (option_max <= 0)
            return 0;
        return (betMax - betMin) / option_max;
    }

    /// <summary>
    /// RoomScript puts one digit in front of the packed list, so the first entry also matches
    /// without its leading digit.
    /// </summary>
    public bool IsInRoom(string username)
    {
        if (string.IsNullOrEmpty(username))
            return false;
        string[] list = RoomHelper.GetUsers(users);
        for (int i = 0; i < list.Length; i++)
        {
            if (list[i] == username || (i == 0 && char.IsDigit(list[i][0]) && list[i].Substring(1) == username))
                return true;
        }
        return false;
    }

    public bool IsRoomFull()
    {
        return RoomHelper.GetUsers(users).Length >= MaxSeat;
    }

    public RoomOptions GetRoomOption()
    {
        var properties = new Hashtable()
        {
            { "p", password },
            { "t", time },
            { "b", betOption },
            { "min", betMin },
            { "max", betMax },
            { "bv", betValues },
            { "rn", number },
            { "us", users },
        };
        return new RoomOptions()
        {
            MaxPlayers = MaxSeat,
            IsVisible = true,
            IsOpen = true,
            CleanupCacheOnLeave = false,
            CustomRoomProperties = properties,
            CustomRoomPropertiesForLobby = new string[] { "p", "t", "b", "min", "max", "bv", "rn", "us" },
        };
    }
}
