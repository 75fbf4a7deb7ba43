using UnityEngine;

/// <summary>
/// Empty Photon behaviour. Start and Update do nothing.
/// </summary>
public class PhoTestView : Photon.PunBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
