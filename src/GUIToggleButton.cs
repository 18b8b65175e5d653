/*
 * Two-state button showing one of two child transforms: Start loads the state from a blackboard
 * entry, and each press flips it and sends the inherited domain and message with the new state.
 */
using UnityEngine;

public class GUIToggleButton : GUISendMessageButton {
	
	public bool activeState = false;
	public string stateBooleanBoard;
	public string stateBooleanEntry;
	
	public Transform activeTransform;
	public Transform inactiveTransform;

	private void SelectActiveTransform (bool state) {
		activeTransform.gameObject.SetActiveRecursively(state);
		inactiveTransform.gameObject.SetActiveRecursively(!state);
	}
	
	void OnEnable () {
		base.OnEnable();
		// OnEnable runs before Start on first enable, so the Inspector value is shown until Start
		// reads the blackboard.
		SelectActiveTransform(activeState);
	}
	
	public void Start () {
		base.Start();
		activeState = BlackBoard.Read<bool>(stateBooleanBoard, stateBooleanEntry);
		SelectActiveTransform(activeState);
	}
	
	public override void OnButton () {
		activeState = !activeState;
		SelectActiveTransform(activeState);
		SendMessage(domain, message, activeState, stringArgument);
	}
}
