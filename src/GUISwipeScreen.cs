/*
 * Drives a horizontal pager of child screens: Start lays the children out one screen width apart,
 * swipe and touch messages drag the container, and Update springs it toward an integer target.
 * Positions are kept in screen widths, so showing child i means a local x of -i, and both spring
 * positions are clamped to -(screens - 1)..0. springPosition is the settled screen and
 * nextSpringPosition the target; changing the target starts a 0.3 second timer that publishes
 * -target as the selected world index. isSwiping, set by Touch and Swipe, pauses the spring.
 */
using UnityEngine;

public class GUISwipeScreen : GameScript {
	float screenWidth = 20;
	float positionDistance = 1;
	float swipeSensitivity = 0.3f;
	int screens = 0;
	float swipeStartTime;

	private float _springPosition;
	private float _nextSpringPosition;

	private float springPosition {
		get {
			return _springPosition;
		}
		set {
			// With 3 screens, -3 becomes -2 and 1 becomes 0.
			_springPosition = Mathf.Clamp(value, -(screens - 1), 0);
		}
	}

	private float nextSpringPosition {
		get {
			return _nextSpringPosition;
		}
		set {
			// The change test uses the unclamped value, and only one timer exists at a time, so a
			// burst of target changes publishes once, with whatever target is current when it
			// fires.
			if (_nextSpringPosition != value && changeChapterTimer == null) {
				changeChapterTimer = Timer.Add(0.3f, TimedChangeChapter);
			}
			_nextSpringPosition = Mathf.Clamp(value, -(screens - 1), 0);
		}
	}

	void Start () {
		base.Start();
		// Width of the GUI camera's view in world units: the viewport's top-right corner doubled,
		// which equals the full width only when the camera is centred on x = 0.
		screenWidth = (GameObject.Find("GUICamera").camera.ViewportToWorldPoint(Vector2.one) * 2).x;
		// Children must be named Position_0 up to Position_(count - 1).
		screens = transform.GetChildCount();
		for (int i = 0; i < screens; i++) {
			transform.Find("Position_" + i).localPosition = new Vector3(screenWidth * i, 0, 0);
		}
		
		BlackBoard.Write("Game", "SelectedWorldIndex", 0);
		
		Subscribe("GUI", "SwipeLeft", Swipe);
		Subscribe("GUI", "SwipeRight", Swipe);
		Subscribe("GUI", "Touch", Touch);
		Subscribe("GUI", "TouchDidEnd", TouchDidEnd);
		Subscribe("GUISwipeScreen", "NextScreen", NextScreen);
		Subscribe("GUISwipeScreen", "PreviousScreen", PreviousScreen);
	}
	
	void OnDisable () {
		base.OnDisable();
		isSwiping = false;
		if (changeChapterTimer != null) {
			changeChapterTimer.Remove();
			changeChapterTimer = null;
		}
	}
	
	void Update () {
		Vector3 localPosition = transform.localPosition / screenWidth;
		BlackBoard.Write("UI", "SwipeScreenPosition", localPosition.x);
		
		if (isSwiping) {
			return;
		}
		
		if (!isSwiping && nextSpringPosition != springPosition) {
			SendMessage("GUI", "UnselectButtons");
		}
		
		if (nextSpringPosition == springPosition) {
			// At rest the settled screen snaps to the nearest integer: at x = -0.6, floor(-0.6 +
			// 0.5) = -1.
			springPosition = Mathf.FloorToInt(localPosition.x + positionDistance / 2);
		}
		
		// Within half a screen of the target, the target becomes the settled screen, which also
		// stops the button unselect above.
		if (Mathf.Abs(nextSpringPosition - localPosition.x) < 0.5f) {
			springPosition = nextSpringPosition;
		}
		
		// Slerp takes 20% of the remaining distance, then MoveTowards caps the step at 1.5 screen
		// widths per second.
		Vector3 nextPosition = Vector3.Slerp(localPosition, new Vector3(nextSpringPosition, 0, 0), 0.2f);
		nextPosition = Vector3.MoveTowards(localPosition, nextPosition, Time.deltaTime * 1.5f);
		
		nextPosition.y = nextPosition.z = 0;

		transform.localPosition = nextPosition * screenWidth;
	}
	
	bool isSwiping = false;
	float lastSwipeTime;
	Timer changeChapterTimer;
	
	void Touch () {
		isSwiping = true;
		// A touch more than 0.2 seconds after the last swipe, with the content nearest its settled
		// screen, cancels any pending target so the pager stays put.
		if (Time.realtimeSinceStartup - lastSwipeTime > 0.2f) {
			if (Mathf.FloorToInt(transform.localPosition.x / screenWidth + positionDistance / 2) == springPosition) {
				nextSpringPosition = springPosition;
			}
		}
	}
	
	void TouchDidEnd () {
		isSwiping = false;
	}
	
	void Swipe (Subscription subscription) {
		Vector3 localPosition = transform.localPosition / screenWidth;
		isSwiping = true;
		// data[1] holds the swipe velocity; its x is converted into screen widths.
		float horizontalSpeed = subscription.data[1].Read<Vector2>().x / screenWidth;
		nextSpringPosition = springPosition;
		// A fast leftward swipe (below -0.3) targets the next screen only if the content has not
		// already moved right of the settled one; the rightward case mirrors it.
		if (horizontalSpeed < -swipeSensitivity && localPosition.x <= springPosition) {
			nextSpringPosition = springPosition - 1;
		} else if (horizontalSpeed > swipeSensitivity && localPosition.x >= springPosition) {
			nextSpringPosition = springPosition + 1;
		}

		// If the drag has already carried the content nearer another screen, that screen overrides
		// the swipe direction.
		if (Mathf.FloorToInt(localPosition.x + positionDistance / 2) != springPosition) {
			nextSpringPosition = Mathf.FloorToInt(localPosition.x + positionDistance / 2);
		}
		
		Vector3 target = localPosition;
		float size = BlackBoard.Read<float>("GUI", "OrthographicSize");
		// Screen.height / 2 / size is pixels per world unit for the orthographic GUI camera; the
		// resulting drag step is then limited to 0.07 screen widths.
		target.x += horizontalSpeed / (Screen.height / 2 / size);
		
		Vector3 nextPosition = Vector3.MoveTowards(localPosition, target, 0.07f);
		
		nextPosition.y = nextPosition.z = 0;
		
		transform.localPosition = nextPosition * screenWidth;
		lastSwipeTime = Time.realtimeSinceStartup;
		
		// Inertial scrolling enabled
		if (subscription.data.Length == 3) {
			// A three-item message ends the swipe here, so Update springs to the target without
			// waiting for TouchDidEnd.
			isSwiping = false;
		}
	}
	
	void NextScreen () {
		// Decrementing moves to the screen on the right, since screen i sits at -i.
		nextSpringPosition--;
	}
	
	void PreviousScreen () {
		nextSpringPosition++;
	}
	
	void TimedChangeChapter () {
		// Unity's overloaded bool test stops the timer callback from running on a destroyed
		// component.
		if (!this) { return; }
		
		// A target of -2 publishes world index 2.
		BlackBoard.Write("Game", "SelectedWorldIndex", -(int)nextSpringPosition);
		SendMessage("UI", "SwipeScreenDidChange", -(int)nextSpringPosition);

		changeChapterTimer.Remove();
		changeChapterTimer = null;
	}
}
