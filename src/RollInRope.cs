/*
 * Once "RopeThrownTo" arrives for this object's name, it sends "RollInRope" to the rope owner
 * every frame until "RopeDidRelease" arrives.
 */
using UnityEngine;

[AddComponentMenu("PlayfieldComponents/Rope/RollInRope")]
public class RollInRope : PlayfieldComponent {
	private bool isConnected = false;
	private string ropeOwner;
	
	// Use this for initialization
	void Start () {
		base.Start();
		
		Subscribe(name, "RopeThrownTo", RopeHit);
		Subscribe(name, "RopeDidRelease", ReleaseRope);
	}
	
	void Update() {
		if(!isConnected) return;
		
		SendMessage(ropeOwner, "RollInRope");
	}
	
	void RopeHit(Subscription subscription) {
		// The first data entry is the owner's name, which Update uses as the message target.
		ropeOwner = subscription.data[0].Read<string>();
		
		isConnected = true;
	}
	
	void ReleaseRope() {
		isConnected = false;
	}
}
