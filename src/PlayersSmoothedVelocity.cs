/*
 * Each frame places this object 3 units below the player, shifted horizontally against the
 * player's smoothed x velocity.
 */
using UnityEngine;

public class PlayersSmoothedVelocity : PlayfieldComponent
{
	float smoothingVelocity;
	float smoothedVelocityX;

	void Start () {
		base.Start();
	}

	void Update ()
	{
		Vector3 position = BlackBoard.Read<Vector3>("Player", "Position") ;
		Vector3 velocity = BlackBoard.Read<Vector3>("Player", "Velocity");

		smoothedVelocityX = Mathf.SmoothDamp(smoothedVelocityX, velocity.x, ref smoothingVelocity, 2f);
		// Caps the horizontal shift at 3 units either side.
		smoothedVelocityX = Mathf.Clamp(smoothedVelocityX, -3f, 3f);
		position += new Vector3(-smoothedVelocityX, -3f, 0f);
		transform.position = position;
	}
}
