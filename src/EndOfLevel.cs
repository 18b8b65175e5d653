using UnityEngine;

/// <summary>
/// The sphere collider is needed as the trigger for OnTriggerEnter.
/// </summary>
[RequireComponent(typeof(SphereCollider))]
public class EndOfLevel : PlayfieldComponent {
	/// <summary>
	/// Only the player entering the trigger sends the message.
	/// </summary>
	void OnTriggerEnter(Collider hit) {
		if (hit.gameObject.CompareTag("Player"))
			SendMessage("Player", "DidReachEndOfLevel");
	}
}
