/*
 * Briefly draws a mesh along a rope throw that missed. On each "RopeDidMiss" from "Rope", it
 * stretches and aims the mesh along the throw, shows it, then hides it 0.1 seconds later.
 */
using UnityEngine;

public class MissedRope : PlayfieldComponent {
	// Use this for initialization
	void Start () {
		base.Start();
		Subscribe("Rope", "RopeDidMiss", Show);
	}
	
	void Show(Subscription subscription) {
		Vector2 pos = subscription.data[0].Read<Vector2>();
		Vector2 endPos = subscription.data[1].Read<Vector2>();
		// The mesh is centred halfway along endPos, taken as an offset from pos. For example, pos
		// (0,0) and endPos (4,0) give position (2,0) and z-scale 4. LookRotation turns that
		// z-scale along the offset.
		transform.position = pos + endPos / 2;
		
		Vector3 newscale = transform.localScale;
		newscale.z = endPos.magnitude;
		transform.localScale = newscale;
		
		transform.rotation = Quaternion.LookRotation(endPos);
		GetComponent<MeshRenderer>().enabled = true;
		
		Timer.Add(0.1f, Hide);
	}
	
	void Hide() {
		GetComponent<MeshRenderer>().enabled = false;
	}
}
