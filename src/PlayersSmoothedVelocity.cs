using UnityEngine;

public class PlayersSmoothedVelocity : PlayfieldComponent
{
	float v;
	float x;

	void Start () {
		base.Start();
	}

	void Update ()
	{
		Vector3 position = BlackBoard.Read<Vector3>("Player", "Position") ;
		Vector3 velocity = BlackBoard.Read<Vector3>("Player", "Velocity");

		// Smoothed over about 2 s, then clamped so the trailing offset stays within 3 units.
		x = Mathf.SmoothDamp(x, velocity.x, ref v, 2f);
		x = Mathf.Clamp(x, -3f, 3f);
		position += new Vector3(-x, -3f, 0f);
		transform.position = position;
	}
}
