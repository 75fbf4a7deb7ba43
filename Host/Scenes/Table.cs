// Scene "_PokdengGame" (the table, loaded additively over the lobby after a room is joined) and the prefabs it
// loads: the shared game (StartGame.MainGame), the connection (StartGame.PlayerConnection), "Pokdeng/Player",
// "Pokdeng/[Online] Hand" and the pooled items (seats, chips, money labels, effects, chat lines, history rows).
using System.Linq;
using System.Runtime.CompilerServices;
using Pokdeng;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class Table
	{
		/// <summary>
		/// Both resource paths are used in three places: they are registered as prefabs in
		/// Register, handed to StartGame as strings in BuildScene, and MainGame is also loaded by
		/// path in BuildDealerChange. Sharing one constant keeps those uses matching if a path is
		/// renamed.
		/// </summary>
		const string MainGame = "Pokdeng/MainGame", PlayerConnection = "Pokdeng/PlayerConnection";
		/// <summary>
		/// fx.prefab[i] is built from FxTypes[i], and each one is named and captioned with its type
		/// string, so the order of this array is the order of the effect prefabs. Its six entries
		/// give six prefabs.
		/// </summary>
		static readonly string[] FxTypes = { "pok8", "pok9", "tong", "straight", "sean", "reang" };

		/// <summary>
		/// Each prefab path is bound to a builder, and "_PokdengGame" is bound to BuildScene. The
		/// PlayerConnection builder is inline: it is just a PhotonView and a PokdengConnection on
		/// one object.
		/// </summary>
		public static void Register()
		{
			Build.Prefab(MainGame, BuildMainGame);
			Build.Prefab(PlayerConnection, () =>
			{
				var go = Build.Obj("PlayerConnection");
				go.AddComponent<PhotonView>();
				go.AddComponent<PokdengConnection>();
				return go;
			});
			Build.Prefab("Pokdeng/Player", BuildPlayer);
			Build.Prefab("Pokdeng/[Online] Hand", BuildHand);
			Engine.RegisterScene("_PokdengGame", BuildScene);
		}

		// The round's state machine and the room's seat table, owned by the master client.
		static GameObject BuildMainGame()
		{
			var go = Build.Obj("MainGame");
			go.AddComponent<PhotonView>();
			go.AddComponent<PUN_VarSerialize>();
			var main = go.AddComponent<PokdengMain>();
			go.AddComponent<RoomScript>();
			go.AddComponent<CreateHandScript>();
			// The round waits for at least two players.
			main.m_waiting.needPlayerToPlay = 2;
			// The three peel views get the same values field by field, one view at a time. They
			// share no settings object, so a later change to one view does not reach the others.
			foreach (var view in new SS_View2Card[] { main.m_viewCard.sView2Card, main.m_viewCard.sView3Card, main.m_viewCard.sView3CardDealer })
			{
				view.baseTime = 5;
				view.multiplyTime = 1;
				view.Speed = 1;
				view.DragFingerSpeed = 2;
				view.IfReleaseOverPercent = 60;
			}
			// The chained assignments give the round result and the close-game result the same
			// colours: green for money won, red for money lost.
			main.m_result.GotMoneyColor = main.m_result.sCloseGame.GotMoneyColor = Color.green;
			main.m_result.LoseMoneyColor = main.m_result.sCloseGame.LoseMoneyColor = Color.red;
			return go;
		}

		static GameObject BuildPlayer()
		{
			var go = Build.Obj("Player");
			// The tag is set on the prefab itself, so every instance spawned from it carries
			// "Player".
			go.tag = "Player";
			go.AddComponent<PhotonView>();
			go.AddComponent<PUN_VarSerialize>();
			// DefaultAutoplay makes a new object on each call, so this prefab's setting is not the
			// same instance as AutoplaySettingScript.temp in the scene.
			go.AddComponent<PokdengPlayerScript>().autoplay.setting = DefaultAutoplay();
			return go;
		}

		// The inspector's defaults of a setting class that has only a copy constructor.
		static AutoplaySettingScript.SettingValue DefaultAutoplay()
		{
			// GetUninitializedObject makes the instance without running any constructor or field
			// initializer. Any field not set below stays at its default, zero or null.
			var s = (AutoplaySettingScript.SettingValue)RuntimeHelpers.GetUninitializedObject(typeof(AutoplaySettingScript.SettingValue));
			s.setting1_value = 3;
			s.setting2_value = 3;
			s.setting3_value = 4;
			// The chained assignment gives both text fields the same value, "1000".
			s.field1 = s.field2 = "1000";
			return s;
		}

		// One hand at a seat: the owner's name, money and rank, three cards (a 3D model each) and the round's marks.
		static GameObject BuildHand()
		{
			var go = Build.Obj("[Online] Hand");
			go.tag = "Hand";
			go.AddComponent<PhotonView>();
			go.AddComponent<PUN_VarSerialize>();
			var hand = go.AddComponent<PokdengHand>();
			var r = hand.refer;
			Transform t = go.transform;
			r.normalView = Build.Obj("NormalView", t).transform;
			r.cardGroup = Build.Obj("Cards", t).transform;
			r.cards = new GameObject[3];
			r.cardPositions = new Transform[3];
			// There are three card slots, each with its own position object, spaced 30 units apart
			// on x: i = 0, 1, 2 gives x = 0, 30, 60. Each card has a sprite plus a child model
			// with a SkinnedMeshRenderer and an Animator. Every card starts hidden.
			for (int i = 0; i < 3; i++)
			{
				r.cardPositions[i] = Build.Obj("CardPos" + (i + 1), r.cardGroup).transform;
				r.cardPositions[i].localPosition = new Vector3(i * 30, 0, 0);
				r.cards[i] = Build.Obj("Card" + (i + 1), r.cardGroup);
				r.cards[i].AddComponent<SpriteRenderer>();
				var model = Build.Obj("Model", r.cards[i].transform);
				model.AddComponent<SkinnedMeshRenderer>();
				model.AddComponent<Animator>();
				r.cards[i].SetActive(false);
			}
			var avatar = Build.Obj("Avatar", t);
			r.profile = avatar.AddComponent<RawImage>();
			// Clicking the avatar calls the hand's ClickRemoveSubHand.
			avatar.AddComponent<Button>().onClick.AddPersistentListener(hand, "ClickRemoveSubHand");
			r.name = Build.Label("Name", t);
			r.money = Build.Label("Money", t, "0");
			r.subHand = Build.Label("SubHand", t);
			r.rank = Build.Obj<Image>("Rank", t);
			r.loading = Build.Obj<Image>("Loading", t);
			r.dealer = Mark<Image>("Dealer", t, "เจ้ามือ");
			r.disconnect = Mark<Image>("Disconnected", t, "หลุด");
			r.removing = Mark<Image>("Removing", t, "ลบขา");
			// The score root and total-money root have no caption. Their Text labels are added
			// after Mark has already hidden the parent, so each label stays hidden with its parent
			// until that root is shown.
			r.scoreRoot = Mark<Image>("Score", t, null).gameObject;
			r.score = Build.Label("Text", r.scoreRoot.transform);
			r.rootTotalMoney = Mark<Image>("TotalMoney", t, null).gameObject;
			r.totalMoney = Build.Label("Text", r.rootTotalMoney.transform);
			return go;
		}

		// An object that starts hidden, with a caption as its art.
		static T Mark<T>(string name, Transform parent, string caption) where T : Component
		{
			// A null caption means no label is made. The object is deactivated only after its
			// caption is added, so the whole subtree starts hidden.
			var c = Build.Obj<T>(name, parent);
			if (caption != null) Build.Label("Caption", c.transform, caption);
			c.gameObject.SetActive(false);
			return c;
		}

		static CanvasGroupFunction Panel(string name, Transform parent, bool shown)
		{
			// The shown flag sets the panel's starting active state. For example, Chat and
			// BetQueue start visible, while Message, History and Autoplay start hidden.
			var panel = Build.Obj<CanvasGroupFunction>(name, parent);
			panel.gameObject.SetActive(shown);
			return panel;
		}

		static GameObject Asset(System.Func<GameObject> build)
		{
			// The function handed to Engine.Asset builds the object and then runs Fill.Tree on it.
			// This way every asset made through this helper is filled just as the scene roots are
			// at the end of their builders.
			return Engine.Asset(() =>
			{
				GameObject go = build();
				Fill.Tree(go);
				return go;
			});
		}

		static void BuildScene()
		{
			var camera = Build.Obj<Camera>("Table Camera");
			camera.tag = "MainCamera";
			// The camera sits at z = -10. The zoom views built in BuildSeats are at z = 10, in
			// front of it.
			camera.transform.position = new Vector3(0, 0, -10);

			var table = Build.Obj("Table");
			Transform t = table.transform;
			var refer = table.AddComponent<TableRefer>();
			var start = table.AddComponent<StartGame>();
			var bet = table.AddComponent<BetUI>();
			var auto = table.AddComponent<AutoplaySettingScript>();
			table.AddComponent<HandlePhotonCallback>();
			var focus = table.AddComponent<AndroidOnFocus>();
			// The chained assignment turns on both enable and KickOnLost.
			focus.enable = focus.KickOnLost = true;
			var ranks = table.AddComponent<RankSpriteReference>();
			ranks.ranks = new Sprite[6];
			// These are six placeholder rank sprites, named "rank 0" to "rank 5".
			for (int i = 0; i < ranks.ranks.Length; i++) ranks.ranks[i] = new Sprite { name = "rank " + i };
			var cards = table.AddComponent<CardReference>();
			cards.style = CardReference.Style.sprite;
			cards.cards = new Sprite[52];
			cards.cardTexs = new Texture2D[52];
			// There are 52 placeholder card faces, indexes 0 to 51. Each has a 2×2 texture and a
			// sprite with the same name. One more sprite serves as the card back.
			for (int i = 0; i < 52; i++)
			{
				cards.cardTexs[i] = new Texture2D(2, 2) { name = "card " + i };
				cards.cards[i] = new Sprite { name = "card " + i };
			}
			cards.backCard = new Sprite { name = "card back" };
			// StartGame's table group is a CanvasGroup on the table root itself, so it covers the
			// seats and the HUD under it.
			start.table = table.AddComponent<CanvasGroup>();
			start.MainGame = MainGame;
			start.PlayerConnection = PlayerConnection;

			// BuildMessage must run before BuildBet, because BuildBet parents its main bet
			// controls into the betUI panel that BuildMessage creates and returns.
			BuildSeats(refer, t);
			var hud = Build.Obj("HUD", t).transform;
			BuildTopBar(start, hud);
			BuildBet(bet, BuildMessage(hud), hud);
			BuildMoney(hud);
			BuildChat(hud);
			BuildHistory(start, hud);
			BuildAutoplay(auto, hud);
			BuildDealerChange(start, hud);
			// The camera and the table are both roots and are passed to Fill.Tree together.
			Fill.Tree(camera.gameObject, table);
		}

		// Ten seat anchors round the table (seat 9, the dealer's, at the top), their bet spots, and the zoom slots
		// where the local hands are peeled (colliders named as SS_View2Card's ray test expects).
		static void BuildSeats(TableRefer refer, Transform t)
		{
			var layout = Build.Obj("Layout", t).transform;
			refer.locations = new Transform[10];
			refer.moneys = new Transform[10];
			for (int i = 0; i < 10; i++)
			{
				// The angle a is 2π(i+1)/10, laid on an ellipse 500 wide and 300 high. For
				// example, i = 9 gives a = 2π, which puts the seat at (0, 300), the top. i = 4
				// gives a = π, which puts it at (0, -300), the bottom.
				double a = System.Math.PI * 2 * (i + 1) / 10;
				var seat = Build.Obj("Seat" + i, layout).transform;
				seat.localPosition = new Vector3((float)System.Math.Sin(a) * 500f, (float)System.Math.Cos(a) * 300f, 0);
				refer.locations[i] = seat;
				var money = Build.Obj("Money" + i, layout).transform;
				// Each bet spot lies on the line from the centre to its seat, at 60% of the way.
				// For example, the seat at (0, 300) gets its money anchor at (0, 180).
				money.localPosition = seat.localPosition * 0.6f;
				refer.moneys[i] = money;
			}
			// One CanvasGroup serves as both the root the seats are placed under and the canvas
			// that shows or hides them.
			var seats = Build.Obj<CanvasGroup>("Seats", t);
			refer.root = seats.transform;
			refer.canvas = seats;
			// The empty-seat prefab is a button captioned as a free seat, wired to
			// EmptySeat.Click, with a SeatScript beside it. Its EmptySeat component is what the
			// table refers to.
			refer.emptySeatPrefab = Asset(() =>
			{
				var go = Build.Obj("EmptySeat");
				var button = go.AddComponent<Button>();
				Build.Label("Text", go.transform, "ว่าง");
				var empty = go.AddComponent<EmptySeat>();
				empty.button = button;
				go.AddComponent<SeatScript>();
				button.onClick.AddPersistentListener(empty, "Click");
				return go;
			}).GetComponent<EmptySeat>();

			var zoom = Build.Obj("Zoom", t).transform;
			refer.zoomView = new Transform[3];
			refer.hintArrows = new GameObject[3];
			// There are three zoom views, each a 300×400×50 box. They sit at x = -350, 0 and 350
			// (from (i - 1) × 350), with y = -150. Each has a "Peel" child, starts hidden, and has
			// a hint arrow at the same index.
			for (int i = 0; i < 3; i++)
			{
				var view = Build.Obj<BoxCollider>("Zoom View Hand " + (i + 1), zoom);
				view.size = new Vector3(300, 400, 50);
				view.transform.position = new Vector3((i - 1) * 350, -150, 10);
				Build.Obj("Peel", view.transform);
				view.gameObject.SetActive(false);
				refer.zoomView[i] = view.transform;
				refer.hintArrows[i] = Mark<Image>("Arrow" + (i + 1), zoom, null).gameObject;
			}
			refer.hintViewCard = Mark<Image>("PeelHint", zoom, "ลากนิ้วขึ้นเพื่อเปิดไพ่").gameObject;
		}

		static void BuildTopBar(StartGame start, Transform hud)
		{
			// The room number label lives inside RoomText. ToggleQuitFX holds one hidden "leaving
			// at the end of this round" marker, and the build object starts hidden.
			start.RoomText = Build.Obj("RoomText", hud);
			start.roomNumber = Build.Label("RoomNumber", start.RoomText.transform);
			start.QuitButton = Build.Button("Quit", hud, start, "Quit").gameObject;
			start.ToggleQuitFX = new[] { Mark<Image>("Leaving", hud, "จะออกเมื่อจบตานี้").gameObject };
			start.build = Build.Obj("Build", hud);
			start.build.SetActive(false);
		}

		// MainTextUI: the message line with its timer, and three question windows (one per own hand) with yes/no.
		static MainTextUI BuildMessage(Transform hud)
		{
			var ui = Build.Obj<MainTextUI>("MainText", hud);
			ui.canvas = Panel("Message", ui.transform, false);
			ui.windows = new MainTextUI.Refer[3];
			for (int i = 0; i < 3; i++)
			{
				// Each window gets its own MyEvent instance rather than sharing one.
				var w = new MainTextUI.Refer { OnClick = new MainTextUI.MyEvent() };
				w.canvas = Build.Obj<CanvasGroup>("Window" + i, ui.canvas.transform);
				w.root = w.canvas.gameObject;
				w.text = Build.Label("Text", w.root.transform);
				w.fillRoot = Build.Obj("Timer", w.root.transform);
				w.fill = Build.Obj<Image>("Fill", w.fillRoot.transform);
				w.fill.fillAmount = 0;
				w.buttonRoot = Build.Obj("Buttons", w.root.transform);
				// Each window's yes and no buttons pass that window's index i to ClickYes or
				// ClickNo, so every click is tied to the window that made it.
				var yes = Build.Button("Yes" + i, w.buttonRoot.transform, ui, "ClickYes", i);
				var no = Build.Button("No" + i, w.buttonRoot.transform, ui, "ClickNo", i);
				w.yes = yes.GetComponentInChildren<Text>(true);
				w.no = no.GetComponentInChildren<Text>(true);
				w.yesFx = Mark<Image>("Fx", yes.transform, null).gameObject;
				w.noFx = Mark<Image>("Fx", no.transform, null).gameObject;
				w.buttonRoot.SetActive(false);
				// Only window 0 starts active. The yes/no rows of all three windows start hidden,
				// and each timer fill starts empty.
				if (i > 0) w.root.SetActive(false);
				ui.windows[i] = w;
			}
			// The bet timer and the bet panel are made here under the HUD and hidden. BuildBet
			// reads betUI back from the returned MainTextUI.
			ui.betFill = Build.Obj<Image>("BetTimer", hud);
			ui.betFill.gameObject.SetActive(false);
			ui.betUI = Panel("Bet", hud, false);
			return ui;
		}

		// BetUI: this round's bet (shown while betting) and the next round's (shown between rounds).
		static void BuildBet(BetUI bet, MainTextUI text, Transform hud)
		{
			// The main bet controls sit inside MainTextUI's hidden Bet panel, so they appear only
			// when that panel is shown. The queue controls sit on their own panel, which is shown
			// from the start.
			Transform panel = text.betUI.transform;
			bet.main.root = Build.Obj("BetMain", panel);
			bet.main.text = Build.Label("BetValue", bet.main.root.transform);
			bet.main.add = Build.Button("BetAdd", bet.main.root.transform, bet, "ClickAdd");
			bet.main.minus = Build.Button("BetMinus", bet.main.root.transform, bet, "ClickMinus");
			bet.queue.root = Panel("BetQueue", hud, true).gameObject;
			bet.queue.text = Build.Label("QueueValue", bet.queue.root.transform);
			bet.queue.add = Build.Button("QueueAdd", bet.queue.root.transform, bet, "ClickAddQ");
			bet.queue.minus = Build.Button("QueueMinus", bet.queue.root.transform, bet, "ClickMinusQ");
		}

		// MoneyUI (bet chips and won/lost labels) and FxUI (the hand-type effects).
		static void BuildMoney(Transform hud)
		{
			var ui = Build.Obj<MoneyUI>("MoneyUI", hud);
			ui.root = Build.Obj("Chips", ui.transform).transform;
			// Both money prefabs come from one builder. The chip flag is the only difference:
			// BetChips gets a "Chip" image and MoneyLabel does not.
			ui.prefab = Asset(() => MoneyItemPrefab("MoneyLabel", false)).GetComponent<MoneyItem>();
			ui.betPrefab = Asset(() => MoneyItemPrefab("BetChips", true)).GetComponent<MoneyItem>();
			ui.chips = new MoneyUI.ChipStruct[3];
			// There are three chip tiers, each with a maxValue of 100, 1000 or 100000 and a sprite
			// named after that value.
			int[] tiers = { 100, 1000, 100000 };
			for (int i = 0; i < 3; i++) ui.chips[i] = new MoneyUI.ChipStruct { maxValue = tiers[i], sprite = new Sprite { name = "chip " + tiers[i] } };

			var fx = Build.Obj<FxUI>("FxUI", hud);
			fx.root = Build.Obj("Effects", fx.transform).transform;
			fx.prefab = new GameObject[FxTypes.Length];
			for (int i = 0; i < FxTypes.Length; i++)
			{
				// The type is copied into a local inside the loop so each builder captures its own
				// string. Reading FxTypes[i] inside the lambda would share the loop's single i,
				// which is 6 (out of range) once the loop ends if the builder runs later.
				string type = FxTypes[i];
				fx.prefab[i] = Asset(() =>
				{
					var go = Build.Obj(type);
					var effect = Build.Obj<FxScript>("Effect", go.transform);
					effect.image = effect.gameObject.AddComponent<Image>();
					effect.target = go.transform;
					Build.Label("Text", effect.transform, type);
					return go;
				});
			}
		}

		static GameObject MoneyItemPrefab(string name, bool chip)
		{
			var go = Build.Obj(name);
			// Only the chip variant gets the child image. The MoneyItem's scale target is the
			// prefab's own root transform.
			if (chip) Build.Obj<Image>("Chip", go.transform);
			var item = go.AddComponent<MoneyItem>();
			go.AddComponent<Animator>();
			item.text = Build.Label("Text", go.transform);
			item.scale = go.transform;
			return go;
		}

		// RoomChat: a scene PhotonView (viewID 801) for its RPC, the lines and the input.
		static void BuildChat(Transform hud)
		{
			var panel = Panel("Chat", hud, true);
			var chat = panel.gameObject.AddComponent<RoomChat>();
			// The chat's PhotonView gets the fixed viewID 801, so the same scene view has the same
			// ID on every client.
			panel.gameObject.AddComponent<PhotonView>().viewID = 801;
			chat.parentCanvas = panel;
			chat.canvas = Panel("Lines", panel.transform, true);
			chat.root = chat.canvas.transform;
			chat.scrollView = Build.Obj<ScrollRect>("Scroll", panel.transform);
			chat.senderColor = Color.yellow;
			chat.textColor = Color.white;
			chat.prefab = Asset(() =>
			{
				var go = Build.Obj("ChatLine");
				go.AddComponent<Text>();
				go.AddComponent<Button>();
				return go;
			});
			var input = Build.Input("ChatInput", panel.transform, 100);
			// The send button passes the input field itself as its argument to RoomChat.Send.
			Build.Button("ChatSend", panel.transform, chat, "Send", input);
		}

		// The history window (StartGame.OpenSetting -> GraphDrawer.DrawHistroyEntry) and its graph.
		static void BuildHistory(StartGame start, Transform hud)
		{
			var panel = Panel("History", hud, false);
			var open = Build.Button("HistoryButton", hud, start, "OpenSetting");
			// The open button's listeners are, in order, StartGame.OpenSetting and then showing
			// the panel. The close button's are CloseSetting and then hiding it.
			open.onClick.AddPersistentListener(panel, "Show", true);
			var close = Build.Button("HistoryClose", panel.transform, start, "CloseSetting");
			close.onClick.AddPersistentListener(panel, "Show", false);
			var g = start.graph;
			g.root = (RectTransform)Build.Obj("Graph", panel.transform).transform;
			g.scrollview = Build.Obj<ScrollRect>("GraphScroll", g.root);
			g.content = (RectTransform)Build.Obj("GraphContent", g.scrollview.transform).transform;
			g.scrollview2 = Build.Obj<ScrollRect>("EntryScroll", panel.transform);
			g.content2 = Build.Obj("Entries", g.scrollview2.transform).transform;
			g.textColor = new[] { Color.red, Color.white, Color.green };
			g.prefabHistroyEntry = Asset(() =>
			{
				var go = Build.Obj("HistoryEntry");
				var e = go.AddComponent<HistoryEntry>();
				e.dealer = Build.Label("Dealer", go.transform);
				e.hand1 = Build.Label("Hand1", go.transform);
				e.hand2 = Build.Label("Hand2", go.transform);
				e.money = Build.Label("Money", go.transform);
				e.balance = Build.Label("Balance", go.transform);
				return go;
			}).GetComponent<HistoryEntry>();
		}

		// AutoplaySettingScript: the settings window, opened by its button once the player's settings are loaded.
		static void BuildAutoplay(AutoplaySettingScript auto, Transform hud)
		{
			var panel = Panel("Autoplay", hud, false);
			auto.button = Build.Button("AutoplayButton", hud, auto, "Open");
			// The settings button starts non-interactable, so the window cannot open from it until
			// something turns interactable back on.
			auto.button.interactable = false;
			auto.button.onClick.AddPersistentListener(panel, "Show", true);
			Transform p = panel.transform;
			// Each ToggleGroup is a child of its own box. That is why onlyDealer and onlyPlayer
			// below use .parent, so whole boxes get switched, not just the groups.
			auto.rootSetting1 = Build.Obj<ToggleGroup>("Setting1", Build.Obj("Setting1Box", p).transform).transform;
			auto.rootSetting2 = Build.Obj<ToggleGroup>("Setting2", Build.Obj("Setting2Box", p).transform).transform;
			auto.rootSetting3 = Build.Obj<ToggleGroup>("Setting3", Build.Obj("Setting3Box", p).transform).transform;
			auto.rootMoney1 = Build.Obj("MoneyBox", p).transform;
			auto.toggle1 = Build.Toggle("LeaveLose", auto.rootMoney1);
			auto.toggle2 = Build.Toggle("LeaveWin", auto.rootMoney1);
			auto.toggle3 = Build.Toggle("Test3", p);
			auto.toggle4 = Build.Toggle("DCPlay", Build.Obj("DCPlayBox", p).transform);
			// Toggle n is wired to the OnToggle handler of the same number: toggle1 goes to
			// OnToggle1, and so on through toggle4.
			for (int i = 1; i <= 4; i++)
				new[] { auto.toggle1, auto.toggle2, auto.toggle3, auto.toggle4 }[i - 1].onValueChanged.AddPersistentListener(auto, "OnToggle" + i);
			auto.field1 = Build.Input("LoseMoney", auto.rootMoney1, 9);
			auto.field2 = Build.Input("WinMoney", auto.rootMoney1, 9);
			auto.field1.onValueChanged.AddPersistentListener(auto, "OnField1Change");
			auto.field2.onValueChanged.AddPersistentListener(auto, "OnField2Change");
			// The dealer-only controls are the Setting3 box and toggle3. The player-only controls
			// are the Setting1 and Setting2 boxes.
			auto.onlyDealer = new[] { auto.rootSetting3.parent.gameObject, auto.toggle3.gameObject };
			auto.onlyPlayer = new[] { auto.rootSetting1.parent.gameObject, auto.rootSetting2.parent.gameObject };
			// These are the options offered for the three settings: 3 to 6 for the first two, and
			// 4 to 8 for the third.
			auto.menu.setting1 = new[] { 3, 4, 5, 6 };
			auto.menu.setting2 = new[] { 3, 4, 5, 6 };
			auto.menu.setting3 = new[] { 4, 5, 6, 7, 8 };
			auto.temp = DefaultAutoplay();
			auto.tick = Mark<Image>("AutoplayOn", hud, "ออโต้").gameObject;
			auto.trailFx = auto.tick.AddComponent<Animator>();
			auto.particleFx = auto.tick.AddComponent<ParticleSystem>();
			// Start and Stop both call Close, with true and false, and both then hide the panel.
			var on = Build.Button("AutoplayStart", p, auto, "Close", true);
			on.onClick.AddPersistentListener(panel, "Show", false);
			var off = Build.Button("AutoplayStop", p, auto, "Close", false);
			off.onClick.AddPersistentListener(panel, "Show", false);
			auto.prefabToggleSetting = Asset(() =>
			{
				var go = Build.Obj("Option");
				var my = go.AddComponent<MyToggleScript>();
				my.toggle = go.AddComponent<Toggle>();
				my.text = Build.Label("Label", go.transform);
				return go;
			});
		}

		// The dealer queue: PokdengMain's request and quit buttons (the table's own, handed to the game's prefab),
		// the new-dealer question (NewDealerWindow) and the no-dealer notice (ChangeDealerScript).
		static void BuildDealerChange(StartGame start, Transform hud)
		{
			var request = Build.Button("RequestDealer", hud, start, "ClickQueueDealer");
			request.GetComponentInChildren<Text>(true).text = "ขอเป็นเจ้ามือ";
			// The request and quit buttons start hidden. Their captions are set on the labels
			// inside them, found with inactive children included.
			request.gameObject.SetActive(false);
			var quit = Build.Button("QuitDealer", hud, start, "ClickQuitDealer");
			quit.GetComponentInChildren<Text>(true).text = "เลิกเป็นเจ้ามือ";
			quit.gameObject.SetActive(false);
			// A joining client's copy of the game may already be there (made as the room was joined, before this scene).
			foreach (var main in new[] { Resources.Load<PokdengMain>(MainGame) }.Concat(Object.FindObjectsOfType<PokdengMain>()))
			{
				// The first entry is what Resources.Load returns for the MainGame path.
				// FindObjectsOfType adds every PokdengMain currently active.
				main.RequestDealerButton = request.gameObject;
				main.DealerQuitButton = quit.gameObject;
			}

			var window = Panel("NewDealer", hud, false);
			var nd = window.gameObject.AddComponent<NewDealerWindow>();
			nd.fill = Build.Obj<Image>("Timer", window.transform);
			Build.Label("Text", window.transform, "ต้องการเป็นเจ้ามือคนใหม่หรือไม่?");
			// Both answers run their own handler first and then Close, in the order their
			// listeners were added.
			nd.yes = Build.Button("NewDealerYes", window.transform, nd, "ClickYes");
			nd.yes.onClick.AddPersistentListener(nd, "Close");
			nd.no = Build.Button("NewDealerNo", window.transform, nd, "ClickNo");
			nd.no.onClick.AddPersistentListener(nd, "Close");
			// The BeDealer button on the HUD opens the new-dealer window directly.
			Build.Button("BeDealer", hud, nd, "Open");

			var notice = Panel("ChangeDealer", hud, false);
			var cd = notice.gameObject.AddComponent<ChangeDealerScript>();
			// The notice's canvas is its own panel, and its button label is the Text found inside
			// the OK button.
			cd.canvas = notice;
			cd.timer = Build.Obj<Image>("Timer", notice.transform);
			cd.textTitle = Build.Label("Title", notice.transform);
			cd.okButton = Build.Button("ChangeDealerOk", notice.transform, cd, "ClickOk");
			cd.textButton = cd.okButton.GetComponentInChildren<Text>(true);
		}
	}
}
