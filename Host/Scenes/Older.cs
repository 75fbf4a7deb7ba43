// Scenes of the older table (PhoStateSync/PhoStateMaster/PhoStateAllClient, PhoPlayerSync, PhoInventSync,
// PhoSetPosition, PhoCheckPlayer, PDUIWait, PDUICoinBet, the PD* seats, WriteEvent, PhoToolCalCard):
//   "OlderTable"   the way in: log in to PlayFab (username and password, as PhotonTest and AdminPlayfab do) and
//                  join the older table's Photon room; "UI_GamePlay" is then loaded over it, additively, since
//                  PhoStateSync.ToExitRoom leaves the room and unloads "UI_GamePlay" only.
//   "UI_GamePlay"  the older table: ten seats (seat 10, index 9, the dealer's), the round run by the master client.
// Nothing in src makes the older table's room or fills PF_User for it (the lobby makes "_PokdengGame" rooms and
// PhotonTest joins with RoomInfoStruct's settings), so OlderTableDoor does what the table's scripts read:
//   PF_User.UserName, PlayfabID, FacebookID and Inventory (PhoPlayerSync.Awake: VirtualCurrency "11");
//   PhotonNetwork.playerName = PF_User.UserName (PhoPlayerSync keys players by it and drops them by player.name);
//   room properties "st" (a byte, 0 when made: PhoSetPosition.Awake casts it), "dl" (the dealer's player name: the
//   room's maker, who also gets seat 10), "rn", "b", "t" (shown by PhoCheckPlayer);
//   player properties "username" and "coin" (shown by PhoCheckPlayer).
// The small test scripts of the table (TestButton, TestShortCut, TestCreatePlayer, TestAnim, TestPDPosMoney, PhoTestShowState)
// sit on the table's "Tests" panel, shown by the "ShowTests" toggle.
using ExitGames.Client.Photon;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
	public static class Older
	{
		public static void Register()
		{
			Engine.RegisterScene("OlderTable", BuildDoor);
			Engine.RegisterScene("UI_GamePlay", BuildTable);
		}

		static void BuildDoor()
		{
			var door = Build.Obj<OlderTableDoor>("OlderTable");
			var form = door.form = Build.Obj("Form", door.transform);
			door.id = Build.Input("id", form.transform);
			door.pass = Build.Input("pass", form.transform);
			door.room = Build.Input("room", form.transform);
			door.room.text = "1";
			Build.Button("Join", form.transform, door, "Join");
			Tools.QuickLogin(form.transform, door.id, door.pass, door, "Join");
			door.status = Build.Label("Status", door.transform);
			Tools.Debugger();
			Fill.Tree(door.gameObject);
		}

		static void BuildTable()
		{
			var root = Build.Obj("GamePlay");
			Build.Obj<LocalizationManager>("Localization", root.transform);
			CardDeck deck = Demos.Deck(root.transform);

			// The seats: index i shows position i + 1; each client shows itself at position 5 (PhoPlayerSync).
			var table = Build.Obj("Table", root.transform);
			GameObject chip = Engine.Asset(() => Chip("PDMoneyChip", null).gameObject);
			var seats = new PDPosition[10];
			for (int i = 0; i < seats.Length; i++) seats[i] = Seat("Seat" + (i + 1), table.transform, chip);
			// The other seat layout (PDO*): fields only, read by no script.
			var layout = Build.Obj<PDOPlayer>("OtherLayout", table.transform);
			layout.pv = layout.gameObject.AddComponent<PDOValue>();
			layout.pos1 = Build.Obj<PDOPosition>("Pos1", layout.transform);
			layout.pos2 = Build.Obj<PDOPosition>("Pos2", layout.transform);
			layout.pos3 = Build.Obj<PDOPosition>("Pos3", layout.transform);
			foreach (var pos in new[] { layout.pos1, layout.pos2, layout.pos3 }) pos.player = layout;
			layout.gameObject.SetActive(false);

			// The round's UI: the wait prompt with its yes/no, the coin bet, the state, loading and "more players".
			var ui = Build.Obj("UI", root.transform);
			var wait = Build.Obj<PDUIWait>("Wait", ui.transform);
			wait.goUI = Build.Obj("Prompt", wait.transform);
			wait.textWord = Build.Label("Word", wait.goUI.transform);
			wait.imgFillAmount = Build.Obj<Image>("Time", wait.goUI.transform);
			wait.goUIBG = Build.Obj("Background", wait.goUI.transform);
			wait.goBtn = Build.Obj("Buttons", wait.goUI.transform);
			wait.btnYes = Build.Button("Yes", wait.goBtn.transform, wait, "evOnClickYes");
			wait.textYes = wait.btnYes.GetComponentInChildren<Text>();
			wait.btnNo = Build.Button("No", wait.goBtn.transform, wait, "evOnClickNo");
			wait.textNo = wait.btnNo.GetComponentInChildren<Text>();
			var coin = Build.Obj<PDUICoinBet>("CoinBet", ui.transform);
			coin.textHead = Build.Label("Head", coin.transform);
			coin.textBet = Build.Label("Bet", coin.transform);
			coin.cgBtnBet = Build.Obj<CanvasGroup>("Buttons", coin.transform);
			Build.Button("BetPlus", coin.cgBtnBet.transform, coin, "enClickBetPlus");
			Build.Button("BetMinus", coin.cgBtnBet.transform, coin, "enClickBetMinus");

			// The networked part, on one scene PhotonView: PhoInventSync before PhoPlayerSync (the players' money must be
			// known when their seats are read) and PhoStateSync, each sending its OnPhotonSerializeView in that order.
			var sync = Build.Obj("Sync", root.transform);
			sync.AddComponent<PhotonView>().viewID = 1;
			var invent = sync.AddComponent<PhoInventSync>();
			var players = sync.AddComponent<PhoPlayerSync>();
			var state = sync.AddComponent<PhoStateSync>();
			sync.AddComponent<PhoStateMaster>();
			sync.AddComponent<PhoStateAllClient>();
			var events = sync.AddComponent<WriteEvent>();
			invent.pySync = players;
			players.pdPositionList.AddRange(seats);
			events.hands = new int[3];
			state.cd = deck;
			state.goLoading = Build.Label("Loading", ui.transform, "Loading...").gameObject;
			state.goMore2Player = Build.Label("MorePlayers", ui.transform, "Waiting for 3 players").gameObject;
			state.textState = Build.Label("State", ui.transform);
			state.goTestState = Build.Obj("TestState", ui.transform);
			state.btnNextState = Build.Button("NextState", state.goTestState.transform, state, "enOnclickNextState");
			Build.Button("Exit", ui.transform, state, "enOnclickToExit");

			// The first table flow (room property "st"): the dealer starts the betting, the bet timer runs out.
			var position = Build.Obj<PhoSetPosition>("Position", root.transform);
			position.goParent = Build.Obj("Players", position.transform);
			position.goPFPlayer = Engine.Asset(() => Player("Player"));
			position.pdDealer = seats[9];
			position.pdLocalPlayer = seats[4];
			for (int i = 0; i < 9; i++) if (i != 4) position.pdPositionList.Add(seats[i]);
			position.goUIWait = Build.Label("Wait", position.transform, "Waiting for the dealer").gameObject;
			position.goUIDealrConfirm = Build.Obj("DealerConfirm", position.transform);
			Build.Button("Play", position.goUIDealrConfirm.transform, position, "enClickPlay");
			position.goUIWaitBet = Build.Obj("WaitBet", position.transform);
			position.imgBetTime = Build.Obj<Image>("BetTime", position.goUIWaitBet.transform);
			position.cgBtnBet = Build.Obj<CanvasGroup>("Bet", position.transform);
			position.textBet = Build.Label("Text", position.cgBtnBet.transform, "50");
			Build.Button("Plus", position.cgBtnBet.transform, position, "enClickBetPlus");
			Build.Button("Minus", position.cgBtnBet.transform, position, "enClickBetMinus");
			foreach (var go in new[] { position.goUIWait, position.goUIDealrConfirm, position.goUIWaitBet }) go.SetActive(false);
			var check = Build.Obj<PhoCheckPlayer>("CheckPlayer", root.transform);
			check.textPlayer = Build.Label("Players", check.transform);

			// The test scripts, run when the "Tests" panel opens.
			var tests = Build.Obj("Tests", root.transform);
			tests.SetActive(false);
			Build.Toggle("ShowTests", ui.transform).onValueChanged.AddPersistentListener(tests, "SetActive");
			var button = Build.Obj<TestButton>("TestButton", tests.transform);
			button.cgBtnBet = Build.Obj<CanvasGroup>("Buttons", button.transform);
			button.textBet = Build.Label("TestBet", button.transform, "50");
			Build.Button("Plus", button.cgBtnBet.transform, button, "enClickBetPlus");
			Build.Button("Minus", button.cgBtnBet.transform, button, "enClickBetMinus");
			var shortcut = Build.Obj<TestShortCut>("TestShortCut", tests.transform);
			shortcut.isDebug = true;
			shortcut.toShortcut.AddPersistentListener(button, "enClickBetPlus");
			var create = Build.Obj<TestCreatePlayer>("TestCreatePlayer", tests.transform);
			create.goParent = Build.Obj("Created", create.transform);
			create.goPFPlayer = position.goPFPlayer;
			create.pdDealer = seats[9];
			create.pdLocalPlayer = seats[4];
			create.pdPlayerList.AddRange(position.pdPositionList);
			var anim = Build.Obj<TestAnim>("TestAnim", tests.transform);
			anim.pdDealer = seats[9].psPlayer;
			anim.pd = seats[0].psPlayer;
			var money = Build.Obj<TestPDPosMoney>("TestPDPosMoney", tests.transform);
			money.pd = seats[0];
			money.enPosType = TestPDPosMoney.enumPosType.PosMoney;
			money.pdMoneyBet = Chip("BetChip", money.transform);
			money.pdMoneySubBet = Chip("SubBetChip", money.transform);
			Build.Obj<PhoTestShowState>("PhoTestShowState", tests.transform).textState = Build.Label("RoomState", tests.transform);
			Fill.Tree(root);
		}

		// One seat: face, status (name, money, scores, result), bet chips, three cards and the seat's player.
		static PDPosition Seat(string name, Transform parent, GameObject chip)
		{
			var seat = Build.Obj<PDPosition>(name, parent);
			seat.rtfPos = (RectTransform)seat.transform;
			var face = seat.pf = Build.Obj<PDPosFace>("Face", seat.transform);
			face.goLeg = Build.Obj("Leg", face.transform);
			face.textLeg = Build.Label("Number", face.goLeg.transform);
			face.goCrown = Build.Label("Crown", face.transform, "Dealer").gameObject;
			face.goUnseat = Build.Label("Unseat", face.transform, "Unseat").gameObject;
			face.goToExit = Build.Label("ToExit", face.transform, "Leaving").gameObject;
			face.goDisconnect = Build.Label("Disconnect", face.transform, "Disconnected").gameObject;
			foreach (var go in new[] { face.goLeg, face.goCrown, face.goUnseat, face.goToExit, face.goDisconnect }) go.SetActive(false);
			var status = seat.ps = Build.Obj<PDPosStatus>("Status", seat.transform);
			status.textName = Build.Label("Name", status.transform);
			status.textMoney = Build.Label("Money", status.transform);
			status.pdsSecond = Build.Obj<PDScore>("Score2", status.transform);
			status.pdsThird = Build.Obj<PDScore>("Score3", status.transform);
			status.TextWin = Build.Label("Result", status.transform);
			var money = seat.pm = Build.Obj<PDPosMoney>("Money", seat.transform);
			money.pd = seat;
			money.goPFMoney = chip;
			money.pdMoneyBet = Chip("Bet", money.transform);
			money.pdMoneySubBet = Chip("SubBet", money.transform);
			var cards = seat.pc = Build.Obj<PDPosCard>("Cards", seat.transform);
			cards.pdCard1 = Card("Card1", cards.transform);
			cards.pdCard2 = Card("Card2", cards.transform);
			cards.pdCard3 = Card("Card3", cards.transform);
			var player = seat.psPlayer = Build.Obj<PDPlayer>("Player", seat.transform);
			player.ps = seat;
			player.sName = string.Empty;
			foreach (var go in new GameObject[] { face.gameObject, status.gameObject, cards.gameObject }) go.SetActive(false);
			return seat;
		}

		static PDCard Card(string name, Transform parent)
		{
			var card = Build.Obj<PDCard>(name, parent);
			card.rect = (RectTransform)card.transform;
			card.img = card.gameObject.AddComponent<Image>();
			card.cg = card.gameObject.AddComponent<CanvasGroup>();
			return card;
		}

		static PDMoney Chip(string name, Transform parent)
		{
			var chip = Build.Obj<PDMoney>(name, parent);
			chip.rtfMoney = (RectTransform)chip.transform;
			chip.cg = chip.gameObject.AddComponent<CanvasGroup>();
			chip.textMoney = Build.Label("Text", chip.transform);
			return chip;
		}

		// The player piece that PhoSetPosition and TestCreatePlayer spawn: a PDPlayer with a seat of its own.
		static GameObject Player(string name)
		{
			var player = Build.Obj<PDPlayer>(name);
			player.ps = Seat("Seat", player.transform, Engine.Asset(() => Chip("PDMoneyChip", null).gameObject));
			player.sName = string.Empty;
			Fill.Tree(player.gameObject);
			return player.gameObject;
		}
	}

	/// <summary>
	/// Stand-in for the older table's way in, which src does not hold: logs in to PlayFab, fills PF_User as the table
	/// reads it, joins (or makes) the named room with the properties the table reads, and loads "UI_GamePlay" over
	/// this scene; shows the form again when the room is left.
	/// </summary>
	public class OlderTableDoor : Photon.PunBehaviour
	{
		public InputField id, pass, room;
		public Text status;
		public GameObject form;
		bool joining;

		public void Join()
		{
			status.text = "Logging in";
			var request = new LoginWithPlayFabRequest
			{
				Username = id.text, Password = pass.text,
				InfoRequestParameters = new GetPlayerCombinedInfoRequestParams { GetUserAccountInfo = true },
			};
			PlayFabClientAPI.LoginWithPlayFab(request, login =>
			{
				PF_User.info = login.InfoResultPayload;
				PF_User.UserName = login.InfoResultPayload.AccountInfo.Username;
				PF_User.PlayfabID = login.PlayFabId;
				PF_User.SessionTicket = login.SessionTicket;
				PF_User.FacebookID = StandIn.Settings.FacebookId;
				PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), inventory =>
				{
					PF_User.Inventory = inventory;
					PhotonNetwork.playerName = PF_User.UserName;
					PhotonNetwork.autoJoinLobby = false;
					joining = true;
					status.text = "Joining room " + room.text;
					if (PhotonNetwork.connected) OnConnectedToMaster();
					else PhotonNetwork.ConnectUsingSettings("older");
				}, Failed);
			}, Failed);
		}

		void Failed(PlayFabError error) { status.text = error.ErrorMessage; }

		public override void OnConnectedToMaster()
		{
			if (joining) PhotonNetwork.JoinRoom(room.text);
		}

		public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
		{
			if (!joining) return;
			var properties = new Hashtable
			{
				{ "st", (byte)0 }, { "dl", PhotonNetwork.playerName }, { "rn", room.text }, { "b", 50 }, { "t", (byte)4 },
			};
			PhotonNetwork.CreateRoom(room.text, new RoomOptions { MaxPlayers = 15, CustomRoomProperties = properties }, TypedLobby.Default);
		}

		public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
		{
			joining = false;
			status.text = (string)codeAndMsg[1];
		}

		public override void OnJoinedRoom()
		{
			if (!joining) return;
			joining = false;
			PhotonNetwork.player.SetCustomProperties(new Hashtable { { "username", PF_User.UserName }, { "coin", PF_User.Money } });
			status.text = "At the table in room " + room.text;
			form.SetActive(false);
			SceneManager.LoadScene("UI_GamePlay", LoadSceneMode.Additive);
		}

		public override void OnLeftRoom()
		{
			form.SetActive(true);
			status.text = "Left the table";
		}
	}
}
