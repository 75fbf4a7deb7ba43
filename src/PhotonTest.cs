/*
 * Logs a user in to PlayFab with the typed name and password, keeps the returned account payload
 * in PF_User, then connects to Photon and hides the login form. Photon callbacks then drive room
 * entry: on reaching the master server the client joins a random room, or creates one if none is
 * free, and the creator spawns the shared main game object. Each client that joins spawns its own
 * player prefab.
 */
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Pokdeng;

public class PhotonTest : Photon.PunBehaviour {

	public InputField id;
	public InputField pass;
	public GameObject loginUI;

	public string MainGame = "Pokdeng/Main";
	public string PlayerPath = "Pokdeng/Pokdeng Player";
	public string titleId = "YOUR_TITLE_ID";

	// Use this for initialization
	void Start () {
		// Without the lobby, PUN calls OnConnectedToMaster once connected, and that callback
		// starts the room search.
		PhotonNetwork.autoJoinLobby = false;
		// Objects a player instantiated stay in the room after that player leaves.
		PhotonNetwork.autoCleanUpPlayerObjects = false;
	}


	public void Login ()
	{
		var request = new LoginWithPlayFabRequest () {
			Username = id.text,
			Password = pass.text,
			TitleId = titleId,
			InfoRequestParameters = new GetPlayerCombinedInfoRequestParams {
				GetUserVirtualCurrency = true,
				GetPlayerStatistics = true,
				GetUserAccountInfo = true,
				GetUserReadOnlyData = true,
				UserReadOnlyDataKeys = new System.Collections.Generic.List<string> () {
					"dc_money"
				},
				GetUserData = true,
				UserDataKeys = new System.Collections.Generic.List<string> () {
					"avatar"
				}
			}
		};
		PlayFabClientAPI.LoginWithPlayFab (request, (LoginResult ok) => {

			if (ok.InfoResultPayload.UserReadOnlyData.ContainsKey ("dc_money")) {
			}

			// Later scripts read the PlayFab id from this shared payload, and it is stored here
			// before Photon connects.
			PF_User.info = ok.InfoResultPayload;
			PF_User.UserName = ok.InfoResultPayload.AccountInfo.Username;


			PhotonNetwork.ConnectUsingSettings("pokdeng0.1");
			loginUI.SetActive(false);

		}, (PlayFabError error) => {
			Debug.LogError (error.ToString());
		});
	}

    public override void OnJoinedRoom()
    {
        PhotonNetwork.Instantiate(PlayerPath, Vector3.zero, Quaternion.identity, 0);
    }

	public override void OnCreatedRoom ()
	{
		// Only the room creator gets this callback, and a scene object belongs to the room rather
		// than to this player.
		PhotonNetwork.InstantiateSceneObject (MainGame, Vector3.zero, Quaternion.identity, 0, null);
	}

	public override void OnConnectedToMaster()
	{
		// #Critical: The first we try to do is to join a potential existing room. If there is, good, else, we'll be called back with OnPhotonRandomJoinFailed()
		Debug.Log("OnConnectedToMaster() was called by PUN. Now this client is connected and could join a room. Calling: PhotonNetwork.JoinRandomRoom();");
		PhotonNetwork.JoinRandomRoom();
	}

	public void OnPhotonRandomJoinFailed()
	{
		Debug.Log("OnPhotonRandomJoinFailed() was called by PUN. No random room available, so we create one. Calling: PhotonNetwork.CreateRoom(null, new RoomOptions() {maxPlayers = 4}, null);");
		PhotonNetwork.CreateRoom(null, RoomInfoStruct.GetDefault().GetRoomOption(), null);
	}
}
