/*
 * Drives the table screen from Photon custom properties: the room value "st" selects the stage,
 * "dl" names a player, and the player property "isDealer" marks who gets placed and who may start.
 * On the master client, Awake flags the "dl" player and moves "st" from 0 to 1. The flagged
 * player's enClickPlay sets 2, and the master's Update sets 3 when the bet timer runs out. Each
 * property change or join re-runs CreatePlayer, which instantiates one object per flagged player,
 * and CheckPlayerCount, which switches panels for the current stage.
 */
using UnityEngine;
using Photon;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine.UI;

public class PhoSetPosition : Photon.PunBehaviour
{
    public GameObject                           goParent;
    public GameObject                           goPFPlayer;
    public List<Sprite>                         sFaceList;
    public PDPosition                           pdDealer;
    public PDPosition                           pdLocalPlayer;
    public List<PDPosition>                     pdPositionList;
    public GameObject                           goUIWait;
    public GameObject                           goUIDealrConfirm;
    public GameObject                           goUIWaitBet;

    public Image                                imgBetTime;

    public CanvasGroup                          cgBtnBet;
    public Text                                 textBet;
    /// <summary>
    /// True only from stage 2 until stage 3; the bet buttons ignore clicks at any other time.
    /// </summary>
    bool                                        isCanBet;

    int                                         countPos;

    /// <summary>
    /// Player name to slot: 11 for the "dl" player, 10 for the local player, and 0 upward for
    /// indexes into pdPositionList.
    /// </summary>
    public Dictionary<string, int>              dictPlayer;

    int                                         iState;
    /// <summary>
    /// Last stage handled by CheckPlayerCount, so the setup for stages 2 and 3 runs once per entry;
    /// it starts at 0.
    /// </summary>
    int                                         ibuffState;

    /// <summary>
    /// Seconds elapsed on the bet timer, capped at fTimeBetMax.
    /// </summary>
    float                                       fTimeBetCount;
    /// <summary>
    /// Bet amount, moved in steps of 10 within 0 to 100.
    /// </summary>
    int                                         iBet = 50;
    float fTimeBetMax = 10f;

    /// <summary>
    /// Only the master client, and only while "st" is 0, flags the player named by "dl" and moves
    /// "st" to 1, so the flag is set once per room; the cast requires "st" to be stored as a byte.
    /// </summary>
    void Awake()
    {
        dictPlayer = new Dictionary<string, int>();
        if (!PhotonNetwork.player.customProperties.ContainsKey("isDealer"))
        {
            Debug.Log("isSet");
        }

        if (PhotonNetwork.isMasterClient && (byte)PhotonNetwork.room.customProperties["st"] == 0)
        {
            foreach(PhotonPlayer pPlayer in PhotonNetwork.playerList)
            {
                if(pPlayer.name == (string)PhotonNetwork.room.customProperties["dl"])
                {
                    pPlayer.SetCustomProperties(new Hashtable() { { "isDealer", true } });
                    Debug.Log("isDealer");
                }
            }

            PhotonNetwork.room.SetCustomProperties(new Hashtable() { { "st", (byte)1 } });
        }

        CreatePlayer();
    }

    /// <summary>
    /// Places each player that has an "isDealer" key, whatever its value, and skips names already
    /// in dictPlayer, so repeated calls add only newcomers. The "dl" player takes 11, the local
    /// player 10, and others the lowest index not already held. With 11, 10 and 0 held, the next
    /// player gets 1, and if the player at 0 leaves, 0 is reused.
    /// </summary>
    public void CreatePlayer()
    {
        foreach (PhotonPlayer pPlayer in PhotonNetwork.playerList)
        {
            if (pPlayer.customProperties.ContainsKey("isDealer"))
            {
                if (!dictPlayer.ContainsKey(pPlayer.name))
                {
                    dictPlayer.Add(pPlayer.name, -1);
                    PDPosition pdp;
                    if (pPlayer.name == (string)PhotonNetwork.room.customProperties["dl"])
                    {
                        pdp = pdDealer;
                        dictPlayer[pPlayer.name] = 11;
                    }
                    else if (pPlayer.isLocal)
                    {
                        pdp = pdLocalPlayer;
                        dictPlayer[pPlayer.name] = 10;
                    }
                    else
                    {
                        // The first seat nobody holds, so the seats of players who left are used again.
                        countPos = 0;
                        while (dictPlayer.ContainsValue(countPos)) countPos++;
                        pdp = pdPositionList[countPos];
                        dictPlayer[pPlayer.name] = countPos;
                    }

                    // Each object is parented under goParent and named after its player, which is
                    // how OnPhotonPlayerDisconnected finds it again.
                    GameObject goTmp = Instantiate(goPFPlayer, Vector3.zero, Quaternion.identity);
                    goTmp.transform.parent = goParent.transform;
                    goTmp.name = pPlayer.name;
                    PDPlayer pdplayer = goTmp.GetComponent<PDPlayer>();
                }
            }
            else
            {
                Debug.Log("Not Have");
            }
        }
    }

    /// <summary>
    /// Any room property change re-runs placement and the stage check.
    /// </summary>
    public override void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
    {
        Debug.Log("On Photon Room Change");
        CreatePlayer();
        CheckPlayerCount();
    }

    public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        Debug.Log("On Photon Player Change");
        CreatePlayer();
        CheckPlayerCount();
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        Debug.Log("On Photon Player Connect");
        CreatePlayer();
        CheckPlayerCount();
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        Debug.Log("On Photon Player Disconnect");
        // The leaver's seat is freed, so a player coming back under the same name is placed again.
        if (dictPlayer.Remove(otherPlayer.name))
            Destroy(goParent.transform.Find(otherPlayer.name).gameObject);
        // The stage is re-checked with the new room count, which can send the flagged player back
        // to the wait panel.
        CheckPlayerCount();
    }

    /// <summary>
    /// Runs the bet timer only in stage 2, draining imgBetTime from 1 to 0 over fTimeBetMax
    /// seconds; after 4 s the fill is 1 - 4/10 = 0.6.
    /// </summary>
    void Update()
    {
        if(ibuffState == 2)
        {
            if (fTimeBetCount < fTimeBetMax)
            {
                fTimeBetCount += Time.deltaTime;

                if(fTimeBetCount >= fTimeBetMax)
                {
                    // Clamping to the max ends the count, so the master writes "st" 3 once for
                    // this run of the timer.
                    fTimeBetCount = fTimeBetMax;
                    if (PhotonNetwork.player.isMasterClient)
                    {
                        PhotonNetwork.room.SetCustomProperties(new Hashtable() { { "st", (byte)3 } });
                    }
                }

                imgBetTime.fillAmount = 1f - (fTimeBetCount / fTimeBetMax);
            }
        }
    }

    /// <summary>
    /// Reads "st" through ToString and int.Parse, so any integer type stored there works.
    /// </summary>
    public void CheckPlayerCount()
    {
        Debug.Log("Count : " + PhotonNetwork.room.playerCount);
        Debug.Log("OnPlayer");
        Debug.Log(PhotonNetwork.room.customProperties["st"].ToString());
        switch (int.Parse(PhotonNetwork.room.customProperties["st"].ToString()))
        {
            // Stage 1: a local player whose "isDealer" is true sees the confirm panel once the
            // room has 3 or more players, and the wait panel otherwise. A false flag also gives
            // the wait panel, and players with no key see no change.
            case 1:
                if (PhotonNetwork.player.customProperties.ContainsKey("isDealer"))
                {
                    if ((bool)PhotonNetwork.player.customProperties["isDealer"])
                    {
                        if (PhotonNetwork.room.playerCount >= 3)
                        {
                            goUIDealrConfirm.SetActive(true);
                            goUIWait.SetActive(false);

                            fTimeBetCount = 0;
                        }
                        else
                        {
                            goUIDealrConfirm.SetActive(false);
                            goUIWait.SetActive(true);
                        }
                    }
                    else
                    {
                        goUIDealrConfirm.SetActive(false);
                        goUIWait.SetActive(true);
                    }
                }
                break;
            // Stage 2 setup runs once: the bet panel comes on, betting is enabled, the timer
            // resets so Update starts counting, and every seat's cgseat is hidden.
            case 2:
                if (ibuffState != 2)
                {
                    ibuffState = 2;

                    goUIDealrConfirm.SetActive(false);
                    goUIWait.SetActive(false);
                    goUIWaitBet.SetActive(true);

                    cgBtnBet.alpha = 1f;
                    isCanBet = true;

                    fTimeBetCount = 0f;

                    foreach (PDPosition pdPo in pdPositionList)
                    {
                        pdPo.cgseat.alpha = 0f;
                    }
                }
                break;
            // Stage 3 closes betting: the panel is hidden, the button is dimmed to half alpha and
            // clicks are ignored.
            case 3:
                if (ibuffState != 3)
                {
                    ibuffState = 3;

                    goUIWaitBet.SetActive(false);

                    cgBtnBet.alpha = 0.5f;
                    isCanBet = false;
                }
                break;
        }
    }

    /// <summary>
    /// Only a local player whose "isDealer" is true can move the room to stage 2; each client then
    /// handles the change in CheckPlayerCount through the property callback.
    /// </summary>
    public void enClickPlay()
    {
        if(PhotonNetwork.player.customProperties.ContainsKey("isDealer") && (bool)PhotonNetwork.player.customProperties["isDealer"])
            PhotonNetwork.room.SetCustomProperties(new Hashtable() { { "st", (byte)2 } });
    }

    /// <summary>
    /// Adds 10 and caps the amount at 100, so 50 goes to 60 and 100 stays 100; the label changes
    /// only on these clicks.
    /// </summary>
    public void enClickBetPlus()
    {
        if(isCanBet)
        {
            iBet += 10;
            if (iBet > 100)
                iBet = 100;
            textBet.text = iBet.ToString();
        }
    }

    /// <summary>
    /// Subtracts 10 with a floor of 0, so 10 goes to 0 and 0 stays 0.
    /// </summary>
    public void enClickBetMinus()
    {
        if (isCanBet)
        {
            iBet -= 10;
            if (iBet < 0)
                iBet = 0;
            textBet.text = iBet.ToString();
        }
    }
}
