/*
 * Watches the app losing or gaining focus, including pause and resume, while in a Photon room.
 * When enabled, it can disconnect the player on loss and send focus RPCs to every client through
 * the local player's photonView.
 */
namespace Pokdeng
{
	using UnityEngine;

	public class AndroidOnFocus : MonoBehaviour
	{	
		public bool enable;
		public bool KickOnLost;
		public bool SendRpc;
		
		void OnApplicationFocus(bool hasFocus)
		{
			Debug.Log("On Application Focus: " + hasFocus);
			if (this.enable)
			{
				this.OnFocus(hasFocus);
			}
		}
		
		void OnApplicationPause(bool pause)
		{
			Debug.Log("On Application Pause: " + pause);
			if (this.enable)
			{
				// A pause is treated as a focus loss and a resume as a focus gain.
				this.OnFocus(!pause);
			}
		}
		
		private void OnFocus(bool hasFocus) {
			if (!PhotonNetwork.inRoom) {
				return;
			}
			
			if (hasFocus) {
				if (this.SendRpc) {
					PokdengPlayerScript.LocalPlayer.photonView.RPC("RpcHasFocus", PhotonTargets.All, new object[0]);
				}
			} else {
				// A visible on-screen keyboard can take focus, so no disconnect happens while it
				// is shown.
				if (this.KickOnLost && !TouchScreenKeyboard.visible) {
					PhotonNetwork.Disconnect();
				}

				if (this.SendRpc) {
					PokdengPlayerScript.LocalPlayer.photonView.RPC("RpcLostFocus", PhotonTargets.All, new object[0]);
				}
			}	
		}
	}
}
