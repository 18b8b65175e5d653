/*
 * An enemy that throws its rope at the player once the player comes within range, and reels it in
 * while it is connected. When the rope is released it dies: it drops and shrinks until it is small
 * enough, then reports Died and deactivates.
 */
using UnityEngine;

[AddComponentMenu("PlayfieldComponents/Enemies/ParasiteEnemy")]
[RequireComponent (typeof (Rope))]
public class ParasiteEnemy : PlayfieldComponent {

	public float range = 10.0f;
	string connectedTo = string.Empty;
	bool isAlive = true;
	
	void Start() {
		base.Start();
		Subscribe (name, "RopeConnectionSourceDidConnect", ConnectRope);
		Subscribe (name, "RopeConnectionSourceDidRelease", ReleaseRope);
	}
	
	void Update () {
		if(!isAlive)
		{
			// Falls at a constant 9.81 units per second. The shrinking is per frame, so from scale
			// 1 it takes about 114 frames to go below 0.1.
			transform.position += Vector3.down * 9.81f * Time.deltaTime;
			transform.localScale *= 0.98f;
			if(transform.localScale.x < 0.1f)
			{
				SendMessage(name, "Died");
				gameObject.SetActiveRecursively(false);
			}
			return;
		}

		if(connectedTo == string.Empty)
		{
			Vector3 playerPosition = BlackBoard.Read<Vector3>("Player", "Position");
			// A zero player position is treated as no player, so nothing is thrown.
			if(playerPosition == Vector3.zero)
				return;
			
			float activationDistance = Vector3.Distance(ourTransform.position, playerPosition);
			
			if(activationDistance < range)
			{
				SendMessage(name, "ThrowRopeTo", (Vector2)playerPosition);			
			} 
		} else {
			SendMessage(name, "RollInRope");
		}
	}
	
	void ConnectRope(Subscription subscription)
	{
		connectedTo = subscription.data[0].Read<string>();
		rigidbody.useGravity = true;
	}

	void ReleaseRope(Subscription subscription)
	{
		connectedTo = string.Empty;
		isAlive = false;
	}
}
