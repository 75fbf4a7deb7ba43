/*
 * Shows the room's custom property "st" in a label when it starts and whenever room properties
 * change.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;

public class PhoTestShowState : Photon.PunBehaviour {
	public Text textState;

	// Use this for initialization
	void Start () {
		ShowState ();
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// Refreshes the label before passing the change to the base handler.
	/// </summary>
	public override void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged) {
		ShowState ();
		base.OnPhotonCustomRoomPropertiesChanged (propertiesThatChanged);
	}

	public void ShowState() {
		textState.text = "State : " + PhotonNetwork.room.customProperties ["st"].ToString ();
	}
}
