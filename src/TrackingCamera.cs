using UnityEngine;

/*
 * Script to keep the camera position updated and in the desired position in relation to the player.
 * Will have different behaviours depending on which camera type is selected.
 */
public class TrackingCamera : GameScript
{
	//========================= UNITY GUI VARS =========================//
	public Camera focusCamera;
	public LevelCameraType cameraType;
	public float resetTapDuration = 0.2F;
	public bool canScrollLeft = true;
	public bool canScrollRight = true;
	public bool canScrollUp = true;
	public bool canScrollDown = true;
	public Vector3 autoScrollMagnitude;
	public Vector3 offset;
	public Vector3 completeZoomOffset;
	public float maximumTimeToReachTarget = 1.0f;
	public bool triggerAutoscroll = true;
	public float levelHeightOffset = -5.0f;
	public float completeZoomTime;
	public float completeZoomFinalOrthoSize;
	public float minHeight;
	public float maxHeight;
	public float minWidth;
	public float maxWidth;
	public bool trackConnectedPlatform;
	
	//========================= INTERNAL VARS =========================//
	private Transform ourTransform;
	private Vector3 velocity;
	private Vector3 autoScrollPosition;
	private bool shouldTrack = true;
	//=================================================================//

	public enum LevelCameraType
	{
		Normal,
		AutoScroll,
		AutoScrollAndTrack,
		AutoScrollAndTrackHorizontal,
		ScrollUp,
		Static
	}

	[MessageDocumentation("", "Subscribed to halt automatic scrolling when the level is cleared", "Game", "LevelCleared")]
	[MessageDocumentation("", "Sets new autoscrolling speed vector; has no effect if camera is not automatically scrolling", "CameraControl", "SetScrollVector", "<Vector3> new camera scroll vector")]
	private void Start()
	{
		base.Start ();
		ourTransform = transform;
		
		// letter box for horizontal copy of the level.
		float targetaspect = 2f/3f;
		float windowaspect = (float)Screen.width / (float)Screen.height;
		// Screens narrower than 2:3 get a larger orthographic size and a scaled camera height so
		// the visible width still matches. For example, 9:16 gives 0.5625, so both are multiplied
		// by about 1.185.
		if (windowaspect < targetaspect)
		{
			float change = targetaspect/windowaspect;
			focusCamera.orthographicSize *= change;
			Vector3 adjust = focusCamera.transform.localPosition;
			adjust.y *= change;
			focusCamera.transform.localPosition = adjust;
		}
		
		//We can register this callback because the controlling game object might not have this script when the scene begins
		Subscribe("CameraControl", "SetScrollVector", SetScrollVector);
		Subscribe("CameraControl", "SetScrollLock", SetScrollLock);
		Subscribe("CameraControl", "SetLimit", SetLimit);
		Subscribe ("CameraControl", "FocusAndZoomIn", StartFocus);
		Subscribe("Game", "LevelCleared", LevelCleared);
		Subscribe("LevelGenerator", "SetMaxHeight", SetMaximumHeightFromBlackboard);
		Subscribe("Player", "PlayerDidDie", DisableTracking);
		Subscribe("Player", "DidThrowInitialRope", EnableTracking);
		
		Subscribe("Input", "Pan", CameraPan);
		Subscribe("Input", "PanDidFinish", CameraPanFinish);
		
		// Auto scrolling advances from the camera's own starting position.
		autoScrollPosition = transform.position;
		
		//Don't track when using the above options unless you're sure you want to
		shouldTrack = false;
		
		//Stop autoscroll until tutorial is cleared
		if (cameraType == LevelCameraType.AutoScroll || cameraType == LevelCameraType.AutoScrollAndTrack || cameraType == LevelCameraType.AutoScrollAndTrackHorizontal){
			if (triggerAutoscroll){
				shouldTrack = false;
			}
		}
	}

	void UpdateCameraSize(float size){
		focusCamera.orthographicSize = size;
	}

	private void StartFocus(){
		// Lifts the upper limit so the zoom offset can move the camera upward freely.
		canScrollUp = true;
		maxHeight = Mathf.Infinity;
		offset = completeZoomOffset;
		// iTween calls UpdateCameraSize by name on each step, so renaming that method stops the
		// zoom. The start and end sizes are fixed here.
		iTween.ValueTo(gameObject,iTween.Hash("from",11.5F,"to",8.5F, "time", completeZoomTime,"onupdate","UpdateCameraSize"));
	}

	private void DisableTracking()
	{
		shouldTrack = false;
	}

	private void EnableTracking()
	{
		shouldTrack = true;
	}

	private void LevelCleared()
	{
		autoScrollMagnitude = Vector3.zero;
	}
	
	private void SetMaximumHeightFromBlackboard()
	{
		int levelPositionOffset = BlackBoard.Read<int>("Game", "LevelPositionOffset");
		// For example, a level offset of 40 with the default -5 gives a maximum height of 35.
		maxHeight = levelPositionOffset + levelHeightOffset;
	}

	private void SetScrollVector(Subscription sub)
	{
		autoScrollMagnitude = sub.data[0].Read<Vector3>();
	}
	
	private void SetScrollLock(Subscription subscription)
	{
		// The payload order is up, down, left, right.
		canScrollUp = subscription.data[0].Read<bool>();
		canScrollDown = subscription.data[1].Read<bool>();
		canScrollLeft = subscription.data[2].Read<bool>();
		canScrollRight = subscription.data[3].Read<bool>();
	}
	
	private void SetLimit(Subscription subscription)
	{
		// The payload order is min height, max height, min width, max width. Only the maximum
		// height gets levelHeightOffset.
		minHeight = subscription.data[0].Read<float>();
		maxHeight = subscription.data[1].Read<float>() + levelHeightOffset;
		
		minWidth = subscription.data[2].Read<float>();
		maxWidth = subscription.data[3].Read<float>();
	}
	
	private void DragStart(){
		shouldTrack = false;
	}
	
	private void DragEnd(){
		shouldTrack = true;
	}
	
	private void CameraPanFinish(Subscription sub){
		float duration = sub.data[1].Read<float>();
		// A release shorter than resetTapDuration counts as a tap and recentres. Longer pans keep
		// their offset.
		if (duration < resetTapDuration){
			offset = Vector3.zero;
		}
	}
	
	private void CameraPan(Subscription sub){
		Vector2 panPosition = sub.data[0].Read<Vector2>();
		Vector2 panOrigin = sub.data[1].Read<Vector2>();
		Vector2 panOffset = sub.data[2].Read<Vector2>();
		Vector2 deltaTouch = sub.data[3].Read<Vector2>();
		
		// A full-screen drag maps to 11 world units across and 8 up. Half the screen width gives
		// 5.5 units.
		Vector2 worldDelta = new Vector2(11.0F * (deltaTouch.x/Screen.width), 8.0F * (deltaTouch.y/Screen.height));
		//Set add the delta to the offset, will be used in the normalCameraUpdate
		offset += (Vector3)worldDelta;
		
		//Normal values are (5.5F / -4.0F)
		offset.x = Mathf.Clamp(offset.x,-5.5F,5.5F);
		// The clamps are half of that span, so the offset can reach at most half a screen in each
		// direction.
		offset.y = Mathf.Clamp(offset.y,-4.0F,4.0F);
	}

	/// <summary>
	/// Computes the tracking target from the player's position, or from the connected platform when tracking it.
	/// Does not update the camera position.
	/// </summary>
	private Vector3 NormalCameraUpdate()
	{
		Vector3 target = Vector3.zero;
		Vector3 current = ourTransform.position;
		bool isRopeConnected = BlackBoard.Read<bool>("Player", "IsRopeConnected");
		target = BlackBoard.Read<Vector3>("Player", "Position");
		// The platform is followed only while the rope is attached to it.
		if (trackConnectedPlatform && isRopeConnected){
			string targetName = BlackBoard.Read<string>("Player", "RopeConnectionTarget");
			// A position above 8999 on both axes is treated as absent, and the player stays the
			// target.
			Vector3 platformPosition = BlackBoard.Read<Vector3>(targetName, "Position");
			//If the platform is null then don't attempt to follow it, it's not there.
			if (platformPosition.x > 8999.0 && platformPosition.y > 8999.0){
				//no-op, if platform is found off screen don't bother seeking it because the gap between it and the player may cause difficulty losing the player at the end of the level.
			}
			else {
				target = platformPosition;
			}
		}
		
		// Only x and y follow the target, so the camera keeps its own depth.
		target.z = current.z;
		current.y = target.y;
		current.x = target.x;
		return current;
	}

	private Vector3 AutoScrollUpdate()
	{
		// Scrolling pauses whenever tracking is off: before the first rope throw and after death.
		if (shouldTrack){
			autoScrollPosition += autoScrollMagnitude * Time.deltaTime;
		}
		return autoScrollPosition;
	}
	
    private void LateUpdate()
    {
		Vector3 target = Vector3.zero;
		Vector3 current = ourTransform.position;
		
		switch (cameraType)
		{
			case LevelCameraType.Normal:
				target = NormalCameraUpdate();
				break;
			case LevelCameraType.AutoScroll:
				target = AutoScrollUpdate();
				break;
			case LevelCameraType.AutoScrollAndTrackHorizontal:
				target = AutoScrollUpdate();
				Vector3 horizontalTarget = NormalCameraUpdate();
				
				// Only the player's x is added, so the horizontal result is scroll x plus player
				// x.
				horizontalTarget.y = 0;
				horizontalTarget.z = 0;
				
				target += horizontalTarget;
				break;
			case LevelCameraType.AutoScrollAndTrack:
				var originalAutoScroll = autoScrollPosition;
				var newAutoScroll = AutoScrollUpdate();
				
				var scrollChange = newAutoScroll - originalAutoScroll;
				
				// The limits move by this frame's scroll, so the clamp window travels with the
				// scroll.
				minWidth += scrollChange.x;
				maxWidth += scrollChange.x;
				minHeight += scrollChange.y;
				maxHeight += scrollChange.y;
				
				target = NormalCameraUpdate();
				break;
			case LevelCameraType.ScrollUp:
				// The lower limit follows the camera, so the clamp keeps it from going back down.
				minHeight = ourTransform.position.y - offset.y;
				target = NormalCameraUpdate();
				break;
			case LevelCameraType.Static:
				target = ourTransform.position;
				break;
		}
		
		// With tracking off the camera holds still, but its position is still published.
		if (shouldTrack){
			// Limits apply before the offset, so a pan offset can take the camera past them.
			target.y = Mathf.Clamp(target.y, minHeight, maxHeight);
			target.x = Mathf.Clamp(target.x, minWidth, maxWidth);
			
			Vector3 targetPlus = target + offset;
			
			//Prevent scrolling in a relative for the given direction.
			if (!canScrollDown && targetPlus.y < current.y){
				targetPlus.y = current.y;
			}
			if (!canScrollUp && targetPlus.y > current.y){
				targetPlus.y = current.y;
			}
			if (!canScrollLeft && targetPlus.x < current.x){
				targetPlus.x = current.x;
			}
			if (!canScrollRight && targetPlus.x > current.x){
				targetPlus.x = current.x;
			}
		
			// velocity must persist between frames for SmoothDamp to ease correctly.
			ourTransform.position = Vector3.SmoothDamp(ourTransform.position,targetPlus, ref velocity, maximumTimeToReachTarget);
		}
		
		//Update blackboard with camera pos
		BlackBoard.Write("Camera", "Position", ourTransform.position);
    }
}
