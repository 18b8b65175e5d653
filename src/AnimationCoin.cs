/*
 * Turns the first child a quarter turn about Y in repeated bursts, driven by a repeating Timer.
 * Each tick advances the angle until it reaches 90 degrees, then the angle resets and the next
 * burst waits two seconds.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationCoin : GameScript 
{
	float velocity = 0.0f;
	float rotation = 0.0f;
	float speed = 120.0f;
	const float DEG2RAD = 0.0174532925f;
	Timer timedUpdateTimer;
	Transform ourTransform;
	Quaternion quaternion;
	float rad;

	void Start () 
	{
		base.Start();
		ourTransform = this.transform.GetChild(0);

		quaternion = ourTransform.rotation;

		// Staggers each coin's first burst by position. The result lies between -2 and 2, e.g.
		// x=3, y=1 gives (20 % 100) / 50 = 0.4.
		float offset = (((ourTransform.position.x - ourTransform.position.y)*10.0f) % 100.0f)/50.0f;

		timedUpdateTimer = Timer.Add(offset + 2.0f, TimedUpdate, true);
	}

	void TimedUpdate()
	{
		timedUpdateTimer.delay = 0;
		
		// Snapping to exactly 90 lets the equality check below fire.
		rotation = rotation >= 89 ? 90 : rotation += Time.deltaTime*speed;
		rad = rotation * DEG2RAD;
		quaternion.y = Mathf.Sin (rad);
		quaternion.w = Mathf.Cos (rad);
		ourTransform.rotation = quaternion;

		if(rotation == 90.0f)
		{
			rotation = 0;
			timedUpdateTimer.delay = 2.0f;

			// Stops the timer once the coin is over 5 units below the camera.
			if(ourTransform.position.y < BlackBoard.Read<Vector3>("Camera", "Position").y-5.0f)
			{
				timedUpdateTimer.Remove();
			}
		}
	}
}
