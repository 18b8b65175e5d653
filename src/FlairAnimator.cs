/*
 * When the game reports that the player entered the goal zone, drops this object 12 units with a
 * two-second bouncing tween and notifies the game and the camera.
 */
using UnityEngine;

public class FlairAnimator : GameScript {
	
	Vector3 targetPosition;
	// Use this for initialization
	void Start () {
		base.Start();
		Subscribe("Game", "PlayerEnteredGoalZone", new Callback(StartAnimation));
		
		targetPosition = gameObject.transform.position - new Vector3(0f, 12f, 0f);
	}
	
	
	void StartAnimation(){
		iTween.MoveTo(gameObject, iTween.Hash("position", targetPosition, "time", 2f, "easetype", iTween.EaseType.easeInBounce));
		
		this.SendMessage("Game", "FlairAnimationStarted");
		this.SendMessage("CameraControl", "FocusAndZoomIn");
	}
}
