/*
 * Holds a camera field; Start only runs base setup, and gizmo drawing draws nothing.
 */
using UnityEngine;

public class RopeRangeIndicator : GameScript
{
	public Camera displayCamera;
	public void Start ()
	{
		base.Start ();
	}

	void OnDrawGizmos ()
	{
	}
}
