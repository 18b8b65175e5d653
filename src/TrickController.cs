using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TrickController : PlayfieldComponent {
	public enum TrickPartial {
		Undefined,
		ClockwiseOrbit,
		CounterClockOrbit,
		RopeContact,
		RopeContactSafe,
		RopeContactEnemy,
		RopeRelease,
		Freefall,
	}
	
	public struct PartialDefinition {
		public TrickPartial type;
		public float magnitude;
		public float timestamp;
		
		public PartialDefinition(TrickPartial p, float mag, float ts) {
			type = p;
			magnitude = mag;
			timestamp = ts;
		}
	}
	
	public struct TrickDefinition {
		public string name;
		public TrickPartial[] requiredPartials;
		
		public TrickDefinition(string tmp) {
			name = string.Empty;
			requiredPartials = null;
		}
	}
	
	public GameObject indicatorPrefab;
	public float freefallLimit = 15.0f;
	
	private Queue<PartialDefinition> moveQueue;
	private PartialDefinition currentPartial;
	
	private string connectedObject = string.Empty;
	private bool isRoped = false;
	
	/// <summary>
	/// Infinity marks that no swing direction has been sampled yet since the last rope hit; Update
	/// fills it on its first roped frame.
	/// </summary>
	private float orbitDirection = Mathf.Infinity;	
	private float initialOrbitAngle;
	private float previousAngle;
	private float initialDot;
	private float totalAngle;
	
	/// <summary>
	/// Infinity means no release has happened yet, so the first rope hit never reports a freefall.
	/// </summary>
	private float releaseHeight = Mathf.Infinity;

	/// <summary>
	/// Returns the angle in degrees between "up" and the direction to the anchor, signed by which
	/// side of the anchor the character is on, so it ranges from -180 to 180.
	/// </summary>
	private float OrbitAngle(Vector3 orbitalPos, Vector3 centralPos) {
		float angle = Vector3.Angle(centralPos - orbitalPos, Vector3.up);
		float dot = Vector3.Dot((centralPos - orbitalPos).normalized, Vector3.left);
		return angle * Mathf.Sign(dot);		
	}
	
	[SubscriptionDocumentation("", "Detects rope connection", "", "RopeConnectionSourceDidConnect")]
	[SubscriptionDocumentation("", "Detects rope disconnection", "", "RopeDidRelease")]
	void Start() {
		base.Start();
		
		moveQueue = new Queue<PartialDefinition>();
		Subscribe(name, "RopeConnectionSourceDidConnect", RopeHit);
		Subscribe(name, "RopeDidRelease", RopeRelease);
	}
	
	/// <summary>
	/// Executes a trick, if the data stored is sufficient to be matched with a trick
	/// </summary>
	[MessageDocumentation("", "Sent when the attached character executes a predefined trick", "Player", "DidExecuteTrick", new string[] { "<string> trick name (human readable)", "<float> trick magnitude (trick-specific)", "<Vector3> player character position when the trick was done" })]
	void CommitPartial(PartialDefinition part) {		
		string trickToProduce = string.Empty;
		
		switch(part.type) {
		case TrickPartial.ClockwiseOrbit:
			// A swing has to cover more than 120 degrees before it counts as an orbit; shorter
			// swings are dropped silently.
			if(part.magnitude > 120.0f)
				trickToProduce = "Orbit";
			break;
		case TrickPartial.CounterClockOrbit:
			if(part.magnitude > 120.0f)
				trickToProduce = "Reverse Orbit";
			break;
		case TrickPartial.Freefall:
			trickToProduce = "Freefall";
			break;
		}		
		if(trickToProduce.Length > 0) {
			SendMessage("Player", "DidExecuteTrick", trickToProduce, part.magnitude, ourTransform.position);
		}
	}
	
	
	/// <summary>
	/// Responds to the rope hitting some object
	/// </summary>
	/// <param name='sub'>
	/// Sub containing string of the object name that was hit
	/// </param>
	void RopeHit(Subscription sub) {		
		string targetObject = sub.data[0].Read<string>();
		Vector3 objPosition = BlackBoard.Read<Vector3>(targetObject, "Position");
		
		initialOrbitAngle = OrbitAngle(ourTransform.position, objPosition);
	
		//determine if we're in a delayed fall from rope removal
		float curHeight = ourTransform.position.y;
		// Only drops of more than freefallLimit below the last release height count, e.g. released
		// at y=40 and hooked at y=20 gives a 20 unit freefall.
		if(releaseHeight - curHeight > freefallLimit && releaseHeight != Mathf.Infinity) {
			CommitPartial(new PartialDefinition(TrickPartial.Freefall, releaseHeight - curHeight, Time.time));
		}
		
		connectedObject = targetObject;
		isRoped = true;
		
		// Resetting direction and total makes Update re-sample the swing direction from this
		// hook's starting angle.
		orbitDirection = Mathf.Infinity;
		totalAngle = 0.0f;
	}
	
	
	/// <summary>
	/// Responds to the rope being released
	/// </summary>
	void RopeRelease(Subscription sub) {
		// A swing still under way when the rope lets go is finished here.
		CommitPartial(new PartialDefinition(orbitDirection > 0.0f ? TrickPartial.ClockwiseOrbit : TrickPartial.CounterClockOrbit, totalAngle, Time.time));
		totalAngle = 0.0f;
		isRoped = false;
		connectedObject = string.Empty;
		
		// Kept after release so the next rope hit can measure how far the character fell in
		// between.
		releaseHeight = ourTransform.position.y;
	}
	
	
	/// <summary>
	/// Tracks orbit as character moves around a swing
	/// </summary>
	void Update() {
		// we need to be actively roped to track any of this
		if(isRoped) {
			// variables to cache
			Vector3 targetPosition = BlackBoard.Read<Vector3>(connectedObject, "Position");
			float activeOrbitAngle = OrbitAngle(ourTransform.position, targetPosition);
			
			// determine type of orbit by angling
			if(orbitDirection == Mathf.Infinity) {
				// The first roped frame only fixes the direction relative to the angle at hook
				// time; no angle is accumulated yet.
				orbitDirection = Mathf.Sign(initialOrbitAngle - activeOrbitAngle);
				
				previousAngle = activeOrbitAngle;
				return;
			} else {
				float curDirection = Mathf.Sign(previousAngle - activeOrbitAngle);
				float frameDelta = activeOrbitAngle - previousAngle;
				
				// check if current move is new
				if(curDirection != orbitDirection) {
					// is the character actually moving somewhat significantly?
					if(Mathf.Abs(frameDelta) > 5.0f) {
						initialOrbitAngle = activeOrbitAngle;
						
						// commit previous move, start new
						TrickPartial p = orbitDirection > 0.0f ? TrickPartial.ClockwiseOrbit : TrickPartial.CounterClockOrbit;
						CommitPartial(new PartialDefinition(p, totalAngle, Time.time));
						totalAngle = 0.0f;
					} else {						
						orbitDirection = curDirection;
						return;
					}
				}
				
				// we're still on a move
				totalAngle += Mathf.Abs(frameDelta);
				
				orbitDirection = curDirection;
				previousAngle = activeOrbitAngle;
			}
		}
	}
}
