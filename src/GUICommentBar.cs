using UnityEngine;

public class GUICommentBar : GameScript 
{
	/// <summary>
	/// The flag changes as a tween starts and again as it completes, so a Hide sent while the bar
	/// slides in slides it back out.
	/// </summary>
	bool hidden = true;
	
	void Start()
	{
		base.Start();
		Subscribe("GUICommentBar", "Show", Show);
		Subscribe("GUICommentBar", "Hide", Hide);
	}
	
	void DidHide() {
		hidden = true;
	}
	
	void DidShow() {
		hidden = false;
	}
	
	void Show() {
		if(hidden) {
			Debug.Log ("guicommentbar::show");
			hidden = false;
			Vector3 position = transform.position;
			// Jumps to y 3 before sliding down. Note it sets the world y while the tween targets
			// the local y of 0.
			position.y = 3;
			transform.position = position;
			iTween.MoveTo(gameObject, iTween.Hash("y", 0, "islocal", true, "easetype", "linear", "time", 0.5f, "ignoretimescale", true, "oncomplete", "DidShow"));
		} else {
			Debug.Log ("attempt to SHOW a hidden commentbar");
		}
	}
	
	void Hide() {
		if(!hidden) {
			Debug.Log ("guicommentbar::hide");
			hidden = true;
			iTween.MoveTo(gameObject, iTween.Hash("y", 3, "islocal", true, "easetype", "linear", "time", 0.6f, "ignoretimescale", true, "oncomplete", "DidHide"));
		} else {
			Debug.Log ("attempt to HIDE a shown commentbar");
		}
	}
	
}
