/*
 * Syncs each player's money and bet across the room through Photon's serialize callback. The
 * writing side flattens playerMoneyDict into three parallel arrays sized by
 * pySync.bMaxPlayerInRoom, plus a count, and sends every slot. The reading side receives the
 * arrays and rebuilds the dictionary from the first count slots. It then asks pySync to refresh
 * the seat display and raises OnInventUpdate.
 */
using UnityEngine;
using System.Collections.Generic;

public class PhoInventSync : Photon.PunBehaviour	// use Monobehaviout or PunBehaviour to implement OnPhotonSerializeView()
{
	public PhoPlayerSync pySync;

	private byte bArrayCount;
	private string[] playerNameSendArray;
	private int[] playerMoneySendArray;
	private int[] playerBetSendArray;

	public Dictionary<string, PlayerInvent> playerMoneyDict;	// key : Name	|	value : Money and Bet

	void Awake()
	{
		InitialSendArray();

		playerMoneyDict = new Dictionary<string, PlayerInvent>();
	}

	public void InitialSendArray()
	{
		// pySync must be assigned before Awake runs, since the array sizes come from it.
		playerNameSendArray = new string[pySync.bMaxPlayerInRoom];
		playerMoneySendArray = new int[pySync.bMaxPlayerInRoom];
		playerBetSendArray = new int[pySync.bMaxPlayerInRoom];

		for(int i = 0; i < pySync.bMaxPlayerInRoom; i++)
		{
			playerNameSendArray[i] = string.Empty;
			playerMoneySendArray[i] = 0;
			playerBetSendArray[i] = 0;
		}
	}

	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if(stream.isWriting)
		{
			ToDictPlayerInventSerialize();

			// normal transmit
			stream.SendNext(bArrayCount);
			// Every slot is sent, not just the filled ones, so both ends read the same fixed
			// number of values in the same order.
			for(int i = 0; i < pySync.bMaxPlayerInRoom; i++)
			{
				stream.SendNext(playerNameSendArray[i]);
				stream.SendNext(playerMoneySendArray[i]);
				stream.SendNext(playerBetSendArray[i]);
			}
		}
		else
		{
			// normal transmit
			bArrayCount = (byte)stream.ReceiveNext();
			for(int i = 0; i < pySync.bMaxPlayerInRoom; i++)
			{
				playerNameSendArray[i] = (string)stream.ReceiveNext();
				playerMoneySendArray[i] = (int)stream.ReceiveNext();
				playerBetSendArray[i] = (int)stream.ReceiveNext();
			}

			ToDictPlayerInventDeserialize();

			Debug.Log("Read Bet");
			ReadInventChange();
		}
	}

	public void ToDictPlayerInventSerialize()
	{
		int iArrayCount = 0;

		// first, get all dict value to array
		foreach(KeyValuePair<string, PlayerInvent> pl in playerMoneyDict)
		{
			playerNameSendArray[iArrayCount] = pl.Key;
			playerMoneySendArray[iArrayCount] = pl.Value.iMoney;
			playerBetSendArray[iArrayCount] = pl.Value.iBet;
			iArrayCount++;
		}

		bArrayCount = (byte)iArrayCount;

		// second, delete last array value
		for(; iArrayCount < pySync.bMaxPlayerInRoom; iArrayCount++)
		{
			playerNameSendArray[iArrayCount] = string.Empty;
			playerMoneySendArray[iArrayCount] = 0;
			playerBetSendArray[iArrayCount] = 0;
		}
	}

	public void ToDictPlayerInventDeserialize()
	{
		// The dictionary is replaced as a whole, so entries the sender dropped disappear here too.
		playerMoneyDict.Clear();

		// The count is capped by the local array lengths, so a count larger than those arrays
		// cannot read past them.
		int iCount = Mathf.Min(bArrayCount, Mathf.Min(playerNameSendArray.Length, Mathf.Min(playerMoneySendArray.Length, playerBetSendArray.Length)));

		for(int i = 0; i < iCount; i++)
		{
			string name	= playerNameSendArray[i];
			int imoney	= playerMoneySendArray[i];
			int ibet	= playerBetSendArray[i];
			if (name == null)
			{
				continue;
			}
			playerMoneyDict[name] = new PlayerInvent(imoney, ibet);
		}

		pySync.UpdateLocalShowPlayerSeat();
	}

	public UnityEngine.Events.UnityEvent OnInventUpdate;
	public void ReadInventChange()
	{
		OnInventUpdate.Invoke();
	}
}
