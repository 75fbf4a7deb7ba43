/*
 * Handles Photon connection callbacks for the lobby, implementing every IPunCallbacks method but
 * acting in only a few. A lost connection notifies the chat UI and can offer a retry popup that
 * reloads the main menu scene. A failed connection shows a popup whose button calls MainPlayfab's
 * Logout. The PingHandle on the same object is shown on joining the lobby and hidden on leaving it
 * or joining a room, and joining a room also switches the audio mixer to the gameplay snapshot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using PlayFab;

public class HandleCallbackLobby : MonoBehaviour, IPunCallbacks
{
    /// <summary>
    /// This editor context-menu entry drops the Photon connection, which exercises the disconnect
    /// handling below.
    /// </summary>
    [ContextMenu("Disconnect")]
    void TestDisconnect()
    {
        PhotonNetwork.Disconnect();    
    }

    public string MainMenuScene = "_MainMenu";
    #region IPunCallbacks implementation

    public void OnPhotonPlayerActivityChanged(PhotonPlayer player)
    {
    }

    public void OnOwnershipTransfered(object[] obj)
    {
    }

    public void OnConnectedToMaster()
    {   }

    public void OnConnectedToPhoton()
    {   }

    public void OnConnectionFail(DisconnectCause cause)
    {   }

    public void OnCreatedRoom()
    {   }

    public void OnCustomAuthenticationFailed(string debugMessage)
    {   }

    public void OnCustomAuthenticationResponse(Dictionary<string, object> data)
    {   }

    public void OnDisconnectedFromPhoton()
    {
        // Outside play mode, for example while the editor stops, no chat notice, popup or scene
        // load is attempted.
        if (!Application.isPlaying)
            return;
        
        Debug.Log("on disconnected from photon");

        if(MyChatUI.Singleton != null)
            MyChatUI.Singleton.OnDisconnected();

        // The retry popup appears only when at most one scene is loaded. With more scenes open,
        // the disconnect is only logged and passed to the chat UI.
        if(UnityEngine.SceneManagement.SceneManager.sceneCount <= 1)
        ErrorScript.Popup(
            "Disconnected from server",
            "Retry",
            ()=>UnityEngine.SceneManagement.SceneManager.LoadScene(MainMenuScene),
            destory_on_click: true
        );
    }

    public void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        ErrorScript.Popup(
            "ไม่สามารถเชื่อมต่อกับเซิฟเวอร์ \n" + cause.ToString(),
            "กลับไปหน้าแรก",
            ()=>MainPlayfab.Singleton.Logout(),
            destory_on_click: true
        );
    }

    public void OnJoinedLobby()
    {
        ShowPing(true);
    }

    /// <summary>
    /// Toggles the PingHandle and its text together, and only when the enabled state actually
    /// changes. An object without a PingHandle is left alone.
    /// </summary>
    void ShowPing(bool show) {
        var ping = GetComponent<PingHandle>();
        if (ping) {
            if (ping.enabled != show) {
                ping.enabled = show;
                ping.text.gameObject.SetActive(show);
            }
        }
    }

    public void OnJoinedRoom()
    {
        BGMScript.SetMixer(BGMScript.MySnapshot.Gameplay);

        ShowPing(false);
    }

    public void OnLeftLobby()
    {
        ShowPing(false);
    }

    public void OnLeftRoom()
    {
    }

    public void OnLobbyStatisticsUpdate()
    {
    }

    public void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
    }

    public void OnOwnershipRequest(object[] viewAndPlayer)
    {
    }

    public void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
    }

    public void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
    }

    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
    }

    public void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
    }

    public void OnPhotonMaxCccuReached()
    {
    }

    public void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
    }

    public void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
    }

    public void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
    }

    public void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
    }

    public void OnReceivedRoomListUpdate()
    {
    }

    public void OnUpdatedFriendList()
    {
    }

    public void OnWebRpcResponse(OperationResponse response)
    {
    }

    #endregion
}
