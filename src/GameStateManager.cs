/*
 * Runs a named state machine over the MyGameState components on the same object. Start registers
 * each state by its Name and enters defaultState. FixedUpdate ticks the current state, and a
 * change calls OnExit on the old state before OnEnter on the new one.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameStateManager : MonoBehaviour {

	public string current;
	public string defaultState = string.Empty;
	public Dictionary<string, MyGameState> dict;

	public virtual void Start() {
		dict = new Dictionary<string, MyGameState>();
		var states = GetComponents<MyGameState>();
		foreach (var state in states)
		{
			// Two states with the same Name make Add throw.
			dict.Add(state.Name, state);
		}
		SetState(defaultState);
	}

    public virtual void SetState(string to_state) {
        OnSetState(to_state);
    }

	public void FixedUpdate() {
		// A current that names no registered state runs no update.
		if (dict != null && dict.ContainsKey(current)) 
			dict[current].OnUpdate();
	}

	protected void OnSetState(string to_state) {
		if (dict.ContainsKey(current)) 
		{
			dict[current].OnExit();
		}

		current = to_state;

		if (dict.ContainsKey(current)) {
			dict[current].OnEnter();
		}
	}
}
