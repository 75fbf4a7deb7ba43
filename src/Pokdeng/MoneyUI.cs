/*
 * Shows each seat's bet as a pooled chip with a short label and slides it from the seat to that
 * seat's money spot, keeping one chip per seat in a dictionary keyed by seat number. The static
 * helpers reach the instance through Singleton, which Start sets, so they work only after this
 * component has started. It also shows result labels with amounts at two seats and picks chip
 * sprites by value tier.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Runtime.Serialization.Formatters.Binary;

namespace Pokdeng
{
	public class MoneyUI : MonoBehaviour
	{
		public static MoneyUI Singleton;
		public Transform root;
		public MoneyItem prefab;
		public MoneyItem betPrefab;
		public ChipStruct[] chips;
		public Dictionary<int, GameObject> list;

		public float animateTime = 0.25f;

		// Use this for initialization
		void Start ()
		{
			Singleton = this;	
		}
		
		public Sprite GetChipSprite (int money)
		{
			// Returns the first tier whose maxValue covers the amount, so chips must be ordered by
			// rising maxValue. With tiers 100 and 1000, 500 picks the second, 5000 falls back to
			// the last, and an empty array gives null.
			for (int i = 0; i < chips.Length; i++) {
				if (money <= chips [i].maxValue) {
					return chips [i].sprite;
				}
			}

			if (chips.Length > 0) {
				return chips [chips.Length - 1].sprite;
			}

			return null;
		}

		public static void ShowBetMoney (int value, int seat)
		{
			// Unity does not serialize a Dictionary, so the list stays null until first use and is
			// created here.
			if (Singleton.list == null)
				Singleton.list = new Dictionary<int, GameObject> ();
			
			// A seat holds one chip, and further bets are ignored until that seat's chip is
			// hidden.
			if (Singleton.list.ContainsKey (seat))
				return;

			var item = PoolObject.GetPoolItem (Singleton.betPrefab.gameObject);
			item.transform.SetParent (Singleton.root, false);
			item.transform.position = TableRefer.Singleton.localSeats [seat].position;
			item.GetComponent<MoneyItem> ().text.text = Singleton.BetMoneyToString(value);
			Image image = item.transform.GetChild (0).GetComponent<Image> ();
			image.sprite = Singleton.GetChipSprite (value);
			item.SetActive (true);
			Singleton.list.Add (seat, item);
			iTween.MoveTo (item, iTween.Hash ("position", TableRefer.Singleton.localMoneys [seat].position, "time", Singleton.animateTime));
		}

		public static void RefreshBetMoneyPosition ()
		{
			if (Singleton.list == null)
				Singleton.list = new Dictionary<int, GameObject> ();
			foreach (var data in Singleton.list) {
				data.Value.transform.position = TableRefer.Singleton.localMoneys [data.Key].position;
			}
		}
		
		public static void HideBetMoney (int seat)
		{
			if (Singleton.list == null)
				Singleton.list = new Dictionary<int, GameObject> ();
			
			if (!Singleton.list.ContainsKey (seat))
				return;
			
			Singleton.list [seat].SetActive (false);
			Singleton.list.Remove (seat);
		}
		
		public static void HideBetMoney ()
		{
			if (Singleton == null)
				return;
			if (Singleton.list == null)
				Singleton.list = new Dictionary<int, GameObject> ();

			foreach (var data in Singleton.list) {
				data.Value.SetActive (false);
			}

			// The list is cleared after the loop, since removing entries while enumerating would
			// throw.
			Singleton.list.Clear ();
		}

		IEnumerator Disable (int seat)
		{
			iTween.MoveTo (Singleton.list [seat], iTween.Hash ("position", TableRefer.Singleton.localMoneys [seat].position, "time", animateTime));
			// The extra tenth of a second lets the tween finish before the chip is hidden.
			yield return new WaitForSeconds (animateTime + 0.1f);
			Singleton.list [seat].SetActive (false);
			Singleton.list.Remove (seat);
		}

		public static void AnimateMoney(float amout,float exp,int from,int to)
		{
			Transform t = TableRefer.Singleton.localSeats[from];
			var item = PoolObject.GetPoolItem(Singleton.prefab.gameObject);
			item.transform.SetParent(Singleton.root,false);
			item.transform.position = t.position;
			string str = string.Empty;
			// A zero amount shows the same fixed text on both labels instead of numbers.
			if(amout == 0)
			{
				str = "เสมอ";
			}
			else
			{
				str = "<color=red>-"+amout.ToString("N0")+"</color>";
			}
			item.GetComponent<MoneyItem>().SetText(str);

			Transform to_tf = TableRefer.Singleton.localSeats[to];
			var to_item = PoolObject.GetPoolItem(Singleton.prefab.gameObject);
			to_item.transform.SetParent(Singleton.root,false);
			to_item.transform.position = to_tf.position;
			str = string.Empty;
			if(amout == 0)
			{
				str = "เสมอ";
			}
			else
			{
				str = amout.ToString("N0")+"<color=red> - "+exp.ToString("N2")+"</color>";
			}
			to_item.GetComponent<MoneyItem>().SetText(str);
		}

		[System.Serializable]
		public class ChipStruct
		{
			public Sprite sprite;
			public int maxValue;
		}

		string BetMoneyToString(int value)
		{
			// Whole thousands drop the fraction and others keep one decimal: 2000 gives "2k", 2500
			// gives "2.5k", and 999 stays "999".
			if(value > 999)
			{
				if(value % 1000 == 0)
				{
					return (value/1000).ToString("N0") + "k";
				}
				else
				{
					return (value/1000f).ToString("0.0") + "k";
				}
			}

			return value.ToString("N0");
		}
	}
}
