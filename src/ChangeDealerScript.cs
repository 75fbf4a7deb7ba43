/*
 * Shows a panel inviting the local player to become dealer when the room has none. The button is
 * enabled only if the player's money reaches the room's dealer minimum. A MyTimeout counts down
 * WaitTime, and when it fires on the master client the room is closed. Update hides the panel once
 * PokdengMain's DealerQueue reads -1.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeDealerScript : MonoBehaviour
{
    public CanvasGroupFunction canvas;
    public Image timer;
    public Button okButton;
    public Text textTitle;
    public Text textButton;
    public float WaitTime = 20f;

    public MyTimeout timeout;

    private void Start()
    {
    }

    public void Show()
    {
        canvas.Show(true);

        var room_setting = RoomInfoHelper.GetInfo(PhotonNetwork.room);
        var player = Pokdeng.PokdengPlayerScript.LocalPlayer;

        if (player.money >= room_setting.MinimumDealerMoneyNeed)
        {
            okButton.interactable = true;
            textButton.text = "ขอเป็นเจ้า";
            textTitle.text = "ไม่มีเจ้ามืออยู่ในห้อง\nรับสมัครเจ้ามือคนใหม่";
        }
        else
        {
            okButton.interactable = false;
            textButton.text = "ขอเป็นเจ้า";
            textTitle.text = "ไม่มีเจ้ามืออยู่ในห้อง\nรับสมัครเจ้ามือคนใหม่ (คุณมีเงินทุนไม่พอสำหรับเป็นเจ้า: " + room_setting.MinimumDealerMoneyNeed.ToString("N0") + ")";
        }

        if (timeout == null)
        {
            timeout = new MyTimeout();
        }
        // On other clients the callback does nothing, so the master client is the one that closes
        // the room.
        timeout.Reset(WaitTime, () =>
        {
            if (PhotonNetwork.isMasterClient)
            {
                timeout.Stop = true;
                Pokdeng.HandlePhotonCallback.CloseRoom();
            }
        }, 5f);
    }

    private void Update()
    {
        // The timer image is refreshed only on frames where timeout.Update returns true.
        if(timeout != null && timeout.Update())
        {
            timer.fillAmount = timeout.GetFillTime;
        }

        if(Pokdeng.PokdengMain.Singleton.DealerQueue == -1)
        {
            canvas.Show(false);
        }
    }

    /// <summary>
    /// Sends this player's view ID to every client through RpcQueueDealer.
    /// </summary>
    public void ClickOk()
    {
        Pokdeng.PokdengMain.Singleton.photonView.RPC("RpcQueueDealer", PhotonTargets.All, Pokdeng.PokdengPlayerScript.LocalPlayer.photonView.viewID);
    }
}
