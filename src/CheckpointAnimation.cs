/*
 * Slides this object in on PlayerReachedCheckpoint, slides it back out a second later, and puts it
 * back at its start position on a Done message.
 */
using UnityEngine;

public class CheckpointAnimation : PlayfieldComponent {

	// Use this for initialization
	void Start () {
        base.Start();

        Subscribe("Player", "PlayerReachedCheckpoint", ShowText);
        // Reset listens for Done on this object's own name, the same domain and message that
        // HideText gives its exit tween.
        Subscribe(name, "Done", Reset);
	}

    private void ShowText() {
        iTween.MoveTo(gameObject, iTween.Hash(
            "x", 0.5f,
            "time", 1,
            "easetype", "easeoutbounce"));
        Timer.Add(1, HideText);
    }

    private void HideText() {
        iTween.MoveTo(gameObject, iTween.Hash(
            "x", 1.5f,
            "time", 1,
            "easetype", "easeinbounce",
            "oncomplete", string.Empty,
            "domain", name,
            "message", "Done"));
    }

    private void Reset() {
        transform.position = new Vector3(-0.5f, 0.5f, 0.0f);
    }
}
