using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Turns touch, swipe and dpad input into rope messages (throw, release, drag) on this object's own
/// message domain.
/// </summary>
public class RopeController : PlayfieldComponent
{
	public bool touchToToggle = false;
	bool ropeInputActive = true;
	public float dragForce = 4.0f;
	public float dpadControlForce = 8.0f;
	public float dpadButtonControlForce = 2.5f;
	public float dpadUnconnectedForce = 1.5f;
	public float dpadRopeSlackMultiplier = 0.25f;
	public float ropeConnectionRange = 30.0f;
	public float controlTouchMaxDistance = 6.5f;
	public float maxControlMagnitude = 5f;
	public float ropeReconnectionCooldown = 0.25f;

	DpadProperties.DpadControlScheme padControlScheme;
	DpadProperties.RopeControlScheme ropeControlScheme;

	Plane backgroundCollider;
	Vector3 swipeStartPosition;
	bool swipeActive = false;

	Vector3 touchColliderPosition;
	bool isOnTouchCollider = false;

	Vector3 dpadControlDirection;

	bool didControlSubs = false;

	float lastRopeConnectionTime = float.NegativeInfinity;

	int throwCount;

	/// <summary>
	/// Runs as a coroutine so the preload can wait for level geometry to register first.
	/// </summary>
	IEnumerator Start()
	{
		base.Start();

		Subscribe("Dpad", "DpadPropertiesDidRefresh", DpadRefresh);
		Subscribe("Player", "PlayerDidEnterShop", DisableRopeInput);
		Subscribe("Player", "PlayerDidExitShop", EnableRopeInput);

		BlackBoard.Write(name, "RopeConnectionRange", ropeConnectionRange);
		BlackBoard.Write(name, "RopeControlTouchMaxDistance", controlTouchMaxDistance);
		
		RegisterAttributes();

		// Plane facing -z at distance 10 from the origin; touch rays are cast onto it to get world
		// drag and throw points.
		backgroundCollider = new Plane(Vector3.back, 10.0f);

		// Wait half a second to let the level geometry objects register themselves on the callforwards
		yield return new WaitForSeconds(0.5f);

		// Initial call of GetAllConnectablesInRangeOf to preload all external geometry. Prevents a performance hit in the first touch to play.
		Rope.GetAllConnectablesInRangeOf(Vector2.zero, controlTouchMaxDistance, true);
	}

	void EnableRopeInput()
	{
		ropeInputActive = true;
	}

	void DisableRopeInput()
	{
		ropeInputActive = false;
	}

	void DpadRefresh()
	{
		// Subscriptions are chosen once from the blackboard schemes; later refreshes keep them.
		if (!didControlSubs)
		{
			didControlSubs = true;
			padControlScheme = (DpadProperties.DpadControlScheme)BlackBoard.Read<int>("Dpad", "DpadControlScheme");
			ropeControlScheme = (DpadProperties.RopeControlScheme)BlackBoard.Read<int>("Dpad", "RopeControlScheme");

			if (padControlScheme == DpadProperties.DpadControlScheme.BoothControl)
			{
				Subscribe("Input", "Dpad", DpadControl);
			}

			if (padControlScheme == DpadProperties.DpadControlScheme.SingleButtonControl)
			{
				Subscribe("Input", "Dpad", DpadControlSingleButton);
				Subscribe("Input", "DpadBecameVisible", DpadControl_DpadAsButton_active);
				Subscribe("Input", "DpadBecameInvisible", DpadControl_DpadAsButton_inactive);
			}

			if (ropeControlScheme == DpadProperties.RopeControlScheme.TapDPad)
			{
				Subscribe("Input", "DpadButton", DpadButton);
			}

			if (ropeControlScheme == DpadProperties.RopeControlScheme.HoldToKeepConnection
				||
				ropeControlScheme == DpadProperties.RopeControlScheme.HoldToKeepConnectionReversed)
			{
				Subscribe("Input", "DpadButtonDidPress", DpadButtonStateControl);
				Subscribe("Input", "DpadButtonDidRelease", DpadButtonStateControl);
			}

			if (ropeControlScheme == DpadProperties.RopeControlScheme.TouchToTarget)
			{
				Subscribe("Input", "TouchDidStart", TouchToTargetInitialTouch);
				Subscribe("Input", "Touch", TouchToTargetTouchContinue);
				Subscribe("Input", "TouchDidEnd", ReleaseSwipe);
			}
		}

	}

	void DpadControl_DpadAsButton_inactive(Subscription sub)
	{
	}

	void DpadControl_DpadAsButton_active(Subscription sub)
	{
		if (rigidbody != null)
		{
			// Keeps only the horizontal part of the current motion, so single-button pushes follow
			// the swing direction; with zero horizontal velocity the direction stays zero.
			dpadControlDirection = rigidbody.velocity.normalized;
			dpadControlDirection.y = 0;
			dpadControlDirection = dpadControlDirection.normalized;
		}
	}

	void DpadControlSingleButton(Subscription sub)
	{
		bool isRopeConnected = BlackBoard.Read<bool> (name, "IsRopeConnected");

		if (isRopeConnected)
		{
			// Force scaled by 60 * deltaTime, so at 60 fps each frame applies
			// dpadButtonControlForce.
			rigidbody.AddForce(dpadControlDirection * (dpadButtonControlForce * 60.0f) * Time.deltaTime);
		}
	}

	void DpadControl(Subscription sub)
	{
		Vector2 normalized = sub.data[0].Read<Vector2>();

		bool isRopeConnected = BlackBoard.Read<bool>(name, "IsRopeConnected");

		if (isRopeConnected)
		{
			rigidbody.AddForce(new Vector3(normalized.x * (dpadControlForce * 60.0f) * Time.deltaTime, 0, 0));

			// Vertical input within ±0.3 is treated as noise.
			if (Mathf.Abs(normalized.y) > 0.3f)
			{
				float rangePercentage = -normalized.y * dpadRopeSlackMultiplier * Time.deltaTime;

			}
		}
		else
		{
			Vector3 velocity = rigidbody.velocity;
			velocity.y = 0;
			// Unconnected push is capped: it only applies below maxControlMagnitude horizontal
			// speed, or when pushing against the current direction.
			if (velocity.magnitude < maxControlMagnitude ||
				Mathf.Sign(normalized.x) != Mathf.Sign(velocity.x))
			{
				rigidbody.AddForce(((Vector3)normalized) * dpadUnconnectedForce);
			}
		}
	}

	void DpadButtonStateControl(Subscription sub)
	{
		bool isRopeConnected = BlackBoard.Read<bool>(name, "IsRopeConnected");

		// connectionMode is the button state that throws; the opposite state releases.
		bool connectionMode = true;
		bool didToggle = sub.data[0].Read<bool>();

		if (ropeControlScheme == DpadProperties.RopeControlScheme.HoldToKeepConnectionReversed)
		{
			// reverse press behaviour
			connectionMode = !connectionMode;
		}

		// With the default mode a press (true) throws and a release (false) releases; the reversed
		// scheme swaps them.
		if (didToggle == !connectionMode)
		{
			SendMessage(name, "ReleaseRope");
		}

		if (didToggle == connectionMode)
		{
			// use normalized direction unless controlling just with the button
			Vector2 normalizedDpadDirection = BlackBoard.Read<Vector2>("Dpad", "Normalized");

			string targetID = BlackBoard.Read<string>(name, "TargetIndicatorTarget");

			// don't control the throw angle with dpad when controlling with one button
			if (padControlScheme == DpadProperties.DpadControlScheme.SingleButtonControl)
			{
				normalizedDpadDirection = Vector2.zero;
			}

			// A non-empty target indicator takes priority over the nearest-in-range search.
			if (targetID.Length > 0)
			{
				SendMessage(name, "ThrowRopeToObject", new object[] { targetID });
			}
			else
			{
				// pass current connection to avoid re-throwing the current connection
				SendMessage(name, "ThrowRopeToNearestInRange",
					new object[] { ropeConnectionRange, normalizedDpadDirection, isRopeConnected });
			}
		}
	}

	void DpadButton()
	{
		bool isRopeConnected = BlackBoard.Read<bool>(name, "IsRopeConnected");

		// use normalized direction unless controlling just with the button
		Vector2 normalizedDpadDirection = BlackBoard.Read<Vector2>("Dpad", "Normalized");

		string targetID = BlackBoard.Read<string>(name, "TargetIndicatorTarget");

		// don't control the throw angle with dpad when controlling with one button
		if (padControlScheme == DpadProperties.DpadControlScheme.SingleButtonControl)
		{
			normalizedDpadDirection = Vector2.zero;
		}

		// Always released first; it is rethrown only when unconnected or when a direction is held,
		// so a plain tap while connected just releases.
		SendMessage(name, "ReleaseRope");

		if (!isRopeConnected || normalizedDpadDirection != Vector2.zero)
		{
			if (targetID.Length > 0)
			{
				SendMessage(name, "ThrowRopeToObject", new object[] { targetID });
			}
			else
			{
				// pass current connection to avoid re-throwing the current connection
				SendMessage(name, "ThrowRopeToNearestInRange",
					new object[] { ropeConnectionRange, normalizedDpadDirection, isRopeConnected });
			}
		}
	}

	/// <summary>
	/// Viewport fraction at the bottom of the screen where touches are ignored; 0.1 is the lowest
	/// tenth.
	/// </summary>
	static float bottomMenuHeight = 0.1f;

	void TouchToTargetInitialTouch(Subscription sub)
	{
		if (ropeInputActive == false)
		{
			// cutscene
			return;
		}

		Vector3 position = sub.data[0].Read<Vector2>();

		// disable touch to toggle on the menu buttons
		if (Camera.main.ScreenToViewportPoint(position).y < bottomMenuHeight)
		{
			return;
		}

		bool isRopeConnected = BlackBoard.Read<bool> (name, "IsRopeConnected");

		// Don't start a swipe if a shooting target was hit
		Ray ray = Camera.main.ScreenPointToRay(position);

		// Touch-layer hits start a drag only while connected; the ray reaches 10 units from the
		// camera.
		if (isRopeConnected && Physics.Raycast(ray, 10f, 1 << LayerMask.NameToLayer("Touch")))
		{
			// Is shooting target
			swipeActive = true;
		}
		else if (Physics.Raycast(ray, 10f, 1 << LayerMask.NameToLayer("LevelGeometry")))
		{
			// Is level geometry
			this.SendMessage ("Input", "InitialTouchDidHitGeometry", position);
		}
		else
		{
			if (touchToToggle)
			{
				if (isRopeConnected &&
					!Physics.Raycast(ray, 10f, 1 << LayerMask.NameToLayer("Playfield")))
				{
					swipeActive = false;
					// Stamped so the matching touch end (Time.time not greater) won't rethrow in
					// the same frame.
					lastRopeConnectionTime = Time.time;
					SendMessage(name, "ReleaseRope");
				}
				else
				{
					// On mouse down we want to ensure that the rope isn't pinned to begin with,
					// thereby inverting the logic on mouse up
					TouchToTargetTouchEnd(sub);
				}
			}
			else
			{
				TouchToTargetTouchEnd(sub);
			}
		}
	}

	void TouchToTargetTouchContinue(Subscription subscription)
	{
		bool isRopeConnected = BlackBoard.Read<bool> (name, "IsRopeConnected");

		// Dragging
		if (ropeInputActive == false)
		{
			// cutscene
			return;
		}

		if (swipeActive && isRopeConnected)
		{
			SwipeRope(subscription);
		}
	}

	void TouchToTargetTouchEnd(Subscription sub)
	{
		if (ropeInputActive == false)
		{
			// cutscene
			return;
		}

		Vector3 position = sub.data[0].Read<Vector2>();

		// disable touch to toggle on the menu buttons
		if (Camera.main.ScreenToViewportPoint(position).y < bottomMenuHeight)
		{
			return;
		}

		// lastRopeConnectionTime holds the end of the cooldown, so a touch within
		// ropeReconnectionCooldown seconds of the last throw falls through to the swipe release.
		if (!swipeActive && Time.time > lastRopeConnectionTime)
		{
			// Must not release the rope, and a cooldown to prevent immediate retargeting after releasing
			lastRopeConnectionTime = Time.time + ropeReconnectionCooldown;

			// Geometry catch
			Ray ray = Camera.main.ScreenPointToRay(position);
			if (Physics.Raycast(ray, 10f, 1 << LayerMask.NameToLayer("LevelGeometry")))
			{
				// Is level geometry
				this.SendMessage("Input", "TouchWasReleasedOnGeometry", position);
				return;
			}

			if (touchToToggle)
			{
				bool wasRopeConnected = BlackBoard.Read<bool> (name, "IsRopeConnected");

				// Touch on playfield object
				// Attempt to connect to the touched object
				RaycastHit hit;
				// Hitting the object the rope already holds releases it instead of rethrowing,
				// giving tap-to-toggle.
				if (Physics.Raycast(ray, out hit, 10f, 1 << LayerMask.NameToLayer("Playfield")))
				{
					bool allowFresh = true;

					// Do not rethrow the existing target
					if (wasRopeConnected)
					{
						string currentRopeTarget = BlackBoard.Read<string> ("Player", "RopeConnectionTarget");
						if (currentRopeTarget == hit.transform.gameObject.name)
						{
							SendMessage(name, "ReleaseRope");
							allowFresh = false;
						}
					}

					if (allowFresh)
					{
						ThrowRopeAlternate(sub);
					}
				}
				else
				{
					// Release if nothing was hit
					if (wasRopeConnected)
					{
						SendMessage(name, "ReleaseRope");
					}
					else
					{
						ThrowRopeAlternate(sub);
					}
				}
			}
			else
			{
				ThrowRopeAlternate(sub);
			}
		}
		else
		{
			if (Time.time <= lastRopeConnectionTime)
			{
				this.SendMessage("Input", "ConnectionTouchDuringCooldown");
			}

			// Swipe release
			ReleaseSwipe();
		}
	}

	void ThrowRopeAlternate(Subscription sub)
	{
		Vector2 mousePosition = sub.data[0].Read<Vector2>();
		Vector3 mouseToWorldPosition = Camera.main.ScreenToWorldPoint(mousePosition);
		mouseToWorldPosition.z = 0f;

		// If a playfield touch was hit, throw rope to the nearest grabbable object
		bool isEndOfJunction = false;

		BlackBoard.Write("Debug", "NearestConnectablePositionLatest", mouseToWorldPosition);

		// Candidates come back ordered; the loops below walk them in that order.
		List<Rope.ConnectionCandidate> orderedTargets = Rope.GetAllOnScreenConnectablesInRangeOf(
				Camera.main, mouseToWorldPosition, controlTouchMaxDistance, true);

		// Any harpoon count above zero allows lethal targets.
		if (BlackBoard.Read<int> ("Player", "HarpoonCount") > 0)
		{
			isEndOfJunction = true;
		}

		if (orderedTargets.Count > 0)
		{
			string potentialTarget = string.Empty;
			int orderedTargetIndex = 0;
			// Skips empty names and this object's own name.
			while ((potentialTarget.Length == 0 || potentialTarget == name) && orderedTargetIndex < orderedTargets.Count)
			{
				// First target in the ordering can potentially be non-pinnable (different rope)
				// Enumerate until a pinnable is found
				potentialTarget = orderedTargets[orderedTargetIndex].objectName;
				orderedTargetIndex++;
			}

			bool throwToTarget = true;
			// Stops after the first non-lethal or allowed target, or when candidates run out; if
			// all are rejected, nothing is thrown.
			do
			{
				// Empty names and this object's own name are skipped like in the first search.
				throwToTarget = potentialTarget.Length > 0 && potentialTarget != name;

				if (throwToTarget)
				{
					// Do not target certain objects if not end of a junction
					bool isLethalTarget = BlackBoard.Read<bool>(potentialTarget, "IsLethal");
					if (isLethalTarget && !isEndOfJunction)
					{
						throwToTarget = false;
					}

					// Only throw to target if one has been found which meets the criteria (enumerate to the next if not)
					if (throwToTarget)
					{
						SendMessage(name, "ThrowRopeToObject", new object[] { potentialTarget });

						throwCount++;

						// The initial-rope message fires only on the first throw from this path.
						if (throwCount == 1)
						{
							SendMessage("Player", "DidThrowInitialRope");
						}
					}
				}

				if (orderedTargetIndex < orderedTargets.Count)
				{
					potentialTarget = orderedTargets[orderedTargetIndex].objectName;
					orderedTargetIndex++;
				}
				else
				{
					break;
				}

			} while (!throwToTarget); // Enumerate the targeting filter (lethality) and the ordering (while in range)
		}
	}

	void ThrowRope()
	{
		// Geometry catch
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

		// Touch on shooting target
		// Attempt to connect to the touched object
		OnTouchCollider(ray);

		// Release if nothing was hit
		// Background collider is infinite, make sure no touch collider was hit
		float distanceToBackground;

		bool isRopeConnected = BlackBoard.Read<bool> (name, "IsRopeConnected");

		// A touch while connected that is neither a drag nor on a touch collider only releases.
		if (isRopeConnected && !swipeActive && !isOnTouchCollider)
		{
			SendMessage(name, "ReleaseRope");
			return;
		}

		// Only consider sending the rope to a target if the touch was directly on the playfield background geometry
		if (!swipeActive && backgroundCollider.Raycast(ray, out distanceToBackground))
		{
			Vector2 targetPosition = Vector3.zero;

			// Connect to the nearest object within the ConnectionRadius
			if (!swipeActive && !isOnTouchCollider)
			{
				targetPosition = ray.GetPoint(distanceToBackground);
			}

			// Use the colliding target if applicable
			if (isOnTouchCollider)
			{
				targetPosition = touchColliderPosition;
			}
			else
			{
				// Replaces the background point with the first ropable object hit along the line
				// from the player, or a far-off sentinel.
				targetPosition = GetTargetPosition(targetPosition);
			}

			// The sentinel from GetTargetPosition projects off screen, so a miss throws nothing.
			if (IsTargetVisible(targetPosition))
			{
				SendMessage(name, "ThrowRopeTo", targetPosition);
				throwCount++;
			}
		}
	}

	void SwipeRope(Subscription subscription)
	{
		if (!swipeActive) return;

		Vector3 position = subscription.data[0].Read<Vector2>();
		Ray ray = Camera.main.ScreenPointToRay(position);
		float distance;

		if (backgroundCollider.Raycast(ray, out distance))
		{
			position = ray.GetPoint(distance);
			Vector3 impulse = position - ourTransform.position;
			// Dragging against the current motion also damps velocity by 10% per frame, so
			// direction changes respond quicker.
			if (Vector3.Dot(impulse, rigidbody.velocity) < 0f)
			{
				rigidbody.velocity *= 0.9f;
			}
			// Force grows with the distance from the player to the touch point.
			rigidbody.AddForce(impulse * dragForce * 60.0f * Time.deltaTime);
		}
	}

	void ReleaseSwipe()
	{
		if (!swipeActive) return;

		swipeActive = false;
	}

	void ReleaseTouch()
	{
		isOnTouchCollider = false;
	}

	bool IsTargetVisible(Vector2 position)
	{
		// if the gesture is not filtered any longer, then this function is no longer necessary
		position = Camera.main.WorldToScreenPoint(position);
		Rect screenSpace = new Rect(0, 0, Screen.width, Screen.height);
		if (screenSpace.Contains(position))
		{
			return true;
		}
		return false;
	}

	Vector2 GetTargetPosition(Vector2 position)
	{
		RaycastHit hitInfo;
		Ray touchRay = new Ray(ourTransform.position, (Vector3)position - ourTransform.position);
		if (Physics.Raycast(touchRay, out hitInfo, 60.0f, LayerUtils.GetLayerMask("Playfield")))
		{
			string hitName = hitInfo.transform.name;

			bool isRopable = BlackBoard.Read<bool>(hitName, "IsRopable");
			if (isRopable)
			{
				return BlackBoard.Read<Vector3>(hitName, "Position");
			}
		}
		// Miss sentinel; IsTargetVisible rejects it.
		return Vector2.one * float.MaxValue;
	}

	bool OnTouchCollider(Ray ray)
	{
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, float.MaxValue, LayerUtils.GetLayerMask("Playfield")))
		{
			// Touching the player starts a drag instead of marking a target.
			if (hit.transform.tag == "Player")
			{
				swipeStartPosition = Input.mousePosition;
				swipeActive = true;
			}
			else
			{
				isOnTouchCollider = true;
				touchColliderPosition = hit.transform.position;
			}
			return true;
		}
		return false;
	}
}
