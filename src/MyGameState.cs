/*
 * Base for one named state driven by a GameStateManager on the same object. OnEnter creates a
 * MyTimeout if none is set, and OnUpdate ticks it.
 */
using UnityEngine;

public class MyGameState : MonoBehaviour {
	public string Name;

	//state timeout function
	public MyTimeout timeout;

	public virtual void OnEnter() {
		if (timeout == null)
			timeout = new MyTimeout();
	}

	public virtual void OnUpdate() {
		if (timeout != null) 
			timeout.Update();
	}

	public virtual void OnExit() {
		
	}

	public virtual void OnTimeOut() {

	}

	[ContextMenu("Change To This")]
	public void ChangeToThis() {
		var gsm = GetComponent<GameStateManager>();
		gsm.SetState(Name);
	}

}
