/*
 * Each frame tilts this object about z toward the direction between two BlackBoard positions. The
 * tilt is kept within angleLimit and changes by at most maxAngleDelta per frame.
 */
using UnityEngine;

public class SetRotationFromDirection : PlayfieldComponent
{
	public Vector3 axis;
	public string from = string.Empty;
	public string to = string.Empty;
	public float angleLimit = 20.0f;
	public float maxAngleDelta = 100.0f;
	float angle;
	Vector3 originalEulers;
	Vector3 direction;
	float previousAngle = 0.0f;

	void Start () 
	{
		base.Start();
		originalEulers = transform.eulerAngles;
	}

	void Update () 
	{
		Vector3 fromPosition = BlackBoard.Read<Vector3>(from, "Position");
		Vector3 toPosition = BlackBoard.Read<Vector3>(to, "Position");

		direction = toPosition-fromPosition;
		// A direction perpendicular to axis gives 0; one 60 degrees from axis gives 30.
		angle = -(Vector3.Angle(axis, direction) - 90.0f);
		angle = Mathf.Clamp(angle, -angleLimit, angleLimit);

		//Limit Speed
		if(angle - previousAngle > maxAngleDelta)
		{
			angle = previousAngle + maxAngleDelta;
		}
		else if(angle - previousAngle < -maxAngleDelta)
		{
			angle = previousAngle - maxAngleDelta;
		}

		// Adding to the starting eulers stops the tilt from accumulating.
		transform.eulerAngles = originalEulers + new Vector3(0,0,angle);

		previousAngle = angle;
	}
}
