using UnityEngine;

/// <summary>
/// The sphere collider is needed as the trigger for OnTriggerEnter.
/// </summary>
[RequireComponent(typeof(SphereCollider))]
public class EndOfLevel : PlayfieldComponent {
	/// <summary>
	/// Any collider entering the trigger sends the message, not only the player's.
	/// </summary>
	void OnTriggerEnter(Collider hit) {
        SendMessage("Player", "DidReachEndOfLevel");
	}
}
