/*
 * Keeps a room-wide table of players, keyed by name, in step across Photon clients and splits it
 * into seated players and guests for display. Joins, leaves and rejoins go through
 * ToAddOrRemovePlayer, which acts only on the master client: each client asks the master to
 * register it by RPC, and the master assigns a seat and republishes. The writing side of
 * OnPhotonSerializeView flattens allPlayerDict into fixed-size parallel arrays. Readers rebuild
 * the dictionary from those arrays and call UpdatePlayerList, which fills the table and guest
 * dictionaries and fires the change events. It then lays out a local view in which the local
 * player appears at seat 5.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;

using UnityEngine;
using Photon;
using ExitGames.Client.Photon;

public class PhoPlayerSync : Photon.PunBehaviour
{
    /// <summary>
    /// Holds playerMoneyDict, the per-name PlayerInvent table that this class fills when adding a
    /// player and reads back when deserializing.
    /// </summary>
    public PhoInventSync    inSync;
    /// <summary>
    /// Its enState decides whether a leaving player is removed at once or kept in place as
    /// disconnected.
    /// </summary>
    public PhoStateSync     stSync;

    /// <summary>
    /// Number of filled leading slots in the send arrays; slots from this index up to
    /// bMaxPlayerInRoom are blanks.
    /// </summary>
    private byte                bArrayCount;
    /// <summary>
    /// These seven parallel arrays form the wire layout of allPlayerDict, and slot i in each of
    /// them belongs to the same player.
    /// </summary>
    private string[]            allPlayerKeySendArray;
    private byte[]              allPlayerPosSendArray;
    private byte[]              allPlayerPlayTypeSendArray;
    private byte[]              allPlayerSeatTypeSendArray;
    private byte[]              allPlayerConTypeSendArray;
    private string[]            allPlayerPlayfabIDSendArray;
    private string[]            allPlayerFacebookIDSendArray;

    /// <summary>
    /// Sizes every send array; kept out of Unity serialization so the initializer value applies
    /// rather than an Inspector value, and both ends of the stream must agree on it.
    /// </summary>
    [NonSerialized]
    public byte                 bMaxPlayerInRoom = 15;

    /// <summary>
    /// Every player in the room by name, seated or not; position 0 marks a guest, any other
    /// position a table seat.
    /// </summary>
    public Dictionary<string, PlayerValue> allPlayerDict;
    public Dictionary<string, PlayerValue> GuestPlayerDict;
    public Dictionary<string, PlayerValue> TablePlayerDict;
    public Dictionary<string, PlayerValue> LocalShowPlayerDict;

    /// <summary>
    /// Seat slots in seat order, indexed by position - 1, so it needs at least bTablePlayerMax
    /// entries.
    /// </summary>
    public List<PDPosition>     pdPositionList;

    public string               sLocalPlayerName;
    /// <summary>
    /// Refreshed from allPlayerDict by UpdatePlayerList; it keeps its old value while the local
    /// name is absent.
    /// </summary>
    public byte                 bLocalPlayerSeat;

    public PlayerValueEvent     OnTablePlayerChange;
    public PlayerValueEvent     OnGuestPlayerChange;

    /// <summary>
    /// Reused buffers that UpdatePlayerList clears and refills; the public GuestPlayerDict and
    /// TablePlayerDict point at these same instances.
    /// </summary>
    private Dictionary<string, PlayerValue> guestDict;
    private Dictionary<string, PlayerValue> tableDict;
    /// <summary>
    /// FacebookIDs of seated players, which the master client publishes as the packed room property
    /// "us".
    /// </summary>
    private List<string>        sFacebookList;

    public string               sDealerPFID;
    public List<string>         playerPFIDList;

    public string               sDealerName;
    public List<string>         playerNameList;

    /// <summary>
    /// Per-name flags for the SendManager methods: true once SendManagerAdd has seen that name
    /// since the last SendManagerClear.
    /// </summary>
    public Dictionary<string, bool>   playerNameDict;
    /// <summary>
    /// Time gathered toward the next SendManagerCal check, reset to 0 each time it reaches
    /// fTimeSMMax.
    /// </summary>
    private float               fTimeSM;
    private float               fTimeSMMax = 0.5f;

    /// <summary>
    /// Seats run 1 to this value; SetLocalShowPosition walks all of them, while RPCRegisterPlayer
    /// hands out 10 first and then 1 to bTablePlayerMax - 1.
    /// </summary>
    public byte                 bTablePlayerMax = 10;
    
    /// <summary>
    /// Must run before any serialization, since OnPhotonSerializeView indexes these arrays on both
    /// the writing and reading side; unused string slots start as string.Empty rather than null.
    /// </summary>
    public void InitialSendArray()
    {
        allPlayerKeySendArray           = new string[bMaxPlayerInRoom];
        allPlayerPosSendArray           = new byte[bMaxPlayerInRoom];
        allPlayerPlayTypeSendArray      = new byte[bMaxPlayerInRoom];
        allPlayerSeatTypeSendArray      = new byte[bMaxPlayerInRoom];
        allPlayerConTypeSendArray       = new byte[bMaxPlayerInRoom];
        allPlayerPlayfabIDSendArray     = new string[bMaxPlayerInRoom];
        allPlayerFacebookIDSendArray    = new string[bMaxPlayerInRoom];

        for (int i = 0; i < bMaxPlayerInRoom; i++)
        {
            allPlayerKeySendArray[i]        = string.Empty;
            allPlayerPosSendArray[i]        = 0;
            allPlayerPlayTypeSendArray[i]   = 0;
            allPlayerSeatTypeSendArray[i]   = 0;
            allPlayerConTypeSendArray[i]    = 0;
            allPlayerPlayfabIDSendArray[i]  = string.Empty;
            allPlayerFacebookIDSendArray[i] = string.Empty;
        }
    }

    /// <summary>
    /// The write path sends the count and then all bMaxPlayerInRoom slots, seven values each, so
    /// every update carries the same 1 + 15 × 7 = 106 items. The read path takes them in exactly
    /// that order and casts each back, so the order of SendNext calls and the field types must
    /// match.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            // Arrays are refilled from the dictionary on each write, so they reflect allPlayerDict
            // at send time.
            ToDictPlayerValueSerialize();
            stream.SendNext(bArrayCount);
            // Blank slots are sent too, which keeps the stream length fixed whatever bArrayCount
            // is.
            for(int i = 0; i < bMaxPlayerInRoom; i++) 
            {
                stream.SendNext(allPlayerKeySendArray[i]);
                stream.SendNext(allPlayerPosSendArray[i]);
                stream.SendNext(allPlayerPlayTypeSendArray[i]);
                stream.SendNext(allPlayerSeatTypeSendArray[i]);
                stream.SendNext(allPlayerConTypeSendArray[i]);
                stream.SendNext(allPlayerPlayfabIDSendArray[i]);
                stream.SendNext(allPlayerFacebookIDSendArray[i]);
            }
        }
        else
        {
            bArrayCount = (byte)stream.ReceiveNext();
            for (int i = 0; i < bMaxPlayerInRoom; i++)
            {
                allPlayerKeySendArray[i]        = (string)stream.ReceiveNext();
                allPlayerPosSendArray[i]        = (byte)stream.ReceiveNext();
                allPlayerPlayTypeSendArray[i]   = (byte)stream.ReceiveNext();
                allPlayerSeatTypeSendArray[i]   = (byte)stream.ReceiveNext();
                allPlayerConTypeSendArray[i]    = (byte)stream.ReceiveNext();
                allPlayerPlayfabIDSendArray[i]  = (string)stream.ReceiveNext();
                allPlayerFacebookIDSendArray[i] = (string)stream.ReceiveNext();
            }

            // The dictionary is rebuilt only after every slot is read, and only then are the split
            // lists and events refreshed.
            ToDictPlayerValueDeserialize();
            Debug.Log("Read : ");
            UpdatePlayerList();

        }
    }

    /// <summary>
    /// Copies each pair into the next slot in enumeration order and blanks the rest; allPlayerDict
    /// must hold at most bMaxPlayerInRoom players for every index to fit. With 3 players, slots 0
    /// to 2 are filled, bArrayCount becomes 3 and slots 3 to 14 are reset to blanks.
    /// </summary>
    public void ToDictPlayerValueSerialize()
    {
        int i = 0;
        foreach (KeyValuePair<string, PlayerValue> pair in allPlayerDict)
        {
            allPlayerKeySendArray[i]        = pair.Key;
            allPlayerPosSendArray[i]        = pair.Value.position;
            allPlayerPlayTypeSendArray[i]   = (byte)pair.Value.enPlayType;
            allPlayerSeatTypeSendArray[i]   = (byte)pair.Value.enSeatType;
            allPlayerConTypeSendArray[i]    = (byte)pair.Value.enConType;
            allPlayerPlayfabIDSendArray[i]  = pair.Value.PlayfabID;
            allPlayerFacebookIDSendArray[i] = pair.Value.FacebookID;
            i++;
        }

        bArrayCount = (byte)i;
        for (; i < bMaxPlayerInRoom ;i++)
        {
            allPlayerKeySendArray[i]        = string.Empty;
            allPlayerPosSendArray[i]        = 0;
            allPlayerPlayTypeSendArray[i]   = 0;
            allPlayerSeatTypeSendArray[i]   = 0;
            allPlayerConTypeSendArray[i]    = 0;
            allPlayerPlayfabIDSendArray[i]  = string.Empty;
            allPlayerFacebookIDSendArray[i] = string.Empty;
        }
    }

    /// <summary>
    /// Replaces allPlayerDict with the first bArrayCount received slots and ignores the blanks
    /// beyond. Each name must already be a key in inSync.playerMoneyDict, since the indexer throws
    /// on a missing key; that PlayerInvent is attached to the new PlayerValue.
    /// </summary>
    public void ToDictPlayerValueDeserialize()
    {
        allPlayerDict.Clear();
        for (int i = 0; i < bArrayCount; i++)
        {
            string name                 = allPlayerKeySendArray[i];
            byte pos                    = allPlayerPosSendArray[i];
            byte playtype               = allPlayerPlayTypeSendArray[i];
            byte seattype               = allPlayerSeatTypeSendArray[i];
            byte contype                = allPlayerConTypeSendArray[i];
            string playfabid            = allPlayerPlayfabIDSendArray[i];
            string facebookid           = allPlayerFacebookIDSendArray[i];
            PlayerInvent invent         = null;
            invent = inSync.playerMoneyDict[name];
            allPlayerDict.Add(name, new PlayerValue(pos, playfabid, facebookid, playtype, seattype, contype, invent));
        }
    }

    /// <summary>
    /// Builds a new dictionary of fresh PlayerValue objects from the same fields, so changing a
    /// copy's position leaves inDict's entries untouched; the enum fields pass through byte casts
    /// to fit the constructor.
    /// </summary>
    public Dictionary<string, PlayerValue>  CreateNewDict(Dictionary<string, PlayerValue> inDict)
    {
        Dictionary<string, PlayerValue> outDict = new Dictionary<string, PlayerValue>();
        foreach (KeyValuePair<string, PlayerValue> pair in inDict)
        {
            outDict.Add(pair.Key, new PlayerValue(pair.Value.position, pair.Value.PlayfabID, pair.Value.FacebookID, (byte)pair.Value.enPlayType, (byte)pair.Value.enSeatType, (byte)pair.Value.enConType, pair.Value.Invent));
        }
        return outDict;
    }

    /// <summary>
    /// Sets up the send arrays and dictionaries and records the local name. It then asks the master
    /// client to register this player with its name, IDs and the balance of virtual currency "11".
    /// The seat arrives later through the synced dictionary.
    /// </summary>
    private void Awake()
    {
        InitialSendArray();

        allPlayerDict           = new Dictionary<string, PlayerValue>();

        sLocalPlayerName        = PF_User.UserName;
        bLocalPlayerSeat        = 0;

        guestDict               = new Dictionary<string, PlayerValue>();
        tableDict               = new Dictionary<string, PlayerValue>();
        sFacebookList           = new List<string>();

        photonView.RPC("RPCRegisterPlayer", PhotonTargets.MasterClient, PF_User.UserName, PF_User.PlayfabID, PF_User.FacebookID, PF_User.Inventory.VirtualCurrency["11"]);
    }

    /// <summary>
    /// True when some entry holds position 10; a miss yields a default pair whose Key is null.
    /// </summary>
    public bool IsHaveDealer()
    {
        return (allPlayerDict.FirstOrDefault(x => x.Value.position == 10).Key != null);
    }

    /// <summary>
    /// Size of tableDict as of the last UpdatePlayerList, not a fresh count of allPlayerDict.
    /// </summary>
    public byte CountTablePlayer()
    {
        return (byte)tableDict.Count;
    }

    /// <summary>
    /// Counts every entry whose enPlayType is Play, seated players and guests alike.
    /// </summary>
    public byte CountPlayTablePlayer()
    {
        byte bCount = 0;
        foreach(KeyValuePair<string, PlayerValue> pair in allPlayerDict)
        {
            if (pair.Value.enPlayType == EnumPlayType.Play)
                bCount++;
        }
        return bCount;
    }

    /// <summary>
    /// Resets to false only those names that are in playerNameList and are already keys of
    /// playerNameDict; it never adds keys.
    /// </summary>
    public void SendManagerClear()
    {
        foreach(string sName in playerNameList)
        {
            if (playerNameDict.ContainsKey(sName))
                playerNameDict[sName] = false;
        }
    }

    /// <summary>
    /// Marks sName as seen; names that are not already keys are ignored.
    /// </summary>
    public void SendManagerAdd(string sName)
    {
        if (playerNameDict.ContainsKey(sName))
            playerNameDict[sName] = true;
    }

    /// <summary>
    /// Gathers frame time and checks only once every fTimeSMMax seconds, returning false on the
    /// frames in between; at 60 fps that is one check about every 30 frames. A check passes unless
    /// some name is unflagged while present in allPlayerDict and not disconnected. Names missing
    /// from allPlayerDict or marked Disconnect never block, and an empty playerNameDict passes at
    /// every check.
    /// </summary>
    public bool SendManagerCal()
    {
        bool isPass = false;
        fTimeSM += Time.deltaTime;
        if(fTimeSM >= fTimeSMMax)
        {
            fTimeSM = 0;
            isPass = true;

            foreach(KeyValuePair<string, bool> pair in playerNameDict)
            {
                if (allPlayerDict.ContainsKey(pair.Key) && !pair.Value && allPlayerDict[pair.Key].enConType != EnumConType.Disconnect)
                    isPass = false;
            }
        }

        if(isPass)
        {
            Debug.Log("Pass : " + playerNameDict.Count);
            foreach (KeyValuePair<string, bool> pair in playerNameDict)
            {
                Debug.Log(pair.Key + " : " + pair.Value);
            }
        }

        return isPass;
    }

    /// <summary>
    /// Rebuilds the seated/guest split from allPlayerDict: position 0 goes to guestDict, and any
    /// other position goes to tableDict with its FacebookID added to sFacebookList.
    /// </summary>
    public void UpdatePlayerList()
    {
        sFacebookList.Clear();
        guestDict.Clear();
        tableDict.Clear();
        foreach (KeyValuePair<string, PlayerValue> pair in allPlayerDict)
        {
            if(pair.Value.position != 0)
            {
                tableDict.Add(pair.Key, pair.Value);
                sFacebookList.Add(pair.Value.FacebookID);
            }
            else
            {
                guestDict.Add(pair.Key, pair.Value);
            }
        }

        // Leaves bLocalPlayerSeat unchanged if the local name is not in the dictionary yet.
        if (allPlayerDict.ContainsKey(sLocalPlayerName))
        {
            bLocalPlayerSeat = allPlayerDict[sLocalPlayerName].position;
        }

        // Only the master client writes the room property, so one client publishes the list.
        if (PhotonNetwork.isMasterClient)
        {
            ExitGames.Client.Photon.Hashtable hash = new ExitGames.Client.Photon.Hashtable();
            hash.Add("us", RoomHelper.Pack(sFacebookList.ToArray()));
            PhotonNetwork.room.SetCustomProperties(hash);
            Debug.Log("fb : " + RoomHelper.Pack(sFacebookList.ToArray()));
        }

        // Table events fire before guest events, and the local layout is rebuilt last from
        // allPlayerDict.
        TablePlayerDict = tableDict;
        UpdateTablePlayerSeat();
        GuestPlayerDict = guestDict;
        UpdateGuestPlayerSeat();
        UpdateLocalShowPlayerSeat();
    }

    public void UpdateTablePlayerSeat()
    {
        OnTablePlayerChange.Invoke(TablePlayerDict);
    }

    public void UpdateGuestPlayerSeat()
    {
        OnGuestPlayerChange.Invoke(GuestPlayerDict);
    }

    /// <summary>
    /// Builds a display copy of the seated players in which the local player appears at seat 5. If
    /// the local player sits anywhere but 5 or 10, whoever holds seat 5 takes the local player's
    /// seat and the local player takes 5. With the local player at 3 and another player at 5, the
    /// copy shows that player at 3 and the local player at 5. A local player at 10 stays there, and
    /// working on a copy keeps allPlayerDict's real seats intact.
    /// </summary>
    public void UpdateLocalShowPlayerSeat()
    {
        string sValue = null;
        // Only the seated players: a guest (seat 0) has no seat to show.
        LocalShowPlayerDict = CreateNewDict(allPlayerDict.Where(x => x.Value.position != 0).ToDictionary(x => x.Key, x => x.Value));
        if (LocalShowPlayerDict.ContainsKey(sLocalPlayerName))
        {
            byte localPos = LocalShowPlayerDict[sLocalPlayerName].position;
            if(localPos != 0 && localPos != 5 && localPos != 10)
            {
                sValue = LocalShowPlayerDict.FirstOrDefault(x => x.Value.position == 5).Key;
                if (sValue != null)
                    LocalShowPlayerDict[sValue].position = LocalShowPlayerDict[sLocalPlayerName].position;
                LocalShowPlayerDict[sLocalPlayerName].position = 5;
            }

            PlayerValue plValue = LocalShowPlayerDict[sLocalPlayerName];
            // Seat n maps to pdPositionList index n - 1, so seat 5 uses index 4.
            PDPosFace plPlayer = pdPositionList[plValue.position - 1].pf;
            
            // SetLeg gets 1 only when the local player shows at seat 5, and 0 when kept at 10.
            plPlayer.SetLeg((plValue.position == 5) ? 1 : 0);

            // Whenever the local player is seated, the seat 10 slot gets a crown; the local slot's
            // crown is then set by whether the local player is at 10, which clears it for a local
            // player at 5.
            pdPositionList[9].pf.SetCrown(true);

            plPlayer.SetCrown(plValue.position == 10);
        }
        // Runs even when the local player is not seated, so the other seats are still laid out.
        SetLocalShowPosition();
    }

    /// <summary>
    /// For each seat from 1 to bTablePlayerMax, fills slot i - 1 with the player shown there or
    /// clears it; an empty seat gives a null Key through the default pair.
    /// </summary>
    public void SetLocalShowPosition()
    {
        for (int i = 1; i <= bTablePlayerMax; i++)
        {
            string Key = LocalShowPlayerDict.FirstOrDefault(x => x.Value.position == i).Key;
            if (Key != null)
            {
                pdPositionList[i - 1].psPlayer.InitialPV(Key, LocalShowPlayerDict[Key]);
            }
            else
            {
                pdPositionList[i - 1].psPlayer.ClearPV();
            }
        }
    }

    /// <summary>
    /// Runs on the master client. Seat 10 goes to whoever registers while it is free; after that,
    /// each player gets the lowest free seat from 1 to bTablePlayerMax - 1. With seat 10 and seats
    /// 1 and 2 taken, the new player gets 3. If 10 and 1 to 9 are all taken, bSeatPosition stays 0
    /// and the player joins as a guest.
    /// </summary>
    [PunRPC]
    public void RPCRegisterPlayer(string sPlayerName, string sPlayfabID, string sFacebookID, int iMoney)
    {
        string checkPosition = null;
        byte bSeatPosition = 0;

        if (allPlayerDict.FirstOrDefault(x => x.Value.position == 10).Key == null)
        {
            bSeatPosition = 10;
        }
        else
        {
            for (int i = 1; i < bTablePlayerMax; i++)
            {
                checkPosition = allPlayerDict.FirstOrDefault(x => x.Value.position == i).Key;
                if (checkPosition == null)
                {
                    bSeatPosition = (byte)i;
                    break;
                }
            }
        }

        ToAddOrRemovePlayer(sPlayerName, true, sPlayfabID, sFacebookID, bSeatPosition, iMoney);
    }

    /// <summary>
    /// Treats a leaving player as a removal, which takes effect only on the master client, inside
    /// ToAddOrRemovePlayer.
    /// </summary>
    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        Debug.Log("Player : " + otherPlayer.name + " : Disconnect");
        ToAddOrRemovePlayer(otherPlayer.name, false, string.Empty, string.Empty, 0, 0);
    }

    /// <summary>
    /// Master-only entry point for joins, leaves and rejoins; on other clients it does nothing. A
    /// new name with isAdd creates a PlayerInvent from iMoney and registers it in both
    /// inSync.playerMoneyDict and allPlayerDict, while a new name with isAdd false changes nothing.
    /// </summary>
    public void ToAddOrRemovePlayer(string sPlayerName, bool isAdd, string sPlayfabID, string sFacebookID, byte bSeat, int iMoney)
    {
        if (PhotonNetwork.isMasterClient)
        {
            if (!allPlayerDict.ContainsKey(sPlayerName))
            {
                if (isAdd)
                {
                    PlayerInvent tmpPI = new PlayerInvent(iMoney);

                    inSync.playerMoneyDict.Add(sPlayerName, tmpPI);
                    allPlayerDict.Add(sPlayerName, new PlayerValue(bSeat, sPlayfabID, sFacebookID, tmpPI));
                }
            }
            else
            {
                if (!isAdd)
                {
                    // When InStateRange reports enState between None and WaitForPlay, or the
                    // player is only waiting, the entry and its money are dropped. Otherwise the
                    // entry stays, marked Disconnect, so the round in progress keeps the player's
                    // seat and data.
                    if(ToolPhoState.InStateRange(stSync.enState, EnumState.None, EnumState.WaitForPlay) || allPlayerDict[sPlayerName].enPlayType == EnumPlayType.Wait)
                    {
                        RemovePlayerDict(sPlayerName);
                        inSync.playerMoneyDict.Remove(sPlayerName);
                    }
                    else
                    {
                        allPlayerDict[sPlayerName].enConType = EnumConType.Disconnect;
                    }
                }
                else
                {
                    // During play, a rejoin restores a player marked Disconnect to Play and
                    // Connected with the same seat and money; any other repeat registration leaves
                    // the entry unchanged.
                    if (!ToolPhoState.InStateRange(stSync.enState, EnumState.None, EnumState.WaitForPlay) && allPlayerDict[sPlayerName].enConType == EnumConType.Disconnect)
                    {
                        allPlayerDict[sPlayerName].enPlayType = EnumPlayType.Play;
                        allPlayerDict[sPlayerName].enConType = EnumConType.Connected;
                    }
                }
            }
            // Every master-side call republishes the split lists and the room property, whether or
            // not anything changed.
            UpdatePlayerList();
        }
    }

    /// <summary>
    /// Removes only the allPlayerDict entry; ToAddOrRemovePlayer drops the money entry separately.
    /// </summary>
    public void RemovePlayerDict(string sName)
    {
        if (allPlayerDict.ContainsKey(sName))
        {
            allPlayerDict.Remove(sName);
        }
    }

    /// <summary>
    /// A concrete subclass, so Unity can serialize the event and show its listeners in the
    /// Inspector; a generic UnityEvent&lt;T&gt; can't be serialized directly.
    /// </summary>
    [Serializable]
    public class PlayerValueEvent : UnityEngine.Events.UnityEvent<Dictionary<string, PlayerValue>> { }
}
