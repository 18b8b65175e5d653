/*
 * Tethers this object to a separately spawned anchor with a SpringJoint, and lets subscribed
 * messages throw, release, reel in, lengthen, disable or destroy that tether. Start spawns the
 * anchor, wires the joint and registers the handlers. Throws raycast on the Playfield layer, check
 * the IsRopable flag on the BlackBoard, and hand off to ConnectRopeToObject, which moves the
 * anchor through Connect. While connected, Update caps speed, reels the joint down toward
 * maxDistance and reports Playfield objects crossing the rope. Static helpers scan every board
 * that holds IsRopable to rank throw candidates by distance and direction.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The SpringJoint on this object is the rope itself. Its connectedBody is the spawned anchor, and
/// its maxDistance is the live rope length, which is set to 1000 whenever the rope is slack.
/// </summary>
[RequireComponent (typeof(SpringJoint))]
[AddComponentMenu("PlayfieldComponents/Rope/Rope")]
public class Rope : PlayfieldComponent {
	
	// Private members
	private Transform connectionSource;
	private Transform connectionTarget;
	private Vector3 previousVelocity = Vector3.zero;	
	
	/// <summary>
	/// Spring joint on this object; Shorten, Enlengthen, Connect and ReleaseRope all work through
	/// its maxDistance.
	/// </summary>
	private SpringJoint connectionSourceJoint;
	/// <summary>
	/// Hinge on the anchor. It pins the anchor to the hit object's rigidbody, or is left
	/// unconnected when the anchor is kinematic.
	/// </summary>
	private HingeJoint connectionTargetJoint;
	
	/// <summary>
	/// Vector and length from this object to the anchor, refreshed only by UpdateStats.
	/// </summary>
	private Vector3 SourceToTarget;
	private float   SourceToTargetMagnitude;
	
	/// <summary>
	/// Lets Update publish RopeMaxDistance only when the value changes. It starts at 0, so the
	/// first Update publishes unless maxDistance is 0.
	/// </summary>
	private float 	previousMaxDistance;
	/// <summary>
	/// The inspector value of maxDistance, captured in Start and restored by ReleaseRope.
	/// </summary>
	private float   defaultDistance;
	
	/// <summary>
	/// Set by DisableRope and DestroyRope; nothing here clears it. It blocks throws and roll-in,
	/// and it stops Update's connected-rope work.
	/// </summary>
	private bool 	isDisabled;
	private bool 	isDestroyed;
	
	/// <summary>
	/// Upper bound on this body's speed while the rope is connected.
	/// </summary>
	public float 	maxTotalSpeed = 12.0f;
	/// <summary>
	/// Units per second the joint length moves in Shorten and Enlengthen. At 6 and 60 frames per
	/// second, each call moves it by 0.1.
	/// </summary>
	public float 	maxRollInSpeed = 6.0f;
	/// <summary>
	/// Target rope length: Update reels the joint down to it, and ChangeLength raises it within the
	/// absolute bounds.
	/// </summary>
	public float 	maxDistance = 8.0f;
	public float    absoluteMinDistance = 2.0f;
	public float    absoluteMaxDistance = 10.0f;

	public bool 	drawRangeDebugger = false;
	
	/// <summary>
	/// Used as minDot when ranking candidates: a candidate's direction must have a dot product
	/// above 0.75 with the steering direction, which is roughly within 41 degrees of it.
	/// </summary>
	public float	connectionDirectionBias = 0.75f;	 // 0 = omni, 1 = frontal
	
	// Private members
	private bool _isRopeConnected;
	
	/// <summary>
	/// Empty while nothing is attached. previousTargetName keeps the last non-empty target, which
	/// serves as the fallback for ThrowRopeToNearestInRange.
	/// </summary>
	private string 	currentTargetName = string.Empty;
	private string  previousTargetName = string.Empty;
	
	/// <summary>
	/// Every assignment also publishes the value as IsRopeConnected on this object's board.
	/// </summary>
	private bool isRopeConnected
	{
		get { return _isRopeConnected; }
		set { _isRopeConnected = value; BlackBoard.Write(name, "IsRopeConnected", value); }
	}
	
	private Vector3 throwPosition;
	
	/// <summary>
	/// Collects boards within maxRange whose IsRopable is true, skipping ignoreAsRopable. Among
	/// them it tracks the nearest one and the one best aligned with preferredDirection, leaving the
	/// fallback out of both. The aligned pick wins; otherwise the nearest is used only if there is
	/// no steering or allowNearestWithControl is false; otherwise the fallback is used if it is in
	/// range; otherwise the result is empty. Example with minDot 0.75 and steering (1,0): A at
	/// distance 3 with direction (0,1) has dot 0, and B at 5 with direction (0.8,0.6) has dot 0.8,
	/// so the result is B.
	/// </summary>
	public static string GetNearestConnectableForPosition(Vector3 position, float maxRange, float minDot, Vector3 preferredDirection, string ignoreAsRopable, string candidateFallback, bool allowNearestWithControl)
	{
		string[] boards = BlackBoard.GetAllBoardsContaining("IsRopable");
		
		string nearestName 			= string.Empty;
		string nearestPreferredName = string.Empty;
		
		string result 				= string.Empty;
		
		float 	preferredWeight 	= minDot;
		float 	minimalDistance 	= float.MaxValue;
		
		bool fallbackCandidateInRange = false;
		
		var candidates = new List<ConnectionCandidate>();
		
		// The query position is recorded for OnDrawGizmos, which draws the range around it.
		BlackBoard.Write("Debug", "NearestConnectablePositionLatest", position);
		
		foreach (string otherObject in boards) {
			
			Vector3 otherPosition = BlackBoard.Read<Vector3>(otherObject, "Position");
			
			if(otherObject == ignoreAsRopable) continue;
			
			float distance = Vector3.Distance(position, otherPosition);
			
			// Range is strict, so a board exactly at maxRange is excluded.
			if(distance < maxRange && BlackBoard.Read<bool>(otherObject, "IsRopable"))	{
				
				Vector3 targetDirection = (otherPosition - position).normalized;
				
				ConnectionCandidate candidate = new ConnectionCandidate(otherObject, distance, targetDirection);
				candidates.Add(candidate);
			}
			
		}
		
		foreach(ConnectionCandidate candidate in candidates)
		{
			// Remember the candidate we want to fall back to if nothing else is near
			if(candidate.objectName == candidateFallback) {
				fallbackCandidateInRange = true;
				continue;
			}
			
			// Process nearest candidate			
			if(candidate.distance < minimalDistance) {
				
				minimalDistance = candidate.distance; 
				nearestName = candidate.objectName;
				
			}		
			
			// Process preferred candidate (only if we're currently providing one)
			float dot = Vector3.Dot(preferredDirection.normalized, candidate.direction);
			
			// Starting preferredWeight at minDot means only dots strictly above it count, and on
			// equal dots the earlier candidate stays. A zero steering vector normalizes to zero,
			// so every dot is 0 and nothing is preferred when minDot is 0 or above.
			if(dot > preferredWeight) {
				
				preferredWeight = dot;
				nearestPreferredName = candidate.objectName;
				
			}
		
		}
		
		result = nearestPreferredName;
		
		if(result.Length == 0)  {
			// Only make a connection to "target" if we're not giving steering input
			if(preferredDirection == Vector3.zero || allowNearestWithControl == false) {
				result = nearestName;
			}
		}
		
		// The fallback is reached only when neither the aligned nor the nearest rule produced a
		// name.
		if(result.Length == 0 && fallbackCandidateInRange) {
			result = candidateFallback;
		}
		
		return result;
	}
	
	/// <summary>
	/// Same range and IsRopable filter as GetNearestConnectableForPosition, but with nothing
	/// excluded. The caller's own board is therefore returned at distance 0 if it is ropable.
	/// Sorting is ascending by distance.
	/// </summary>
	public static List<ConnectionCandidate> GetAllConnectablesInRangeOf(Vector3 position, float maxRange, bool sorted)
	{
		// Default capacity is not enough, but it's consistent for a frame at least
		var candidates = new List<ConnectionCandidate>(1000);
		
		string[] boards = BlackBoard.GetAllBoardsContaining("IsRopable");
		
		foreach (string otherObject in boards) {
			
			Vector3 otherPosition = BlackBoard.Read<Vector3>(otherObject, "Position");
			
			float distance = Vector3.Distance(position, otherPosition);
			
			if(distance < maxRange && BlackBoard.Read<bool>(otherObject, "IsRopable"))	{
				
				Vector3 targetDirection = (otherPosition - position).normalized;
				
				ConnectionCandidate candidate = new ConnectionCandidate(otherObject, distance, targetDirection);
				candidates.Add(candidate);
				 
			}
			
		}
		
		if(sorted) 
			candidates.Sort(ConnectionCandidate.CompareByDistance);
		
		return candidates;
		
	}
	
	public static List<ConnectionCandidate> GetAllOnScreenConnectablesInRangeOf(Camera fromCamera, Vector3 position, float maxRange, bool sorted)
	{
		// Viewport rectangle slightly larger than the screen: x runs from -0.05 to 1.05 and y from
		// -0.0175 to 1.0175, so candidates just past the edges still count.
		Rect cameraViewRect = new Rect(-0.05f, -0.0175f, 1.1f, 1.035f);
		
		// Only logs; the filtering still runs with the given camera.
		if(!fromCamera.orthographic) 
			Debug.LogError("Rope::GetAllOnScreenConnectablesInRangeOf() called with a non-orthographic camera???");
		
		List<ConnectionCandidate> allCandidates = GetAllConnectablesInRangeOf(position, maxRange, sorted);
		
		List<ConnectionCandidate> result = new List<ConnectionCandidate>(allCandidates.Count);
		
		foreach(ConnectionCandidate candidate in allCandidates)
		{
			// World position is rebuilt from the query origin plus the stored direction times
			// distance. Rect.Contains tests only x and y of the viewport point.
			Vector3 onScreenPosition = fromCamera.WorldToViewportPoint(candidate.PositionWithOrigin(position));
			
			if(cameraViewRect.Contains(onScreenPosition))
			{
				result.Add(candidate);
			}
			
		}
		
		return result;
		
	}
	
	/// <summary>
	/// One ranked board. direction is a unit vector, or zero when the board sits exactly at the
	/// query position.
	/// </summary>
	public struct ConnectionCandidate 
	{
		public string 	objectName;
		public float 	distance;
		public Vector3 	direction;
		
		public ConnectionCandidate(string name, float dist, Vector3 dir) 
		{
			objectName = name;
			distance   = dist;
			direction  = dir;
		}
		
		public Vector3 PositionWithOrigin(Vector3 origin)
		{
			// Rebuilds the board's world position. With a zero direction it returns the origin.
			return origin + direction.normalized * distance; 
		}
		
		/// <summary>
		/// Ascending order, so a sort puts the nearest first.
		/// </summary>
		public static int CompareByDistance(ConnectionCandidate a, ConnectionCandidate b) 
		{
			return a.distance.CompareTo(b.distance);
		}
	}
	
	//
	// Subscription documentation
	//

	[SubscriptionDocumentation ("", "", "", "DisableRope", new string[] {})]
	[SubscriptionDocumentation ("", "", "", "RollInRope", new string[] {})]
	[SubscriptionDocumentation ("", "", "", "ThrowRopeTo", new string[] {})]
	[SubscriptionDocumentation ("", "", "", "ThrowRopeToIgnoringWalls", new string[] {})]
	[SubscriptionDocumentation ("", "", "", "ThrowRopeToObject", new string[] {})]
	[SubscriptionDocumentation ("", "", "", "ThrowRopeToNearestInRange", new string[] {"<float> The maximum range in which to detect nearby connectables", "<Vector2> Direction in which the connection is preferred (can be zero for no preference)", "<bool> Can fall back on previously connected object?"})]
	[SubscriptionDocumentation ("", "", "", "ChangeRopeLength", new string[] {})]
	[SubscriptionDocumentation ("", "", "", "DestroyRope", new string[] {})]
	[SubscriptionDocumentation ("", "", "", "ReleaseRope", new string[] {})]

	public void Start()
	{
		
		base.Start();
		
		connectionSource = ourTransform;
		// The anchor is a separate root object placed at this object's position; OnDestroy removes
		// it.
		connectionTarget = (GameObject.Instantiate(Resources.Load("ConnectionTarget"), connectionSource.position, Quaternion.identity) as GameObject).transform;

		connectionSourceJoint = connectionSource.GetComponent<SpringJoint>();
		connectionTargetJoint = connectionTarget.GetComponent<HingeJoint>(); // has to be a hinge to connect a rigidbody to kinematic
		
		// The joint uses spring 100, no damping and length 1000. The rope therefore stays slack
		// until Connect shortens it.
		connectionSourceJoint.connectedBody = connectionTarget.rigidbody;
		connectionSourceJoint.anchor = Vector3.zero;
		connectionSourceJoint.spring = 100.0f;
		connectionSourceJoint.damper = 0.0f;
		connectionSourceJoint.maxDistance = 1000.0f;
		
		// Must be read before any ChangeLength or Connect alters maxDistance.
		defaultDistance = maxDistance;
		
		isRopeConnected = false;
		
		BlackBoard.Write(name, "RopeConnectionSlot", ourTransform);
		
		// Each handler is registered under this object's name, matching the message names in the
		// documentation attributes above.
		Subscribe(name, "DestroyRope", DestroyRope);
		Subscribe(name, "DisableRope", DisableRope);
		Subscribe(name, "ReleaseRope", ReleaseRope);
		Subscribe(name, "RollInRope", RollInRope);
		Subscribe(name, "ThrowRopeTo", ThrowRopeTo);
		Subscribe(name, "ThrowRopeToIgnoringWalls", ThrowRopeToIgnoringWalls);
		Subscribe(name, "ThrowRopeToObject", ThrowRopeToObject);
		Subscribe(name, "ThrowRopeToNearestInRange", ThrowRopeToNearestInRange);
		Subscribe(name, "ChangeRopeLength", ChangeRopeLength_cb);
		
		BlackBoard.Write(name, "RopeDirectionBias", connectionDirectionBias);
		
		// Attribute registration happens only for the object named Player.
		if(name == "Player") RegisterAttributes();
		
	}

	void OnDestroy()
	{
		base.OnDestroy();
		
		if( connectionTarget && connectionTarget.gameObject ) {
			// The anchor is not a child of this object, so it would outlive it without this call.
			Destroy(connectionTarget.gameObject);
		}
	}

	/// <summary>
	/// Unity callback for a broken joint. A broken rope is handled as a full destroy, which also
	/// disables the rope for good.
	/// </summary>
	void OnJointBreak()
	{
		DestroyRope();
	}
	
	void Update()
	{	
		
		// Global gravity is rewritten every frame by this component: -7.81 on y while connected,
		// -4 otherwise.
		if(isRopeConnected)
			Physics.gravity = Vector3.up * -7.81f;
		else
			Physics.gravity = Vector3.up * -4.0f;
		
		if(maxDistance != previousMaxDistance) {
			previousMaxDistance = maxDistance;
			BlackBoard.Write(name, "RopeMaxDistance", maxDistance);
		}
		
		// Every step below runs only for a connected rope that is neither disabled nor destroyed.
		if(isDestroyed || isDisabled || !isRopeConnected) return;
		
		if(connectionSource.rigidbody.velocity.magnitude > maxTotalSpeed) {
			connectionSource.rigidbody.velocity = connectionSource.rigidbody.velocity.normalized * maxTotalSpeed;
		}
		
		// Reels in one frame step at a time, never going below maxDistance. For example, a joint
		// at 8.05 with maxDistance 8 and a step of 0.1 ends at 8.
		if(connectionSourceJoint.maxDistance > maxDistance) {
			Shorten(true);
		}			
		
		UpdateStats();
		
		RaycastHit hit;
		
		// Only the first hit along the rope is examined. If level geometry is hit first, no
		// Playfield object behind it is reported.
		if(Physics.Linecast(connectionSource.position, connectionTarget.position, out hit, LayerUtils.GetLayerMask("Playfield") | LayerUtils.GetLayerMask("LevelGeometry"))) {
			
			if(hit.transform.gameObject.layer == LayerMask.NameToLayer("Playfield")) {
				
				SendMessage(hit.transform.name, "RopeDidHit", connectionSource.name);
				SendMessage("Rope", "RopeDidHit", new object[] { connectionSource.name, hit.transform.name });
			
			}
		}
		
		previousVelocity = rigidbody.velocity;
	}
	
	void UpdateStats() 
	{
		
		SourceToTarget = connectionTarget.position - connectionSource.position;
		SourceToTargetMagnitude = SourceToTarget.magnitude;
		
	}
	
	/// <summary>
	/// Detaches the anchor, makes the rope slack and restores the default length, then notifies the
	/// target, this object and the Rope channel. DestroyRope and ConnectRopeToObject call this as
	/// well, and with no current target the first message goes to an empty name.
	/// </summary>
	void ReleaseRope()
	{
		isRopeConnected = false;
		
		connectionTargetJoint.connectedBody = null;
		connectionSourceJoint.maxDistance = 1000.0f;
		maxDistance = defaultDistance;
		
		BlackBoard.Write(name, "RopeNormal", Vector3.zero);
		
		SendMessage(currentTargetName, "RopeDidRelease", name);
		SendMessage(name, "RopeDidRelease", name);
		SendMessage("Rope", "RopeDidRelease", new object[] { name, currentTargetName } );
		SendMessage(name, "RopeConnectionSourceDidRelease", currentTargetName );
		
		// An empty current name would overwrite the remembered fallback, so it is skipped.
		if(currentTargetName.Length > 0) {
			previousTargetName = currentTargetName;
		}	
		
		currentTargetName = string.Empty;	
		
	}
	
	void DestroyRope()
	{
		// Both flags are set before releasing, so Update's early return already holds on the next
		// frame.
		isDestroyed = true;
		isDisabled  = true;
		
		ReleaseRope();
	
		SendMessage(name, "RopeDidDestroy");
		SendMessage("Rope", "RopeDidDestroy", name);

	}
	
	/// <summary>
	/// Only blocks further commands; the rope stays attached, but Update stops capping speed and
	/// reeling in.
	/// </summary>
	void DisableRope()
	{
		isDisabled = true;
		
		SendMessage(name, "RopeDidDisable");
		SendMessage("Rope", "RopeDidDisable", name);
		
	}
	
	void RollInRope()
	{
		if(isDisabled) return;
		
		// Unclamped: each call takes one frame step off the joint, down to a floor of 0 instead of
		// maxDistance.
		Shorten(false);
	}
	
	void ThrowRopeToObject(Subscription subscription)
	{
		if(isDisabled) return;
		
		// data[0] is the target board name. The throw is attempted only if that board is flagged
		// IsRopable.
		string target_name = subscription.data[0].Read<string>();
		
		bool isRopable = BlackBoard.Read<bool>(target_name, "IsRopable");
		if(isRopable) {
			ThrowRopeToObjectActual(target_name, false);
		}
	}
	
	void ThrowRopeToNearestInRange(Subscription subscription)
	{
		string nearestName	   = string.Empty;
		// data[0] is the range and data[1] the steering direction, both read before the disabled
		// check. data[2] is optional.
		float 	maxRange 		= subscription.data[0].Read<float>();
		Vector2 direction 		= subscription.data[1].Read<Vector2>();
		bool 	canFallback		= false;
		
		if(isDisabled)
			return;
		
		if(subscription.data.Length > 2)
			canFallback = subscription.data[2].Read<bool>();
		
		// Excludes this object by its own name. canFallback also serves as
		// allowNearestWithControl.
		nearestName = GetNearestConnectableForPosition(ourTransform.position, maxRange, connectionDirectionBias, direction, this.name, previousTargetName, canFallback);
		
		if(nearestName != string.Empty) {
			// Picking the fallback leaves the rope as it is instead of re-throwing to the same
			// object.
			if(canFallback && nearestName == previousTargetName) {
				// No throw to the fallback target
			} else {
				Vector3 nearestPosition = BlackBoard.Read<Vector3>(nearestName, "Position");
				// The throw goes to the position, so ThrowRopeActual may still connect to a
				// different Playfield object lying on the same ray.
				ThrowRopeActual(nearestPosition, false);			
			}
		}
	}	
	
	void ThrowRopeTo(Subscription subscription)
	{
		
		if(isDisabled) return;
		
		// The Vector2 point becomes a Vector3 with z 0. A point of exactly (0,0) is treated as no
		// target.
		var position = (Vector3)subscription.data[0].Read<Vector2>();
		
		if(position == Vector3.zero) return;
		
		ThrowRopeActual(position, false);
	}
	
	void ThrowRopeToIgnoringWalls(Subscription subscription)
	{
		
		if(isDisabled) return;
		
		var position = (Vector3)subscription.data[0].Read<Vector2>();
		
		if(position == Vector3.zero) return;
		
		ThrowRopeActual(position, true);
		
	}
	
	/// <summary>
	/// Repeats linecasts toward end, each starting from the previous hit object's transform
	/// position, until one misses or max_intersects hits are collected.
	/// </summary>
	List<RaycastHit> GetObjectsBetween(Vector3 start, Vector3 end, int max_intersects, int layerMask)
	{
		List<RaycastHit> result = new List<RaycastHit>(max_intersects);
		
		Vector3 linecastStartPoint = start;
		
		for(int i = 0; i < max_intersects; i++)
		{
			RaycastHit hit;
			if(Physics.Linecast(linecastStartPoint, end, out hit, layerMask))
			{
				result.Add(hit);
				linecastStartPoint = hit.transform.position;
			}
			else
			{
				break;
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Collects up to 10 Playfield hits on the line to the target and treats the last one as the
	/// object the rope reaches. It connects only if no LevelGeometry lies between the source and
	/// that object and the object is ropable. When geometry blocks, the first geometry hit's name
	/// and point are reported. Any outcome without a connection also sends RopeDidMiss.
	/// </summary>
	void ThrowRopeToObjectActual(string targetName, bool ignoreWalls)
	{
		if(isDisabled) return;

		// This variable tracks whether we've missed the desired target object and caught an
		// "innocent bystander" (when bool == true)
		bool didHitRopable = true; 
	
		Vector3 targetPosition    = BlackBoard.Read<Vector3>(targetName, "Position");
		Vector3 connectionPosition = connectionSource.position;
		
		List<RaycastHit> geometryHits = null;
		List<RaycastHit> hits  = GetObjectsBetween(connectionPosition, targetPosition, 10, 1 << LayerMask.NameToLayer("Playfield"));

		GameObject lastHitObject = null;
		if(hits.Count > 0) {
			
			// Clear hits due to (defacto) range
			lastHitObject = hits[hits.Count - 1].transform.gameObject;
			
			geometryHits  = GetObjectsBetween(connectionPosition, lastHitObject.transform.position, 10, 1 << LayerMask.NameToLayer("LevelGeometry"));
		}
		
		
		// geometryHits stays null when no Playfield object was hit. The rope then neither connects
		// nor reports geometry, and only the miss message goes out.
		if(geometryHits != null && geometryHits.Count == 0)
		{
			if(lastHitObject != null)
			{
				bool isRopable = BlackBoard.Read<bool>(lastHitObject.name, "IsRopable");
				
				if(isRopable) {
					ConnectRopeToObject(lastHitObject);
					didHitRopable = false;
				}
				
			}
		}
		else if(geometryHits != null)
		{
			SendMessage(this.name, "RopeThrowIntersectedGeometry", new object[] { geometryHits[0].transform.gameObject.name, geometryHits[0].point } );
		}
		
		if(didHitRopable) {
			// Send message for a fail (send attempted throw direction)
			SendMessage("Rope", "RopeDidMiss", (Vector2)connectionSource.position, (Vector2)(targetPosition - connectionSource.position));
		}
	}
	
	void ThrowRopeToObjectActual_(string targetName, bool ignoreWalls)
	{
		if(isDisabled) return;
		
		Vector3 targetPosition = BlackBoard.Read<Vector3>(targetName, "Position");
		
		// Raycast from the shoulders to the position of the target
		Vector3 linecastStartPoint = connectionSource.position;

		// With the maximum at 1, a first hit that is not the target makes the counter equal the
		// maximum. The loop then ends and the check after it sends RopeDidMiss.
		int 	linecastTargetCounter = 0;
		int		linecastTargetMax = 1;
		
		/*
		 * holds the first thing hit after connectionSource
		 * that isn't the current target
		 */
		string	firstBlockingObject = string.Empty; 
		
		/*
		 * holds the name of the object hit by the latest raycast
		 * 
		 * both of these can contain target boards, so we have to guard against that
		 */
		string	objectHit = string.Empty; 
		
		while(linecastTargetCounter < linecastTargetMax)
		{
			var ray = new Ray(linecastStartPoint, targetPosition - linecastStartPoint);
			
			RaycastHit hit;
			// Raycasts reach at most 60 units and test only the Playfield layer.
			bool didHitPlayfield = Physics.Raycast(ray, out hit, 60.0f, 1 << LayerMask.NameToLayer("Playfield"));
			if(didHitPlayfield) {
				
				objectHit = hit.transform.name;
				
				if(objectHit != targetName)
				{
					linecastStartPoint = hit.transform.position;

					if(firstBlockingObject.Length == 0)
					{
						if(objectHit != currentTargetName)
							firstBlockingObject = objectHit;							
					}
					
					linecastTargetCounter++;
					continue;
				}
				else
				{	
					// We can't connect anything if we're already connected
					if(objectHit == currentTargetName)
					{
						return;
					}
					
					// We hit our intended target, but first we should check level geometry
					if(ignoreWalls == false && Physics.Linecast(targetPosition, connectionSource.position, 1 << LayerMask.NameToLayer("LevelGeometry"))) 
					{
						
						if(firstBlockingObject.Length > 0)
						{
							objectHit = firstBlockingObject;
						}
						else
						{
							return;
						}
					}
					
					bool isRopable = BlackBoard.Read<bool>(objectHit, "IsRopable");				
					
					if(isRopable) {
						ConnectRopeToObject(hit.transform.gameObject);
						break;
					}
				}
				
			} else {
				// Send message for a fail (send attempted throw direction)
				SendMessage("Rope", "RopeDidMiss", (Vector2)connectionSource.position, (Vector2)(targetPosition - connectionSource.position));
				break;
			}
			
		}
		
		if(linecastTargetCounter == linecastTargetMax) {
			SendMessage("Rope", "RopeDidMiss", (Vector2)connectionSource.position, (Vector2)(targetPosition - connectionSource.position));
		}
	}

	/// <summary>
	/// Records the throw point, then raycasts up to 60 units toward it and takes the first
	/// Playfield object hit, whether it lies before or beyond the point.
	/// </summary>
	void ThrowRopeActual(Vector3 position, bool ignoreWalls)
	{
		
		throwPosition = position;
		
		// Raycast from the shoulders to the position of the target
		var ray = new Ray(connectionSource.position, position - connectionSource.position);
		
		RaycastHit hit;
		if(Physics.Raycast(ray, out hit, 60.0f, 1 << LayerMask.NameToLayer("Playfield"))) {
			
			// We can't connect anything if we're already connected
			string hit_name = hit.transform.name;
			
			if(hit_name == currentTargetName) return;
			
			// The wall test runs from the requested point back to the source, not from the hit
			// object.
			if(ignoreWalls == false && Physics.Linecast(position, connectionSource.position, 1 << LayerMask.NameToLayer("LevelGeometry"))) {
				return;
			}
			
			bool isRopable = BlackBoard.Read<bool>(hit_name, "IsRopable");				
			
			if(isRopable) {
				ConnectRopeToObject(hit.transform.gameObject);
			}
		
		} else {
			// Send message for a fail (send attempted throw direction)
			SendMessage("Rope", "RopeDidMiss", (Vector2)ray.origin, (Vector2)(position - connectionSource.position));
		}
		
	}
	
	/// <summary>
	/// Remembers the old target and releases any existing rope before claiming the new one. The
	/// name is assigned only after ReleaseRope, because ReleaseRope clears it. A re-throw while
	/// connected therefore uses defaultDistance, since ReleaseRope restores it.
	/// </summary>
	void ConnectRopeToObject(GameObject targetObject)
	{
		
		if(targetObject == null) return;
		
		if(currentTargetName.Length > 0) {
			previousTargetName = currentTargetName;
		}
		
		if(isRopeConnected) {
			ReleaseRope();
		}
		
		currentTargetName = targetObject.name;
		
		Connect(targetObject.transform.position, maxDistance);
		
		float dist = Vector3.Distance(transform.position, targetObject.transform.position);
		
		// Distance sets the reported class: under 6 is short, under 12 is medium, else long. For
		// example, 7 is medium.
		if(dist < 6.0f) {
			SendMessage("Rope", "RopeConnectedShort");
		} else if(dist < 12.0f) {
			SendMessage("Rope", "RopeConnectedMedium");
		} else {
			SendMessage("Rope", "RopeConnectedLong");
		}
		
		SendMessage("Rope", "RopeThrownTo", new object[] { name, targetObject.name } );
		SendMessage(targetObject.transform.name, "RopeThrownTo", new object[] { name } );
		
		SendMessage( name, "RopeConnectionSourceDidConnect", targetObject.name);
		
		BlackBoard.Write(name, "RopeConnectionTarget", targetObject.name);
		
		// Attach to anything with a rigidbody component, otherwise disable physics
		if(targetObject.rigidbody != null) {
			connectionTargetJoint.connectedBody = targetObject.rigidbody;
			connectionTarget.rigidbody.isKinematic = false;
		} else {
			connectionTargetJoint.connectedBody = null;
			connectionTarget.rigidbody.isKinematic = true;
		}
		
	}
	
	private void ChangeRopeLength_cb(Subscription sub)
	{
		// data[0] is the amount to add to the rope length.
		float amount = sub.data[0].Read<float>();
		ChangeLength(amount, true);
	}
	
	/// <summary>
	/// Only positive amounts change anything. The new length is clamped to the absolute bounds: 8
	/// plus 3 gives 11, which is clamped to 10. The Enlengthen call that follows then lifts the
	/// joint to at least that length.
	/// </summary>
	public void ChangeLength(float amount, bool clampLength)
	{
		// Decreasing is not possible
		if(amount > 0) {

			maxDistance += amount;
			maxDistance = Mathf.Clamp(maxDistance, absoluteMinDistance, absoluteMaxDistance);
		
			Enlengthen(true);
		
		}
		
	}
	
	public void Shorten(bool clampLength)
	{
	
		float speed = maxRollInSpeed * Time.deltaTime;
		
				// Lowers the joint by one frame step. The floor is maxDistance when clamped, else
				// 0, and the ceiling is 1000.
				connectionSourceJoint.maxDistance = Mathf.Clamp(
			
			connectionSourceJoint.maxDistance - speed, 
			clampLength ? maxDistance : 0.0f, 
			1000.0f);
		
	}
	
	public void Enlengthen(bool clampLength)
	{
		float speed = maxRollInSpeed * Time.deltaTime;
		
			
			// Raises the joint by one frame step. The clamp floor still lifts it straight to
			// maxDistance if it was shorter.
			connectionSourceJoint.maxDistance = Mathf.Clamp(
			
				connectionSourceJoint.maxDistance + speed, 
				clampLength ? maxDistance : 0.0f, 
				1000.0f);
	}
	
	/// <summary>
	/// The parameter overwrites the field of the same name. The joint starts at the larger of the
	/// current gap and the requested length, so attaching never snaps the body in, and Update then
	/// reels down at maxRollInSpeed. Example: a gap of 9 with length 8 starts the joint at 9 and
	/// loses 0.1 per frame at 60 frames per second.
	/// </summary>
	public void Connect(Vector3 position, float maxDistance)
	{
		isRopeConnected = true;

		this.maxDistance = maxDistance;
		
		connectionTarget.position = position;
		
		UpdateStats();
		
		connectionSourceJoint.maxDistance = Mathf.Max(SourceToTargetMagnitude, maxDistance);
		
	}

	void OnDrawGizmos() 
	{
		if(drawRangeDebugger) {
			
				Gizmos.color = Color.red;
				
				// Needs an object named FollowCamera and a RopeControlTouchMaxDistance value on
				// the Player board.
				Camera playerCamera = GameObject.Find("FollowCamera").camera;
				float maxAbsoluteDistance = BlackBoard.Read<float>("Player", "RopeControlTouchMaxDistance"); // NOTICE: this means that the debugger will always use the current scaled value!
				
				Vector3 currentPreferredPosition = BlackBoard.Read<Vector3>("Debug", "NearestConnectablePositionLatest");
				
				List<ConnectionCandidate> candidates = GetAllOnScreenConnectablesInRangeOf(playerCamera, currentPreferredPosition, maxAbsoluteDistance, true);
				
				// z is flattened only after the query, so it affects just the drawn circle.
				currentPreferredPosition.z = 0;
				
				Gizmos.DrawWireSphere(currentPreferredPosition, maxAbsoluteDistance);
				
				// Candidates are sorted and the colour turns red after the first one drawn, so
				// only the nearest on-screen candidate is yellow.
				Gizmos.color = Color.yellow;
				
				foreach(ConnectionCandidate cc in candidates)
				{
					if(cc.objectName != this.name)
					{
						Vector3 position = BlackBoard.Read<Vector3>(cc.objectName, "Position");
						
						Gizmos.DrawWireSphere(position, 1.0f);
						
						Gizmos.color = Color.red;
					}
				}
		}

		Gizmos.color = Color.red;
	}
}
