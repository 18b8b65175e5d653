/*
 * Each frame finds the nearest object listed in selection that is within range, skipping this
 * object. It then sends ThrowRopeTo with that object's blackboard position; nothing is sent when
 * no entry qualifies.
 */
using UnityEngine;

[RequireComponent (typeof (Rope))]
[AddComponentMenu ("PlayfieldComponents/Rope/ThrowRopeToNearestFromSelection")]
public class ThrowRopeToNearestFromSelection : PlayfieldComponent
{
	public float range;
	public string[] selection;
	float previousVelocity;

	string nearestName;

	void Start ()
	{
		base.Start ();
		previousVelocity = rigidbody.velocity.magnitude;
	}

	void Update ()
	{
		Vector3 myPosition = ourTransform.position;

		// Reset every frame so a target found earlier does not trigger a throw after it leaves
		// range.
		nearestName = string.Empty;
		float smallestDistance = float.MaxValue;
		foreach (string current in selection)
		{
			// ignore attempts to rope itself
			if (current == name)
			{
				continue;
			}

			Vector3 otherPosition = BlackBoard.Read<Vector3>(current, "Position");
			float currentDistance = Vector3.Distance (myPosition, otherPosition);

			// find the nearest object
			if (currentDistance < smallestDistance && currentDistance <= range)
			{
				smallestDistance = currentDistance;
				nearestName = current;
			}
		}

		if (nearestName != string.Empty)
		{
			SendMessage (name, "ThrowRopeTo", (Vector2)BlackBoard.Read<Vector3> (nearestName, "Position"));
		}
	}
}
