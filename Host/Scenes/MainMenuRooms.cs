// Scene "_MainMenu", second part: rooms and the lobby's social panels (room list, room creation, inbox, chat, private
// chat, profile, friends, avatar picker, ping, sound), as the scene file holds them.
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
	public static partial class MainMenu
	{
		/// <summary>
		/// Builds the lobby's room and social panels on the canvas and root that BuildAccount
		/// prepared. It reads their components, so it must run after BuildAccount.
		/// </summary>
		static partial void BuildRooms(GameObject lobby)
		{
			// The lobby root (MainMenu.cs) carries LobbyUI, MyChatUI and PingHandle; the panels go on its canvas.
			var lobbyUI = lobby.GetComponent<LobbyUI>();
			var chat = lobby.GetComponent<MyChatUI>();
			Transform ui = lobbyUI.canvas.transform;

			// Room list: filter by number, one button per room, the join password window.
			var rooms = Build.Obj<RoomListUI>("Rooms", ui);
			// The room filter takes up to 4 characters and applies them when editing ends.
			rooms.filter = Build.Input("RoomFilter", rooms.transform, 4);
			rooms.filter.onEndEdit.AddPersistentListener(rooms, "FilterNumber");
			rooms.root = Build.Obj("RoomItems", rooms.transform).transform;
			// The room item is a Button asset with no target or listener, captioned "RoomItem".
			rooms.prefab = Engine.Asset(() => Build.Button("RoomItem", null, null, null));
			rooms.passwordWindow = Build.Obj("JoinPasswordWindow", rooms.transform);
			rooms.password = Build.Input("JoinPassword", rooms.passwordWindow.transform, 4);
			rooms.password.onEndEdit.AddPersistentListener(rooms, "OnPasswordEnd");
			// The password window is hidden after its input field is built inside it.
			rooms.passwordWindow.SetActive(false);

			// BuildCreateRoom also hands the panel to the MainPlayfab on the lobby root, so that
			// component must already be there.
			BuildCreateRoom(lobby, ui);

			// Inbox: gifts mail0..mail19 of the player's user data.
			var inbox = Build.Obj<InboxUI>("Inbox", ui);
			inbox.canvas = inbox.gameObject.AddComponent<CanvasGroup>();
			inbox.refreshRate = 10;
			inbox.root = Build.Obj("Mails", inbox.transform).transform;
			inbox.deleteAllButton = Build.Button("DeleteAllMail", inbox.transform, inbox, "DeleteAll");
			// The badge is a separate object holding the count label, so it can be shown or hidden
			// as a whole.
			inbox.rootNumber = Build.Obj("MailBadge", inbox.transform);
			inbox.number = Build.Label("MailCount", inbox.rootNumber.transform);
			inbox.prefab = Engine.Asset(() =>
			{
				var item = Build.Obj<InboxPrefabItem>("MailItem");
				item.image = Build.Obj<RawImage>("SenderPicture", item.transform);
				// The sender button calls the item's ClickImage, and its caption becomes the
				// item's userName label.
				item.userName = Build.Button("Sender", item.transform, item, "ClickImage").GetComponentInChildren<Text>();
				item.message = Build.Label("Gift", item.transform);
				item.date = Build.Label("Date", item.transform);
				item.deleteButton = Build.Button("DeleteMail", item.transform, item, "ClickDelete");
				return item;
			});

			// Lobby chat on the lobby root's MyChatUI, and the presence pings that make the friend buttons.
			var chatPanel = Build.Obj("Chat", ui);
			chat.root = Build.Obj("ChatLines", chatPanel.transform).transform;
			// Each chat line is a Text asset that also carries a Button.
			chat.prefab = Engine.Asset(() =>
			{
				var line = Build.Label("ChatLine", null);
				line.gameObject.AddComponent<Button>();
				return line;
			});
			// The color presets are default-constructed, so they are not null when read.
			chat.color = new MyChatUI.PresetColor();
			chat.privateColor = new MyChatUI.PresetColor();
			chat.loginChat = true;
			// The presence events are created here, since Fill does not create them, and are then
			// wired to LobbyUI.
			chat.online = new MyChatUI.TestOnline
			{
				enable = true, delayEcho = 10, delayTimeout = 10, timeout = 30,
				OnNewUserOnline = new MyChatUI.TestOnline.MyEvent(), OnUserOffline = new MyChatUI.TestOnline.MyEvent(),
			};
			chat.online.OnNewUserOnline.AddPersistentListener(lobbyUI, "OnUserOnline");
			chat.online.OnUserOffline.AddPersistentListener(lobbyUI, "OnUserOffline");
			var chatInput = Build.Input("ChatInput", chatPanel.transform);
			// Send passes the chat InputField itself as the argument to PublishMessage.
			Build.Button("ChatSend", chatPanel.transform, chat, "PublishMessage", chatInput);

			// Friends online: one button each, opening the profile.
			lobbyUI.friends = lobbyUI.friends ?? new LobbyUI.Friends();
			lobbyUI.friends.root = Build.Obj("Friends", ui).transform;
			lobbyUI.friends.defaultAvatar = new Texture2D(2, 2) { name = "DefaultAvatar" };
			lobbyUI.friends.prefab = Engine.Asset(() =>
			{
				var friend = Build.Obj<FriendButtonItem>("FriendButton");
				friend.profile_image = friend.gameObject.AddComponent<RawImage>();
				// A Button is added to the friend item and wired to that item's own Click.
				friend.gameObject.AddComponent<Button>().onClick.AddPersistentListener(friend, "Click");
				return friend;
			});

			// Profile and private chat stay usable at the table, so they are not under the lobby canvas.
			var view = Build.Obj<UserViewWindow>("UserView", lobby.transform);
			view.window = Build.Obj("ProfileWindow", view.transform);
			view.displayName = Build.Label("ProfileName", view.window.transform);
			view.avatar = Build.Obj<RawImage>("ProfileAvatar", view.window.transform);
			Build.Button("ProfileMessage", view.window.transform, view, "ClickMessage");
			Build.Button("ProfileClose", view.window.transform, view, "Close");
			// The profile window starts hidden, once its contents are built.
			view.window.SetActive(false);

			var whisper = Build.Obj<PrivateChatUI>("PrivateChat", lobby.transform);
			whisper.window = Build.Obj("PrivateWindow", whisper.transform);
			whisper.title = Build.Label("PrivateTitle", whisper.window.transform);
			whisper.root = Build.Obj("PrivateLines", whisper.window.transform).transform;
			whisper.input = Build.Input("PrivateInput", whisper.window.transform);
			Build.Button("PrivateSend", whisper.window.transform, whisper, "Send");
			Build.Button("PrivateClose", whisper.window.transform, whisper, "Close");
			// The asset factory returns the ChatLineItem placed on a Text object.
			whisper.prefab = Engine.Asset(() => Build.Label("PrivateLine", null).gameObject.AddComponent<ChatLineItem>());
			whisper.window.SetActive(false);

			// Avatar picker: a few built-in (blank) avatars.
			var avatars = Build.Obj<SelectAvatarUI>("SelectAvatar", ui);
			// Four blank 2×2 textures named Avatar0 to Avatar3.
			avatars.avatars = Enumerable.Range(0, 4).Select(i => new Texture2D(2, 2) { name = "Avatar" + i }).ToArray();
			avatars.root = Build.Obj("AvatarItems", avatars.transform).transform;
			avatars.prefab = Engine.Asset(() =>
			{
				var item = Build.Obj<AvatarItem>("AvatarItem");
				item.button = item.gameObject.AddComponent<Button>();
				item.image = Build.Obj<RawImage>("AvatarImage", item.transform);
				// Using and Selected are the label objects themselves, so they can be shown or
				// hidden.
				item.Using = Build.Label("Using", item.transform, "using").gameObject;
				item.Selected = Build.Label("Selected", item.transform, "selected").gameObject;
				return item;
			});
			Build.Button("AvatarConfirm", avatars.transform, avatars, "Confirm");
			// Closing deactivates the picker's object directly.
			Build.Button("AvatarClose", avatars.transform, avatars.gameObject, "SetActive", false);
			// The open button sits on the canvas, outside the picker it opens.
			Build.Button("OpenAvatar", ui, avatars, "Open");

			// Ping, on the lobby root's PingHandle (HandleCallbackLobby shows it in the lobby only).
			var ping = lobby.GetComponent<PingHandle>();
			ping.text = Build.Label("Ping", ui);
			ping.colors = new[] { Color.green, Color.yellow, Color.red };

			// Sound is built last and uses the same root and canvas.
			BuildSound(lobby, ui);
		}

		static void BuildCreateRoom(GameObject lobby, Transform ui)
		{
			var create = Build.Obj<CreateRoomUI>("CreateRoom", ui);
			// The panel is shown through its CanvasGroupFunction by the OpenCreateRoom button.
			var panel = create.gameObject.AddComponent<CanvasGroupFunction>();
			Build.Button("OpenCreateRoom", ui, panel, "ShowTranslate", true);
			create.resetOnEnable = true;
			create.roomNameDefaults = new List<string> { "ป๊อกเด้ง" };
			// An empty array rather than null, so the list exists but holds no toggles.
			create.onStartToggles = new Toggle[0];
			create.roomName = Build.Input("RoomName", create.transform);
			create.roomName.onEndEdit.AddPersistentListener(create, "OnNameEnd");
			create.roomLength = Build.Label("RoomLength", create.transform);
			create.password = Build.Input("RoomPassword", create.transform);
			// The password field passes itself as the argument when editing ends.
			create.password.onEndEdit.AddPersistentListener(create, "OnPasswordEnd", create.password);
			create.removePassButton = Build.Button("RemovePassword", create.transform, create, "RemovePassword").gameObject;
			// The remove-password button starts hidden.
			create.removePassButton.SetActive(false);

			// Bet tiers (min, max, the options a table offers); the last is the VIP tier, its range set by the player.
			int[,] tiers = { { 10, 50 }, { 20, 100 }, { 100, 500 }, { 100, 500 } };
			var tierMenu = Build.Obj("BetTiers", create.transform);
			var buttons = new CreateRoomUI.BetButton[tiers.GetLength(0)];
			// Each tier offers five evenly spaced bets, min + k*(max-min)/4 with integer division:
			// tier {10,50} gives 10, 20, 30, 40, 50, and tier {20,100} gives 20, 40, 60, 80, 100.
			for (int i = 0; i < buttons.Length; i++)
			{
				int min = tiers[i, 0], max = tiers[i, 1];
				// The last tier is named TierVIP and the others Tier0 to Tier2; each calls
				// SetBetMoney with its index.
				var button = Build.Button(i == buttons.Length - 1 ? "TierVIP" : "Tier" + i, tierMenu.transform, create, "SetBetMoney", i);
				buttons[i] = new CreateRoomUI.BetButton
				{
					option = i, min = min, max = max, button = button, text = button.GetComponentInChildren<Text>(),
					values = Enumerable.Range(0, 5).Select(k => min + k * (max - min) / 4).ToArray(),
				};
			}
			// The VIP button reuses the last tier's option, values, button and caption, and adds
			// the min and max input fields.
			var vip = buttons[buttons.Length - 1];
			var tierButton = Build.Button("BetTier", create.transform, create, "OnOpenBetUI");
			// One click both calls OnOpenBetUI and shows the tier menu.
			tierButton.onClick.AddPersistentListener(tierMenu, "SetActive", true);
			create.betUI = new CreateRoomUI.BetUI
			{
				mainButton = tierButton.GetComponentInChildren<Text>(), buttons = buttons, ui = tierMenu,
				vipFilter = Build.Obj("VipFilter", tierMenu.transform), vipText = Build.Label("VipText", tierMenu.transform, "VIP"),
				vipButton = new CreateRoomUI.VIPBetButton
				{
					option = vip.option, values = vip.values, button = vip.button, text = vip.text,
					minField = Build.Input("VipMin", tierMenu.transform), maxField = Build.Input("VipMax", tierMenu.transform),
				},
			};
			// betUI.min and betUI.max are the same input fields as the VIP button's.
			create.betUI.min = create.betUI.vipButton.minField;
			create.betUI.max = create.betUI.vipButton.maxField;
			create.betUI.vipButton.minField.onEndEdit.AddPersistentListener(create, "MinField");
			create.betUI.vipButton.maxField.onEndEdit.AddPersistentListener(create, "MaxField");
			// The menu is hidden only after all its children exist.
			tierMenu.SetActive(false);

			// Toggles rebuilt on each opening: the bet tiers again, and the peel timers ("t", 0 opens the cards at once).
			create.refer = new CreateRoomUI.Refer
			{
				Bets = Enumerable.Range(0, buttons.Length).ToArray(),
				Timers = new[] { 5, 10, 0 },
				timeTexts = new[] { "5 วินาที", "10 วินาที", "เปิดทันที" },
				betRoot = Build.Obj("BetToggles", create.transform).transform,
				timeRoot = Build.Obj("TimeToggles", create.transform).transform,
				betPrefab = Engine.Asset(() => Build.Toggle("BetToggle", null).gameObject),
				timePrefab = Engine.Asset(() => Build.Toggle("TimeToggle", null).gameObject),
			};

			Build.Button("CreateRoomButton", create.transform, create, "CreateRoom");
			Build.Button("CancelCreateRoom", create.transform, create, "Cancel");
			create.OnCreatedRoomEvent = new UnityEvent();
			// After a successful creation the panel runs its own Cancel.
			create.OnCreatedRoomEvent.AddPersistentListener(create, "Cancel");
			create.OnFailedCreateRoomEvent = new CreateRoomUI.MyFailedEvent();
			// The panel starts hidden; resetOnEnable was set above.
			create.gameObject.SetActive(false);

			// This is the step that needs a MainPlayfab on the lobby root.
			lobby.GetComponent<MainPlayfab>().createRoom = create;
		}

		static void BuildSound(GameObject lobby, Transform ui)
		{
			// The music player: its own root, kept across scene loads (BGMScript.Awake).
			var bgm = Build.Obj<BGMScript>("BGM");
			bgm.gameObject.AddComponent<AudioSource>();
			bgm.gameObject.AddComponent<AudioSource>();
			bgm.mixer = new AudioMixer { name = "BGMMixer" };
			// One snapshot per name of MySnapshot, in the order Enum.GetNames returns them, each
			// bound to the blank mixer.
			bgm.snapshots = Enum.GetNames(typeof(BGMScript.MySnapshot)).Select(n => new AudioMixerSnapshot { name = n, audioMixer = bgm.mixer }).ToArray();

			// Lobby settings: mute toggles (on = muted).
			var settings = Build.Obj<AudioLobby>("Sound", ui);
			// Each mute toggle reports its new value to its own AudioLobby handler.
			settings.bgm = Build.Toggle("MuteBGM", settings.transform);
			settings.bgm.onValueChanged.AddPersistentListener(settings, "OnMuteBGMChange");
			settings.fx = Build.Toggle("MuteFX", settings.transform);
			settings.fx.onValueChanged.AddPersistentListener(settings, "OnMuteFXChange");

			// The sound panel and the effects the lobby and the table play; outside the lobby canvas, as the table uses it.
			var audio = Build.Obj<AudioManager>("AudioManager", lobby.transform);
			audio.panel = Build.Obj("SoundPanel", audio.transform).transform;
			// The sound panel is hidden by a zero scale rather than by deactivation.
			audio.panel.localScale = Vector3.zero;
			audio.cancelPanel = Build.Button("SoundCancel", audio.transform, audio, "Close").gameObject;
			// The cancel button's object starts inactive.
			audio.cancelPanel.SetActive(false);
			Build.Button("SoundButton", audio.transform, audio, "Switch");
			audio.toggleBGM = Build.Toggle("SoundBGM", audio.panel);
			// The toggles call the MuteBGM and MuteFX property setters by their accessor names.
			audio.toggleBGM.onValueChanged.AddPersistentListener(audio, "set_MuteBGM");
			audio.toggleFX = Build.Toggle("SoundFX", audio.panel);
			audio.toggleFX.onValueChanged.AddPersistentListener(audio, "set_MuteFX");
			// Each clip name becomes a NewClip holding one blank AudioClip of the same name.
			audio.newClips = new[] { "welcome", "leave", "tap", "shuffle", "deal_card", "send_card_back", "dealer pok", "win", "lost" }
				.Select(n => new AudioManager.NewClip { name = n, clips = new[] { new AudioManager.ClipStruct { clip = new AudioClip { name = n } } } }).ToArray();
		}
	}
}
