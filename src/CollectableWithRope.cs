using UnityEngine;

/// <summary>
/// Example code, collectable object which releases a rope to be swung back onto the playfield.
/// </summary>
[AddComponentMenu("PlayfieldComponents/Collectables/CollectableWithRope")]
public class CollectableWithRope : PlayfieldComponent {

	private bool isConnected;

	// Use this for initialization
	void Start () {
		
		base.Start();
		Subscribe(name, "WasCollected", Collected );
	}
	void Collected(Subscription sub){
		string collectorName = sub.data[0].Read<string>();
		Vector2 playerPos = BlackBoard.Read<Vector3>("Player", "Position");
		
		// isConnected makes sure the rope is released only once.
		if (!isConnected){
			Vector3 curPos = transform.position;
			// Resetting z to 0 undoes the -1000 applied on collection, bringing it back onto the
			// playfield.
			curPos.z = 0;
			transform.position = curPos;
			rigidbody.useGravity = true;
			rigidbody.isKinematic = false;
			SendMessage(this.name, "ThrowRopeToObject", collectorName);
			isConnected = true;
		}
	}
}
