// Scenes of the offline demos (no server):
//   "ProtoScene01"   the offline demo round (DemoDeck with CardDeck, PosDeck, the Prefab* seats, PoolObject chips and
//                    ToolCalCard): ten players dealt from a shuffled deck; the dealer's choices on the "CheckThird"
//                    and "GetThird" panels; "Finish" loads "ProtoScene01" again, as DemoDeck.FnClickFinish does.
//   "CreateDeck"     the deck layout demo (CreateDeck): the shuffled deck laid out, then a "Reset" button that loads
//                    scene 0, as CreateDeck.ResetScene does.
//   "CardValueDemo"  the card value demo (TestCardValueDemo, TestPrefabsPlayer, TestPrefabsCard): each seat's cards
//                    picked from dropdowns (suit, rank) or at random, valued and tested against the dealer's.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class Demos
	{
		static readonly string[] Names = { "Somchai", "Malee", "Anan", "Kanya", "Preecha", "Wanida", "Surachai", "Ploy", "Niran", "Siri" };

		public static void Register()
		{
			Engine.RegisterScene("ProtoScene01", BuildDemo);
			Engine.RegisterScene("CreateDeck", BuildCreateDeck);
			Engine.RegisterScene("CardValueDemo", BuildCardValueDemo);
		}

		/// <summary>The 52 card faces (13 ranks of four suits A-D) and the card back.</summary>
		public static CardDeck Deck(Transform parent)
		{
			var deck = Build.Obj<CardDeck>("Deck", parent);
			foreach (var suit in new[] { "A", "B", "C", "D" })
			{
				var list = suit == "A" ? deck.CardA : suit == "B" ? deck.CardB : suit == "C" ? deck.CardC : deck.CardD;
				for (int rank = 1; rank <= 13; rank++) list.Add(new Sprite { name = suit + rank });
			}
			deck.CardBack = new Sprite { name = "Back" };
			return deck;
		}

		static void BuildDemo()
		{
			var demo = Build.Obj<DemoDeck>("Demo");
			demo.cd = Deck(demo.transform);
			demo.pd = Build.Obj<PosDeck>("Table", demo.transform);
			GameObject chip = Engine.Asset(() => Money("PrefabMoneyChip", null).gameObject);
			for (int i = 0; i < 10; i++) demo.pd.pfPosList.Add(Position("Seat" + (i + 1), demo.pd.transform, chip));
			demo.playerParent = Build.Obj("Players", demo.transform);
			demo.pfPlayer = Engine.Asset(() => Build.Obj<PrefabPlayer>("Player").gameObject);
			demo.goBetParent = Build.Obj("Bets", demo.transform);
			demo.pfMoney = chip;
			for (int i = 0; i < Names.Length; i++)
			{
				demo.spAvatarList.Add(new Sprite { name = "Avatar" + (i + 1) });
				demo.sNameList.Add(Names[i]);
			}
			demo.goCheckThirdPanel = Panel("CheckThird", "Check the three-card hands?", demo.transform, demo, "FnClickCheck3rdYes", "FnClickCheck3rdNo");
			demo.goGetThirdPanel = Panel("GetThird", "Draw a third card?", demo.transform, demo, "FnClickGet3rdYes", "FnClickGet3rdNo");
			demo.btnGetThirdNo = demo.goGetThirdPanel.transform.Find("No").GetComponent<Button>();
			demo.goFinishPanel = Build.Obj("Finish", demo.transform);
			Build.Button("Finish", demo.goFinishPanel.transform, demo, "FnClickFinish");
			demo.goFinishPanel.SetActive(false);
			Fill.Tree(demo.gameObject);
		}

		static GameObject Panel(string name, string question, Transform parent, Object target, string yes, string no)
		{
			var panel = Build.Obj(name, parent);
			Build.Label("Question", panel.transform, question);
			Build.Button("Yes", panel.transform, target, yes);
			Build.Button("No", panel.transform, target, no);
			panel.SetActive(false);
			return panel;
		}

		// One seat of the demo table: its cards and result text, face and name, and money (main, bet, sub bet).
		static PrefabPosition Position(string name, Transform parent, GameObject chip)
		{
			var pos = Build.Obj<PrefabPosition>(name, parent);
			pos.rtfPos = (RectTransform)pos.transform;
			var cards = pos.pcp = Build.Obj<PrefabCardPos>("Cards", pos.transform);
			cards.rtfPos = (RectTransform)cards.transform;
			cards.pfCard1 = Card("Card1", cards.transform);
			cards.pfCard2 = Card("Card2", cards.transform);
			cards.pfCard3 = Card("Card3", cards.transform);
			cards.textPlayer = Build.Label("Hand", cards.transform);
			var face = pos.pfp = Build.Obj<PrefabFacePos>("Face", pos.transform);
			face.rtfFace = (RectTransform)face.transform;
			face.imgFace = face.gameObject.AddComponent<Image>();
			face.cgFace = face.gameObject.AddComponent<CanvasGroup>();
			face.textName = Build.Label("Name", face.transform);
			var money = pos.pmp = Build.Obj<PrefabMoneyPos>("Money", pos.transform);
			money.rtfMoneyPos = (RectTransform)money.transform;
			money.goPFMoney = chip;
			money.pfMoneyMain = Money("Main", money.transform);
			money.pfMoneyBet = Money("Bet", money.transform);
			money.pfMoneySubBet = Money("SubBet", money.transform);
			return pos;
		}

		static PrefabCard Card(string name, Transform parent)
		{
			var card = Build.Obj<PrefabCard>(name, parent);
			card.rect = (RectTransform)card.transform;
			card.img = card.gameObject.AddComponent<Image>();
			card.cg = card.gameObject.AddComponent<CanvasGroup>();
			return card;
		}

		static PrefabMoney Money(string name, Transform parent)
		{
			var money = Build.Obj<PrefabMoney>(name, parent);
			money.rtfMoney = (RectTransform)money.transform;
			money.cg = money.gameObject.AddComponent<CanvasGroup>();
			money.textMoney = Build.Label("Text", money.transform);
			return money;
		}

		static void BuildCreateDeck()
		{
			var create = Build.Obj<CreateDeck>("CreateDeck");
			create.cd = Deck(create.transform);
			create.goPrefab = Engine.Asset(() => Card("Card", null).gameObject);
			create.goParent = Build.Obj("Cards", create.transform);
			create.goOrigin = Build.Obj("Origin", create.transform);
			create.goButton = Build.Button("Reset", create.transform, create, "ResetScene").gameObject;
			create.goButton.SetActive(false);
			Fill.Tree(create.gameObject);
		}

		static void BuildCardValueDemo()
		{
			var demo = Build.Obj<TestCardValueDemo>("CardValueDemo");
			demo.tppDealer = Seat("Dealer", demo.transform);
			for (int i = 1; i <= 5; i++) demo.tppPlayerList.Add(Seat("Player" + i, demo.transform));
			Build.Button("AllRandom", demo.transform, demo, "evClickAllRandom");
			Build.Button("PlayerRandom", demo.transform, demo, "evClickPlayerRandom");
			Fill.Tree(demo.gameObject);
		}

		// One seat of the card value demo: title, three cards (suit and rank dropdowns), the third card toggle, value.
		static TestPrefabsPlayer Seat(string name, Transform parent)
		{
			var seat = Build.Obj<TestPrefabsPlayer>(name, parent);
			seat.pp = seat.gameObject.AddComponent<PrefabPlayer>();
			seat.textTitle = Build.Label("Title", seat.transform);
			var cards = new List<TestPrefabsCard>();
			for (int i = 1; i <= 3; i++)
			{
				var card = Build.Obj<TestPrefabsCard>("Card" + i, seat.transform);
				card.pc = Card("Face", card.transform);
				card.ddCardMain = Dropdown("Suit", card.transform, card, seat);
				card.ddCardSub = Dropdown("Rank", card.transform, card, seat);
				cards.Add(card);
			}
			seat.tpcCard1 = cards[0];
			seat.tpcCard2 = cards[1];
			seat.tpcCard3 = cards[2];
			seat.tgThirdCard = Build.Toggle("ThirdCard", seat.transform);
			seat.tgThirdCard.onValueChanged.AddPersistentListener(seat, "ShowValue");
			seat.textValue = Build.Label("Value", seat.transform);
			return seat;
		}

		static Dropdown Dropdown(string name, Transform parent, TestPrefabsCard card, TestPrefabsPlayer seat)
		{
			var dropdown = Build.Obj<Dropdown>(name, parent);
			dropdown.captionText = Build.Label("Label", dropdown.transform);
			dropdown.onValueChanged.AddPersistentListener(card, "SetValue");
			dropdown.onValueChanged.AddPersistentListener(seat, "ShowValue");
			return dropdown;
		}
	}
}
