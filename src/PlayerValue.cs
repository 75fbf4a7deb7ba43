/*
 * Holds one player's seat position, account IDs, inventory and play, seat and connection types,
 * and is serializable. The first constructor takes every type as a raw byte and casts it to its
 * enum. The second derives the play type from the position alone.
 */
using System;

[Serializable]
public class PlayerValue
{
    public byte position;
    public EnumPlayType enPlayType;
    public EnumSeatType enSeatType;
    public EnumConType enConType;
    public string PlayfabID;
    public string FacebookID;
    public PlayerInvent Invent;

    public PlayerValue(byte bpos, string splayfabid, string sfacebookid, byte bplaytype, byte bseattype, byte bcontype, PlayerInvent invent)
    {
        Invent = invent;
        position = bpos;
        // Null IDs become empty strings here. The other constructor keeps them as given.
        PlayfabID = splayfabid == null ? string.Empty : splayfabid;
        FacebookID = sfacebookid == null ? string.Empty : sfacebookid;
        enPlayType = (EnumPlayType)bplaytype;
        enSeatType = (EnumSeatType)bseattype;
        enConType = (EnumConType)bcontype;
    }

    public PlayerValue(byte bpos, string splayfabid, string sfacebookid, PlayerInvent invent)
    {
        PlayfabID = splayfabid;
        FacebookID = sfacebookid;
        Invent = invent;
        // Seat and connection types keep their default values along this path.
        SetPos(bpos);
    }

    public void SetPos(byte bpos)
    {
        position = bpos;
        // Position 0 gives Guest and any other position gives Wait. For example, SetPos(3) sets
        // Wait.
        if (bpos == 0)
        {
            enPlayType = EnumPlayType.Guest;
        }
        else
        {
            enPlayType = EnumPlayType.Wait;
        }
    }
}
