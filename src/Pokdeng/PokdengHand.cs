/*
 * Drives one seat's hand at a networked Pokdeng table, keeping its shared state in a dictionary of
 * synced variables and drawing its cards, score, owner details and money. Start registers the
 * variables in _1_setupvar, then waits for synced data, takes ownership when the local PlayFab id
 * matches the hand's, or otherwise asks the owner for the hand through RpcRequestHand and
 * RpcReturnHand. Once hand and seat are known, UpdatePosition waits for every hand to initialise,
 * re-sorts the table and moves each hand to its local seat. Card values come from PlayFab cloud
 * scripts and spread to other clients through RpcShowCard, while the owner alone writes seat,
 * state and show flags. Sub-hands 2 and 3 can be removed by their owner, immediately between
 * rounds or otherwise queued.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

namespace Pokdeng
{
public class PokdengHand : Photon.PunBehaviour
{
    /// <summary>
    /// UI references for one hand, set in the inspector; the three card slots line up index for
    /// index with cardPositions.
    /// </summary>
    [System.Serializable]
    public class Refer
    {
        public GameObject[] cards;
        public Transform[] cardPositions;
        public Transform cardGroup;
        public Transform normalView;
        public RawImage profile;
        public Text subHand;
        public Text name;
        public Image rank;
        public Text money;
        public Image loading;
        public Image dealer;
        public Image disconnect;
        public Image removing;
        public GameObject scoreRoot;
        public Text score;
        public Text totalMoney;
        public GameObject rootTotalMoney;
        public Animator cardAnim;

        /// <summary>
        /// Seat 9 is the dealer seat everywhere in this class, so it gets a fixed label; every
        /// other seat shows the sub-hand prefix plus the hand number, e.g. hand 2 gives
        /// TextData.sub_hand followed by "2".
        /// </summary>
        public void SetHandText(int seat, int hand)
        {
            if (seat == 9)
                subHand.text = "เจ้า";
            else
                subHand.text = TextData.sub_hand + hand;
        }
        /// <summary>
        /// Puts the first count cards back on their anchors, copying both position and scale. The
        /// loop is bounded by cards.Length, so a count above that only resets what exists, and
        /// cardPositions needs at least as many entries as the cards reset.
        /// </summary>
        public void SetCardToDefaultPosition(int count = 3)
        {
            for (int i = 0; i < cards.Length; i++)
            {
                if (i < count)
                {
                    cards[i].transform.position = cardPositions[i].position;
                    cards[i].transform.localScale = cardPositions[i].localScale;
                }
            }
        }

        /// <summary>
        /// Draws all three card slots from data, and shows the score only once the game is past
        /// ViewDealCard and the first card is not -1, the value used for a card that is held but
        /// not revealed.
        /// </summary>
        public void ForceGraphics(CurrentHand data)
        {
            CardReference.SetCard(cards[0], data.Hand1);
            CardReference.SetCard(cards[1], data.Hand2);
            CardReference.SetCard(cards[2], data.Hand3);
            // Compares the enum's underlying ints, so this relies on PokdengMain.State being
            // declared in play order.
            bool result = (int)PokdengMain.Singleton.gameState > (int)PokdengMain.State.ViewDealCard && data.Hand1 != -1;
            scoreRoot.SetActive(result);
            if (result)
                score.text = data.toString();
        }
    }
    //=========================================================
    [System.Serializable]
    public class CurrentHand
    {
        /// <summary>
        /// Hand1..Hand3 default to -2, the empty-slot value also restored by ResetHand; HowManyCard
        /// counts only values of 0 or more.
        /// </summary>
        public int value = 0;
        public int score = 0;
        public string type;
        public int deng = 0;

        public int Hand1 = -2;
        public int Hand2 = -2;
        public int Hand3 = -2;

        public CurrentHand(){}
        /// <summary>
        /// Builds a hand filled with random values when asked. Unity's int Random.Range excludes
        /// its upper bound, so cards fall in 0..50, value in 0..10008, score in 0..8 and deng in
        /// 0..2.
        /// </summary>
        public CurrentHand(bool random)
        {
            if (random)
            {
                Hand1 = UnityEngine.Random.Range(0, 51);
                Hand2 = UnityEngine.Random.Range(0, 51);
                Hand3 = UnityEngine.Random.Range(0, 51);
                value = UnityEngine.Random.Range(0, 10009);
                score = UnityEngine.Random.Range(0, 9);
                type = string.Empty;
                deng = UnityEngine.Random.Range(0, 3);
            }
        }

        /// <summary>
        /// Copies every field from source into this instance, so callers can keep one localData
        /// object and refresh it in place.
        /// </summary>
        public void Set(CurrentHand source)
        {
            Hand1 = source.Hand1;
            Hand2 = source.Hand2;
            Hand3 = source.Hand3;
            value = source.value;
            score = source.score;
            type = source.type ;
            deng = source.deng;
        }

        /// <summary>
        /// Counts slots holding a real card (0 or more); both -1 and -2 count as no card. Example:
        /// Hand1=12, Hand2=-1, Hand3=-2 gives 1.
        /// </summary>
        public int HowManyCard
        {
            get
            {
                int result = 0;
                if (Hand1 > -1) result++;
                if (Hand2 > -1) result++;
                if (Hand3 > -1) result++;
                return result;
            }
        }
        public string toString()
        {
            return TextData.hand_value(this);
        }
        /// <summary>
        /// Empties the hand back to the constructor defaults, except that type becomes an empty
        /// string rather than null.
        /// </summary>
        public void ResetHand()
        {
            Hand1 = -2;
            Hand2 = -2;
            Hand3 = -2;
            value = 0;
            score = 0;
            type = string.Empty;
            deng = 0;
        }
    }
    //=========================================================
    public class CurrentHandInput
    {
        /// <summary>
        /// Sent as the cloud script parameter; GetCurrentHandValue fills it with this hand's
        /// sub-hand number.
        /// </summary>
        public int index = 1;
    }
    //=========================================================
    [System.Serializable]
    public class DisconnectHandInput
    {
        public string player_id;
    }
    //=========================================================
    [System.Serializable]
    public class OnGraphicChange : UnityEngine.Events.UnityEvent<bool>
    {
    }
    //=========================================================
    public bool IsPlaying = false;
    //=========================================================
    [HideInInspector]
    public PUN_VarSerialize varSync;
    /// <summary>
    /// Snapshot broadcast by the owner through SendSyncData; ApplyData reads O as a PhotonView id,
    /// H as the hand number, S as the seat and St as a State value.
    /// </summary>
    [System.Serializable]
    public class SyncData
    {
        public double dTime;
        public int O = -1;
        public int H = -1;
        public int S = -1;
        public int St;
        public string sPID;
        public bool bSw;
        public bool bDC;
        public bool bMG;

        public State GetState{ get{ return (State)St; } }
        void Copy(SyncData source)
        {
            dTime = source.dTime;
            sPID = source.sPID;
            O = source.O;
            H = source.H;
            S = source.S;
            St = source.St;
            bSw = source.bSw;
            bDC = source.bDC;
            bMG = source.bMG;
        }
        /// <summary>
        /// Stamps the current Photon time before serialising, so ApplyData on a receiver can drop
        /// packets older than what it already holds.
        /// </summary>
        public string GetJsonPackedData()
        {
            dTime = PhotonNetwork.time;
            return JsonUtility.ToJson(this);
        }

        /// <summary>
        /// A packet replaces the stored fields only when its timestamp is the same or newer; the
        /// name, money, label and seat refresh below then run either way, using whatever the fields
        /// hold afterwards.
        /// </summary>
        public void ApplyData(string json, PokdengHand hand)
        {
            SyncData tmp = JsonUtility.FromJson<SyncData>(json);
            if (tmp.dTime >= this.dTime)
                this.Copy(tmp);
        
            // Assumes O names a live view carrying PokdengPlayerScript; the owner's display name
            // is cut to 15 characters with "..." appended.
            PokdengPlayerScript player_script = PhotonView.Find(O).GetComponent<PokdengPlayerScript>();
            ColorHelper.SetName(hand.refer.name, player_script.displayName, 15, "...");
            hand.refer.money.text = player_script.money.ToString("N0");
            hand.refer.SetHandText(S, H);

            // Seat -1 means unseated, so positioning is skipped until a seat arrives.
            if (S != -1)
                hand.UpdatePosition(S, 0);
        }
    }
    /// <summary>
    /// localData holds the best-known card values for this hand on this client: the full hand on
    /// the owner, masked or revealed values elsewhere.
    /// </summary>
    public Refer refer;
    public CurrentHand localData;
    /// <summary>
    /// Handles to running coroutines, kept so a new request can stop the previous one before
    /// starting again.
    /// </summary>
    private Coroutine c_sort = null;
    public bool queueToRemove = false;
    public SyncData syncData;
    private Coroutine _do_take_seat = null;
    /// <summary>
    /// Reset to 0 when the cards go back to the dealer.
    /// </summary>
    private int is_show_fx = 0;
    public float got_money;
    private Coroutine c_got_money = null;

    /// <summary>
    /// Per-hand round progress, written only by the owner through the state property,
    /// RpcChangeState or the call-card callbacks.
    /// </summary>
    public enum State
    {
        NoCard = 0,
        Recieve2Card = 1, //first stage
        EndView2Card = 2, //stage 2
        WaitingForCallCard = 3, //stage 3
        CallCard = 4, //stage 4
        EndOrRecievedCallCard = 5, //stage 5
        ViewingCard = 6, //stage 6
        ReadyToResult = 7, //stage 7
        Resulted = 8,
    }
    //==================Network Data========================
    public string playfabID { 
        // Reads through Var with guards for a missing dictionary and a missing key, so it returns
        // an empty string before _1_setupvar runs.
        get { 
            if (Var == null) return string.Empty;
            if (!Var.ContainsKey("PH_playfabid")) return string.Empty;
            return (string)Var["PH_playfabid"].Value;
        }
        set {
            if (Var != null )
                Var["PH_playfabid"].Value = value;
        }
    }
    /// <summary>
    /// Written by the owner in RpcReqData; a nonzero value tells a joining client that synced
    /// variables have arrived.
    /// </summary>
    public byte dirty
    {
        get
        {
            return (byte)Var["PH_dirty"].Value;
        }
        set
        {
            if (Var != null)
                Var["PH_dirty"].Value = value;
        }
    }
    /// <summary>
    /// Fields with a leading underscore are local starting values that _1_setupvar copies into the
    /// synced variables when they differ from their defaults.
    /// </summary>
    public string _playfabID = string.Empty;
    public int ownerViewID {
        get {
            if (Var == null) return -1;
            return (int)Var["PH_owner"].Value;
        }
        set {
            if (Var != null)
                Var["PH_owner"].Value = value;        
        }
    }    
    public int _owner = -1;
    public int hand { 
        get {
            if (Var == null) return -1;
            if (!Var.ContainsKey("PH_hand"))
                return -1;
            return (int)Var["PH_hand"].Value;
        }
        set {
            if (Var != null)
                Var["PH_hand"].Value = value;
        }
    }
    public int _hand = -1;
    public int cardCount { 
        get {
            if (Var == null) return -1;
            return (int)Var["PH_count"].Value;
        }
        set {
            if (Var != null)
                Var["PH_count"].Value = value;
        }
    }
    /// <summary>
    /// Counts active card objects, which can differ from the synced cardCount while cards are
    /// animating or being reset.
    /// </summary>
    public int cardCountByGraphics {
        get {
            int result = 0;
            for (int i = 0; i < refer.cards.Length; i++)
            {
                if (refer.cards[i].activeSelf)
                    result++;
            }
            return result;
        }
    }
    public int seat { 
        get {
            if (Var == null) return -1;
            return (int)Var["PH_seat"].Value;
        }
        set {
            if (Var != null)
                Var["PH_seat"].Value = value;        
        }
    }
    public int _seat = -1;
    /// <summary>
    /// Unlike most properties here, state has no null check on Var, so it needs _1_setupvar to have
    /// added "PH_state" first.
    /// </summary>
    public State state { 
        get {
            return (State)Var["PH_state"].Value;
        }
        set {
            Var["PH_state"].Value = (int)value;
        }
    }
    public bool isShow { 
        get {
            return (bool)Var["PH_show"].Value;
        }
        set {
            if (Var != null)
                Var["PH_show"].Value = value;        
        }
    }
    public bool isResult { 
        get {
            return (bool)Var["PH_result"].Value;
        }
        set {
            if (Var != null)
                Var["PH_result"].Value = value;        
        }
    }
    public float loadFx
    {
        get
        {
            return (float)Var["PH_load"].Value;
        }
        set
        {
            if (Var != null)
                Var["PH_load"].Value = value;
        }
    }
    public bool midGame
    {
        get
        {
            return (bool)Var["PH_midgame"].Value;
        }
       set
        {
            if (Var != null)
                Var["PH_midgame"].Value = value;
        }
    }
    /// <summary>
    /// Returns null only when the GameObject is gone; otherwise it finds and caches the
    /// PUN_VarSerialize component on first use and hands out its dictionary.
    /// </summary>
    public Dictionary<string, PUN_Var> Var {
        get
        {
            if (gameObject == null)
            {
                return null;
            }
            if (varSync == null)
            {
                varSync = this.GetComponent<PUN_VarSerialize>();
            }

            return varSync.Var;
        }
    }
    //==================Network Data========================
    public PokdengPlayerScript GetOwner
    {
        get
        {
            // Resolves the owning player's script from the synced owner view id; this needs a
            // valid id, which is why the coroutines below wait for it first.
            return PhotonView.Find(ownerViewID).GetComponent<PokdengPlayerScript>();
        }
    }
    public Vector3 GetPosition {
        get {
            // Indexes the table's local seat list with the synced seat, so it needs a seat of 0 or
            // more.
            return TableRefer.Singleton.localSeats[seat].position;
        }
    }
    public bool IsDisconnected
    {
        get {
            return refer.disconnect.gameObject.activeSelf;
        }
    }
    /// <summary>
    /// Finds the hand in seat 9. When the room lacks a "dealer" property it first asks RoomScript
    /// to take seat 9 for that hand's view id, then checks the property again before returning the
    /// hand; each call resets the dealer hand's scale to 0.9.
    /// </summary>
    public static PokdengHand Dealer
    {
        get
        {
            if (PhotonNetwork.room == null) return null;
            if (PhotonNetwork.room.CustomProperties == null) return null;
            if (!PhotonNetwork.room.CustomProperties.ContainsKey("dealer"))
            {
                GameObject[] hands = GameObject.FindGameObjectsWithTag("Hand");
                for (int c = 0; c < hands.Length; c++)
                {
                    PokdengHand dh = hands[c].GetComponent<PokdengHand>();
                    if (dh != null && dh.seat == 9)
                    {
                        PokdengMain.Singleton.GetComponent<RoomScript>().TakeSeat(9, dh.photonView.viewID.ToString());
                        break;
                    }
                }
            }

            if (PhotonNetwork.room.CustomProperties.ContainsKey("dealer"))
            {
                GameObject[] hands = GameObject.FindGameObjectsWithTag("Hand");
                for (int c = 0; c < hands.Length; c++)
                {
                    PokdengHand dh = hands[c].GetComponent<PokdengHand>();
                    if (dh != null)
                    {
                        if (dh.seat == 9)
                        {
                            dh.transform.localScale = Vector3.one * 0.9f;
                            return dh;
                        }
                    }
                }
            }
            return null;
        }
    }
    public static void UpdateDealer()
    {
    }
    /// <summary>
    /// True only when a dealer hand exists and its PlayFab id equals the logged-in player's.
    /// </summary>
    public static bool IsDealer {
        get {
            PokdengHand dealer = PokdengHand.Dealer;
            if (dealer == null)
                return false;

            string dealer_id = dealer.playfabID;
            string mine_id = PF_User.info.AccountInfo.PlayFabId;
            return dealer_id == mine_id;
        }
    }
    public bool IsDealerHand {
        get {
            return seat == 9;
        }
    }
    //=========================================================
    public override void OnOwnershipRequest(object[] viewAndPlayer)
    {
        // PUN passes the requested view first and the requesting player second; ownership moves
        // only when MayOwn allows it.
        PhotonView view = viewAndPlayer[0] as PhotonView;
        PhotonPlayer requestingPlayer = viewAndPlayer[1] as PhotonPlayer;
        if (!MayOwn(view, requestingPlayer))
            return;
        view.TransferOwnership(requestingPlayer);
    }
    // A hand's view goes only to the player whose PlayFab id it holds (the "id" player property).
    public static bool MayOwn(PhotonView view, PhotonPlayer player)
    {
        PokdengHand requested = view.GetComponent<PokdengHand>();
        return requested == null || requested.playfabID == (string)player.CustomProperties["id"];
    }
    /// <summary>
    /// Set-up sequence: wait for the table, register synced variables, wait for data, take over or
    /// request the hand, then wait for hand and seat before positioning and loading owner details.
    /// </summary>
    private IEnumerator Start()
    {
        while (TableRefer.Singleton == null)
            yield return null;

        _1_setupvar();

        // A non-owner repeats RpcReqData about once a second until the owner's reply bumps dirty
        // from 0.
        if (!photonView.isMine)
        {
            float time_out = Time.time + 1.0f;
            while (dirty == 0)
            {
                if (Time.time > time_out)
                {
                    time_out = Time.time + 1.0f;
                    photonView.RPC("RpcReqData", PhotonTargets.All);
                }
                yield return null;
            }
        }
        
        while (!varSync.IsInitial)
        {
            yield return null;
        }

        yield return null;

        if (photonView.isMine)
        {
        }
        else
        {
            // The hand belongs to this account but another client owns its view, so this client
            // takes the view over and restores the hand mid-game.
            if (playfabID == PF_User.info.AccountInfo.PlayFabId)
            {
                Debug.Log(photonView.viewID + " request ownership");
                // Granted once this player's PlayFab id is a player property (PokdengConnection).
                while (!PhotonNetwork.player.CustomProperties.ContainsKey("id"))
                    yield return null;
                photonView.RequestOwnership();
                while (!photonView.isMine)
                {
                    yield return null;
                }

                // midGame is set only after ownership arrives, because synced writes are made by
                // the owner.
                midGame = true;
                // Once dealing has begun, the real cards are fetched from the cloud script; the
                // score shows only after ViewDealCard.
                if (PokdengMain.Singleton.gameState >= PokdengMain.State.ViewDealCard)
                {
                    GetCurrentHandValue(() =>
                    {
                        CardReference.SetCard(refer.cards[0], localData.Hand1);
                        CardReference.SetCard(refer.cards[1], localData.Hand2);
                        CardReference.SetCard(refer.cards[2], localData.Hand3);
                        bool result = (int)PokdengMain.Singleton.gameState > (int)PokdengMain.State.ViewDealCard;
                        refer.scoreRoot.SetActive(result);
                        if (result)
                            refer.score.text = localData.toString();
                    });
                }
               

                // Tells every client to hide this hand's disconnect icon; a hand rejoining during
                // ViewCallCard goes straight to ReadyToResult.
                photonView.RPC("RPCReconnect", PhotonTargets.All);
                if (PokdengMain.Singleton.gameState == PokdengMain.State.ViewCallCard)
                {
                    state = PokdengHand.State.ReadyToResult;
                }
            }
            else
            {
                while (PokdengMain.Singleton == null)
                {
                    yield return null;
                }

                while (!PokdengMain.Singleton.Var.ContainsKey("PM_gameState"))
                {
                    yield return null;
                }

                // Another player's hand: after the game state variable exists, ask the owner for
                // this hand's cards, which arrive in RpcReturnHand.
                photonView.RPC("RpcRequestHand", photonView.owner, PhotonNetwork.player.ID);
            }
        }

        while (PokdengMain.Singleton == null)
        {
            yield return null;
        }

        
        // The label needs the hand number first; positioning needs the seat afterwards.
        while (hand == -1)
        {
            yield return null;
        }
        
        refer.SetHandText(seat, hand);

        while (seat == -1)
        {
            yield return null;
        }

        if (photonView.isMine)
        {
            // Clearing isSort makes wait_for_sort_table wait for a fresh seat sort.
            TableRefer.Singleton.isSort = false;
        }

        UpdatePosition(seat, 0);
        StartCoroutine(GetRank());
        StartCoroutine(GetDisplayName());
        StartCoroutine(GetProfileImage());

        if (GetOwner.IsDisconnect)
        {
            refer.disconnect.gameObject.SetActive(true);
        }

        // A hand whose view is not in PokdengMain.Hands shows a fixed score label instead of a
        // score.
        bool is_in_player_list = false;
        if (PokdengMain.Hands != null)
        {
            for (int i = 0; i < PokdengMain.Hands.Count; i++)
            {
                if (PokdengMain.Hands[i] != null && photonView != null && photonView.viewID == PokdengMain.Hands[i].photonView.viewID)
                {
                    is_in_player_list = true;
                }
            }
        }

        if(false == is_in_player_list)
        {
            refer.scoreRoot.SetActive(true);
            refer.score.text = "เริ่มเล่นตาหน้า";
        }

        SetHandSize();
        EmptySeat.RefreshState();
    }
    /// <summary>
    /// The local player's hands are drawn at 0.7 scale, the dealer's at 0.9 and every other hand at
    /// 0.5.
    /// </summary>
    void SetHandSize()
    {
        if (playfabID == PF_User.info.AccountInfo.PlayFabId)
        {
            transform.localScale = Vector3.one * 0.7f;
        }
        else
        {
            if (IsDealerHand) transform.localScale = Vector3.one * 0.9f;
            else transform.localScale = Vector3.one * 0.5f;
        }
    }
    /// <summary>
    /// Polls every frame until the owner view id is set, the owner script resolves and a rank other
    /// than -1 is known, then shows the rank sprite.
    /// </summary>
    IEnumerator GetRank()
    {
        while (this.ownerViewID == -1)
            yield return null;
        PokdengPlayerScript owner = GetOwner;
        while (owner == null)
        {
            yield return null;
            owner = GetOwner;
        }

        while (owner.rank == -1)
        {
            yield return null;
        }
        refer.rank.sprite = TableRefer.Singleton.GetComponent<RankSpriteReference>().GetSprite(owner.rank);
    }
    IEnumerator GetDisplayName()
    {
        while (this.ownerViewID == -1)
            yield return null;
        PokdengPlayerScript owner = GetOwner;
        while (owner == null)
        {
            yield return null;
            owner = GetOwner;
        }

        while (string.IsNullOrEmpty(owner.displayName))
        {
            yield return null;
        }
        ColorHelper.SetName(refer.name, owner.displayName, 15, "...");
    }
    /// <summary>
    /// Waits at most 20 seconds for the owner's profile image and gives up silently after that; the
    /// image is applied only when the owner's Avatar field equals "-1".
    /// </summary>
    IEnumerator GetProfileImage()
    {
        while (this.ownerViewID == -1)
            yield return null;
        PokdengPlayerScript owner = GetOwner;
        while (owner == null)
        {
            yield return null;
            owner = GetOwner;
        }
        float time_out = Time.time + 20.0f;
        while (owner.profileImage == null)
        {
            yield return null;
            if (Time.time >= time_out)
                yield break;
        }

        if (owner.Avatar == "-1")
            refer.profile.texture = owner.profileImage;
    }
    /// <summary>
    /// Sent by joining clients; the owner answers by writing a random byte into dirty, which syncs
    /// and ends their wait loop in Start.
    /// </summary>
    [PunRPC]
    void RpcReqData()
    {
        if (this.photonView.isMine)
        {
            dirty = (byte)UnityEngine.Random.Range(0, 100);
        }
    }
    [PunRPC]
    void RpcSetPlaying(bool is_playing)
    {
        IsPlaying = is_playing;
        refer.scoreRoot.SetActive(false);
        refer.score.text = string.Empty;
    }
    /// <summary>
    /// The owner answers a single requester with a copy of its hand, masked unless shown. Example:
    /// with 3 cards and isShow false, value, score and type are cleared and all cards become -1;
    /// with 2 cards the third becomes -2; with 0 cards all become -2; with 1 card the copy goes out
    /// unchanged.
    /// </summary>
    [PunRPC]
    void RpcRequestHand(int pun_player_id)
    {
        if (photonView.isMine)
        {
            CurrentHand reply = new CurrentHand();
            reply.Set(localData);

            if (cardCount == 3)
            {
                if (!isShow)
                {
                    reply.ResetHand();
                    reply.Hand1 = -1;
                    reply.Hand2 = -1;
                    reply.Hand3 = -1;
                }
            }
            else if (cardCount == 2)
            {
                if (!isShow)
                {
                    reply.ResetHand();
                    reply.Hand1 = -1;
                    reply.Hand2 = -1;
                    reply.Hand3 = -2;
                }
            }
            else if (cardCount == 0)
            {
                reply.Hand1 = -2;
                reply.Hand2 = -2;
                reply.Hand3 = -2;
            }

            PhotonPlayer requester = PhotonPlayer.Find(pun_player_id);
            string json = JsonUtility.ToJson(reply);
            photonView.RPC("RpcReturnHand", requester, json);
        }
    }
    /// <summary>
    /// Fills localData from the owner's reply, creating it if needed, then redraws the cards and
    /// puts them back on their anchors.
    /// </summary>
    [PunRPC]
    void RpcReturnHand(string json)
    {
        CurrentHand hand = JsonUtility.FromJson<CurrentHand>(json);
        if (localData == null)
            localData = new CurrentHand();
        localData.Set(hand);
        refer.ForceGraphics(localData);
        refer.SetCardToDefaultPosition();

    }
    /// <summary>
    /// Sent to all clients, but only the owner writes the state.
    /// </summary>
    [PunRPC]
    void RpcChangeState(int to)
    {
        if(photonView.isMine)
            state = (State)to;
    }

    /// <summary>
    /// True only when this client owns the view and the hand's PlayFab id is the logged-in
    /// account's.
    /// </summary>
    public bool IsMyHand {
        get { 
            if (photonView == null)
                return false;
            return this.photonView.isMine && this.playfabID == PF_User.info.AccountInfo.PlayFabId;
        }
    }

    /// <summary>
    /// Must run before any property that reads Var without a key check. It parents the hand under
    /// the table root without keeping world position, registers every synced key with its default,
    /// hooks the loading bar to "PH_load" and copies the underscore start values in.
    /// </summary>
    void _1_setupvar()
    {
        transform.SetParent(TableRefer.Singleton.root, false);

        Var.Add("PH_dirty", new PUN_Var((byte)0));
        Var.Add("PH_playfabid", new PUN_Var(string.Empty));
        Var.Add("PH_owner", new PUN_Var(-1));
        Var.Add("PH_hand", new PUN_Var(-1));
        Var.Add("PH_seat", new PUN_Var(-1));
        Var.Add("PH_count", new PUN_Var(0));
        Var.Add("PH_state", new PUN_Var((int)State.NoCard));
        Var.Add("PH_show", new PUN_Var(false));
        Var.Add("PH_result", new PUN_Var(false));
        Var.Add("PH_load", new PUN_Var(0f));
        Var.Add("PH_midgame", new PUN_Var(false));

        Var["PH_load"].OnValueChange.AddListener(UpdateLoading);

        if (!string.IsNullOrEmpty(_playfabID))
        {
            playfabID = _playfabID;
        }

        if (_hand != -1)
        {
            hand = _hand;
        }

        if (_owner != -1)
        {
            ownerViewID = _owner;
        }

        if (ownerViewID != -1)
        {
            // Assumes the owner view exists and carries PokdengPlayerScript; it fills profile,
            // name and money and records this view in the owner's hand slot.
            PokdengPlayerScript ownscript = PhotonView.Find(ownerViewID).GetComponent<PokdengPlayerScript>();
            if (ownscript.profileImage != null)
                refer.profile.texture = ownscript.profileImage;
            ColorHelper.SetName(refer.name, ownscript.displayName, 15, "...");
            refer.money.text = ownscript.money.ToString("N0");
            SetViewIdInPlayer(ownscript);
        }

        if (_seat != -1)
        {
            seat = _seat;
            // Tells the master client that the hand for this seat and view id now exists.
            PokdengMain.Singleton.photonView.RPC("RpcSuccessedCreateHand", PhotonTargets.MasterClient, seat, photonView.viewID);
        }

        if (hand > -1)
        {
            refer.SetHandText(seat, hand);
        }        
    }
    /// <summary>
    /// Records this view id in the owner's hand1, hand2 or hand3 field matching the sub-hand
    /// number; other numbers change nothing.
    /// </summary>
    void SetViewIdInPlayer(PokdengPlayerScript player)
    {
        if (this.hand == 1 )
            player.hand1 = this.photonView.viewID;
        if (this.hand == 2 )
            player.hand2 = this.photonView.viewID;
        if (this.hand == 3 )
            player.hand3 = this.photonView.viewID;
    }
    [PunRPC]
    public void RPCReconnect()
    {
        refer.disconnect.gameObject.SetActive(false);
    }
    /// <summary>
    /// Listener for "PH_load" changes; the new value is the fill amount of the loading image.
    /// </summary>
    public void UpdateLoading(object to, object from)
    {
        refer.loading.fillAmount = (float)to;
    }

    /// <summary>
    /// Takes the seat boxed as object, in the same two-argument shape as UpdateLoading, and ignores
    /// negative seats. Any sort already running is stopped so that only the newest request places
    /// the hands.
    /// </summary>
    public void UpdatePosition(object to, object from)
    {
        int new_seat_index = (int)to;
        Debug.Log("ViewID: " + photonView.viewID + " take Seat: " + to);
        if (new_seat_index < 0)
            return;

        refer.dealer.gameObject.SetActive(seat == 9);
        refer.SetHandText(seat, hand);
        
        if (c_sort != null)
        {
            StopCoroutine(c_sort);
        }
        c_sort = StartCoroutine(wait_for_sort_table(new_seat_index));
    }
    /// <summary>
    /// Waits until every hand in the scene reports IsInitial, fetching the list again when one has
    /// been destroyed, then sorts seats around the local player and waits for the sort to finish.
    /// </summary>
    IEnumerator wait_for_sort_table(int index)
    {
        var _hands = FindObjectsOfType<PokdengHand>();
        int ready_count = 0;
        while (ready_count != _hands.Length)
        {
            ready_count = 0;
            for (int i = 0; i < _hands.Length; i++)
            {
                if (_hands[i] == null)
                {
                    _hands = FindObjectsOfType<PokdengHand>();
                }
                else
                {
                    if (_hands[i].varSync != null)
                    {
                        if (_hands[i].varSync.IsInitial)
                        {
                            ready_count++;
                        }
                    }
                }
            }

            yield return null;
        }

        TableRefer.Singleton.SortLocalSeat(PokdengPlayerScript.LocalPlayer);

        while (!TableRefer.Singleton.isSort)
        {
            yield return null;
        }

        yield return null;

        // Moves every hand, not just this one, to its local seat, waiting for any hand still at
        // seat -1, then re-lays the bet money.
        var hands = FindObjectsOfType<PokdengHand>();
        for (int i = 0; i < hands.Length; i++)
        {
            while(hands[i].seat == -1)
            {
                yield return null;
            }
            hands[i].transform.position = TableRefer.Singleton.localSeats[hands[i].seat].position;
        }
        MoneyUI.RefreshBetMoneyPosition();
    }

    /// <summary>
    /// Asks the "CurrentHand" cloud script for this sub-hand, replaces localData with the result
    /// and recomputes cardCount. onDone runs only on success, and errors are just logged. Needs
    /// localData to exist.
    /// </summary>
    public void GetCurrentHandValue(UnityEngine.Events.UnityAction onDone)
    {
        ExecuteCloudScriptRequest req = new ExecuteCloudScriptRequest()
        {
            FunctionName = "CurrentHand",
            FunctionParameter = new CurrentHandInput()
            {
                index = hand,
            },
            GeneratePlayStreamEvent = true
        };
        Action<ExecuteCloudScriptResult> OnSuccess = (info) =>
        {
            Debug.Log("pfid: " + playfabID + "_" + hand + " " + info.FunctionResult.ToString());
            CurrentHand current_hand = JsonUtility.FromJson<CurrentHand>(info.FunctionResult.ToString());
            localData.Set(current_hand);
            cardCount = localData.HowManyCard;
            onDone();
        };
        Action<PlayFabError> OnError = (error) =>
        {
            Debug.LogError("CurrentHand: " + error.ToString());
        };

        PlayFabClientAPI.ExecuteCloudScript(req, OnSuccess, OnError);
    }
    /// <summary>
    /// The checks at the start use Unity's overloaded null test, so a destroyed hand returns early.
    /// </summary>
    public void SendCardBackToDealer()
    {
        if (this == null)
            return;
        if (this.gameObject == null)
            return;

        if (photonView != null && photonView.isMine)
        {
            // Only the owner may clear the synced show flag; every client still resets its own
            // display and local copy.
            this.isShow = false;
        }
        is_show_fx = 0;
        refer.scoreRoot.SetActive(false);

        localData.ResetHand();

        // Each of the three cards is animated to the dealer's seat, or to the world origin when no
        // dealer is found, over 0.5 seconds.
        PokdengHand dealer = Dealer;
        Vector3 pos = Vector3.zero;
        if (dealer != null)
        {
            pos = dealer.GetPosition;
        }

        S_AnimateDealCard.SendCardBack(this, 0, 0.5f, 0f, pos);
        S_AnimateDealCard.SendCardBack(this, 1, 0.5f, 0f, pos);
        S_AnimateDealCard.SendCardBack(this, 2, 0.5f, 0f, pos);

        AudioManager.Play("send_card_back", transform.position);
    }
    /// <summary>
    /// Clicking another player's hand opens their profile and then also goes through the checks
    /// below. Hand 1 is never removable, and only the local player may remove their own sub-hands.
    /// </summary>
    public void ClickRemoveSubHand()
    {
        if (PF_User.info.AccountInfo.PlayFabId != playfabID)
        {
            UserViewWindow.Open(GetOwner.userName, () => { });
        }

        if (hand <= 1)
            return;

        if (PokdengPlayerScript.LocalPlayer.playfabId != playfabID)
            return;

        // Outside the Waiting and NextGame states the click toggles a removal request and its icon
        // instead of removing now.
        if (PokdengMain.Singleton.gameState == PokdengMain.State.Waiting || PokdengMain.Singleton.gameState == PokdengMain.State.NextGame)
        {
            RemoveSubHand();
        }
        else
        {
            queueToRemove = !queueToRemove;
            refer.removing.gameObject.SetActive(queueToRemove);
        }
    }
    /// <summary>
    /// Only sub-hands 2 and 3 are removed: the owner's matching slot is cleared, the seat is
    /// refilled and the networked object is destroyed.
    /// </summary>
    public void RemoveSubHand()
    {
        if (hand == 2 || hand == 3)
        {
            if (hand == 2)
            {
                PhotonView.Find(ownerViewID).GetComponent<PokdengPlayerScript>().hand2 = -1;
            }
            if (hand == 3)
            {
                PhotonView.Find(ownerViewID).GetComponent<PokdengPlayerScript>().hand3 = -1;
            }
            TableRefer.Singleton.RefillEmptySeat(seat);
            EmptySeat.RefreshState();
            PhotonNetwork.Destroy(this.gameObject);
        }
    }
    /// <summary>
    /// Callback for the bot's call-card decision: a third card leads to CallCard, otherwise the
    /// hand moves on to EndOrRecievedCallCard.
    /// </summary>
    public void OnShouldICallCard(ExecuteCloudScriptResult result)
    {
        Debug.Log(result.FunctionResult + ": " + refer.name.text + " " + refer.subHand.text);
        S_ViewCard.BotCallCardResult bot_result = JsonUtility.FromJson<S_ViewCard.BotCallCardResult>(result.FunctionResult.ToString());
        if (bot_result.Call3rdCard)
        {
            state = PokdengHand.State.CallCard;
        }
        else
        {
            state = PokdengHand.State.EndOrRecievedCallCard;
        }
    }
    /// <summary>
    /// A failed decision call counts as not calling, so the round can still advance.
    /// </summary>
    public void OnError_should_i_call_card(PlayFabError error)
    {
        Debug.LogError("Error: Should I Call Card " + refer.name.text + " " + refer.subHand.text);
        state = PokdengHand.State.EndOrRecievedCallCard;
    }
    /// <summary>
    /// Loads the hand returned after calling a card, updates cardCount from the real cards and
    /// moves to ViewingCard.
    /// </summary>
    public void OnCallCardResult(ExecuteCloudScriptResult result)
    {
        CurrentHand hand = JsonUtility.FromJson<CurrentHand>(result.FunctionResult.ToString());
        localData.Set(hand);
        cardCount = localData.HowManyCard;
        state = PokdengHand.State.ViewingCard;
        Debug.Log(seat + " get: " + localData.Hand1 + "," + localData.Hand2 + "," + localData.Hand3 + " " + localData.toString());
    }
    public void OnClickAskMoreCard(bool yes)
    {
        if (yes)
        {
            state = PokdengHand.State.CallCard;
        }
        else
        {
            state = PokdengHand.State.EndOrRecievedCallCard;
        }
    }

    /// <summary>
    /// Any client can call this; it forwards the request to the view owner, who broadcasts the
    /// current SyncData to all.
    /// </summary>
    [PunRPC]
    void RequestSyncData()
    {
        photonView.RPC("RpcGetRequestSyncData", photonView.owner);
    }
    [PunRPC]
    void RpcGetRequestSyncData()
    {
        if (photonView.isMine)
        {
            SendSyncData();
        }
    }
    void SendSyncData()
    {
        if (photonView.isMine)
        {
            photonView.RPC("RpcRecieveSyncData", PhotonTargets.All, syncData.GetJsonPackedData());
        }
    }    
    [PunRPC]
    void RpcRecieveSyncData(string json)
    {
        syncData.ApplyData(json, this);
    }
    [PunRPC]
    public void RpcTakeSeat(int index)
    {
        if (_do_take_seat != null)
            StopCoroutine(_do_take_seat);
        _do_take_seat = StartCoroutine(DoTakeSeat(index));
    }
    /// <summary>
    /// The sync snapshot gets the seat at once, but the synced seat waits until _1_setupvar has
    /// added "PH_seat", since an RPC can arrive before it runs.
    /// </summary>
    IEnumerator DoTakeSeat(int index)
    {
        syncData.S = index;
        while (Var.ContainsKey("PH_seat") == false)
        {
            yield return null;
        }

        seat = index;
    }
    /// <summary>
    /// Reveals a hand on every client. The owner also sets the synced show flag, so later
    /// RpcRequestHand replies carry the real cards.
    /// </summary>
    [PunRPC]
    public void RpcShowCard(string json)
    {
        CurrentHand tmp = JsonUtility.FromJson<CurrentHand>(json);
        Debug.Log("Recieve Hand: " + seat + " show card: " + tmp.Hand1 + "," + tmp.Hand2 + "," + tmp.Hand3 + " " + tmp.toString());
        if (photonView.isMine)
        {
            this.isShow = true;
        }
        localData.Set(tmp);
        CardReference.SetCard(refer.cards[0], tmp.Hand1);
        CardReference.SetCard(refer.cards[1], tmp.Hand2);
        CardReference.SetCard(refer.cards[2], tmp.Hand3);
        // Other players' hands play an effect named by the hand type, and "pok" gets the score
        // appended, e.g. "pok" with score 8 gives "pok8".
        if(playfabID != PF_User.info.AccountInfo.PlayFabId)
        {
            string type = tmp.type;
            if (tmp.type == "pok")
                type += tmp.score;
            FxUI.GetFx(type, this.GetPosition);
        }
        
        refer.scoreRoot.SetActive(true);
        refer.score.text = tmp.toString();

        // A pok in the dealer's hand plays a sound only for clients that are not the dealer.
        if (IsDealerHand)
        {
            if(PokdengPlayerScript.LocalPlayer.IsDealer == false)
            {
                if (tmp.type == "pok")
                {
                    AudioManager.Play("dealer pok", Vector3.zero);
                }
            }
        }
    }
    /// <summary>
    /// Only the owner applies a seat change, and it clears isSort first so the table is sorted
    /// again around the new seat.
    /// </summary>
    [PunRPC]
    public void RpcChangeSeat(int seat_index)
    {
        if (!photonView.isMine)
            return;

        TableRefer.Singleton.isSort = false;
        seat = seat_index;
    }
    /// <summary>
    /// Draws the three cards from localData as they stand.
    /// </summary>
    public void ViewCard_MidGameConnect(int count)
    {
        CardReference.SetCard(refer.cards[0], localData.Hand1);
        CardReference.SetCard(refer.cards[1], localData.Hand2);
        CardReference.SetCard(refer.cards[2], localData.Hand3);
    }
    /// <summary>
    /// Orders hands by ascending seat, e.g. seat 2 against seat 5 gives -3.
    /// </summary>
    public int CompareTo(PokdengHand other)
    {
        return seat - other.seat;
    }
    /// <summary>
    /// Tweens the money label from the previous got_money to the new value, restarting from there
    /// if a tween is already running.
    /// </summary>
    public void AnimateGotMoney(float to)
    {
        float old = got_money;
        got_money = to;
        if (c_got_money != null)
            StopCoroutine(c_got_money);
        c_got_money = StartCoroutine(animate_got_money(old));   
    }
    IEnumerator animate_got_money(float from)
    {
        float start_value = from;
        float value = 0f;
        string text_color = string.Empty;
        string end_text_color = string.Empty;
        // value grows by twice the frame time, so the tween lasts about half a second. Example:
        // from 0 to -100, after 0.25 seconds value is 0.5 and the label shows -50.00 in the lose
        // colour.
        while (value < 1f)
        {
            value += Time.deltaTime * 2f;
            value = Mathf.Clamp(value, 0f, 1f);
            float _current_value = Mathf.Lerp(start_value, got_money, value);
            if(_current_value < 0f)
            {
                text_color = ColorHelper.ToHexTag(PokdengMain.Singleton.m_result.LoseMoneyColor);
                end_text_color = "</color>";
            }
            refer.totalMoney.text = text_color + _current_value.ToString("N2") + end_text_color;
            yield return null;
        }

        // The final text always uses the lose colour for a negative total and the got colour
        // otherwise, with two decimals.
        if (got_money < 0)
        {
            text_color = ColorHelper.ToHexTag(PokdengMain.Singleton.m_result.LoseMoneyColor);
            end_text_color = "</color>";
        }
        else {
            text_color = ColorHelper.ToHexTag(PokdengMain.Singleton.m_result.GotMoneyColor);
            end_text_color = "</color>";
        }
        refer.totalMoney.text = text_color + got_money.ToString("N2") + end_text_color;
    }
}
}
