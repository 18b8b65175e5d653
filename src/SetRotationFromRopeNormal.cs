/*
 * Each frame eases the rotation 30% toward forward-facing, with up along the blackboard
 * RopeNormal.
 */
using UnityEngine;

public class SetRotationFromRopeNormal : PlayfieldComponent
{
	void Update ()
	{
		Vector3 axis = BlackBoard.Read<Vector3> (name, "RopeNormal");

		ourTransform.rotation = Quaternion.Slerp (ourTransform.rotation, Quaternion.LookRotation (Vector3.forward, axis), 0.3f);
	}
}
