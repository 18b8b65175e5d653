/*
 * Once at startup, throws this object's rope at the blackboard position of the object named by
 * target.
 */
using UnityEngine;

[AddComponentMenu ("PlayfieldComponents/Rope/ThrowRopeToTarget")]
public class ThrowRopeToTarget : PlayfieldComponent
{
	public string target;

	void Start ()
	{
		base.Start ();
		Vector2 position = BlackBoard.Read<Vector3> (target, "Position");
		SendMessage (name, "ThrowRopeTo", position);
	}
}
