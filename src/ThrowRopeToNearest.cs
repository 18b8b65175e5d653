using UnityEngine;

[AddComponentMenu ("PlayfieldComponents/Rope/ThrowRopeToNearest")]
public class ThrowRopeToNearest : PlayfieldComponent
{
	float previousVelocity;

	void Start ()
	{
		base.Start ();
		previousVelocity = rigidbody.velocity.magnitude;
	}

	/// <summary>
	/// Scans every board that is ropable each frame and rethrows to the nearest; there is no range limit.
	/// </summary>
	void Update ()
	{
		string[] ropables = BlackBoard.GetAllBoardsContaining ("IsRopable");
		Vector3 myPosition = ourTransform.position;

		string nearestTarget = string.Empty;
		float shortestDistance = float.MaxValue;

		foreach(string current in ropables)
		{
			if (current == name || !BlackBoard.Read<bool> (current, "IsRopable"))
			{
				continue; // ignore attempts to rope itself or what is not ropable
			}

			// find the nearest object
			float currentDistance = Vector3.Distance (myPosition, BlackBoard.Read<Vector3> (current, "Position"));
			if (currentDistance < shortestDistance)
			{
				shortestDistance = currentDistance;
				nearestTarget = current;
			}
		}

		// An empty name means only this object, or nothing, is ropable.
		if (nearestTarget != string.Empty)
		{
			SendMessage (name, "ThrowRopeTo", (Vector2)BlackBoard.Read<Vector3> (nearestTarget, "Position"));
		}
	}
}
