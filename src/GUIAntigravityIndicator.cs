/*
 * Swaps between two child markers each frame, according to the player's AntigravityActive flag on
 * the blackboard. A marker is hidden by moving it 1000 units up rather than by deactivating it.
 */
using UnityEngine;

public class GUIAntigravityIndicator : GameScript {

	Transform antigravityActive;
	Transform antigravityInactive;

	void Start()
	{
		base.Start();
		foreach(Transform t in transform)
		{
			// "inactive" is checked first because it also contains "active".
			if(t.name.Contains("inactive"))
			{
				antigravityInactive = t;
			}
			else if(t.name.Contains("active"))
			{
				antigravityActive = t;
			}
		}
		
		antigravityActive.localPosition = new Vector3(0,1000,0);
		antigravityInactive.localPosition = new Vector3(0,1000,0);
	}
	
	void Update()
	{
		bool active = BlackBoard.Read<bool>("Player", "AntigravityActive");
		if(active)
		{
			antigravityActive.localPosition = new Vector3(0,0,0);
			antigravityInactive.localPosition = new Vector3(0,1000,0);
		}
		else
		{
			antigravityActive.localPosition = new Vector3(0,1000,0);
			antigravityInactive.localPosition = new Vector3(0,0,0);
		}
	}
	
}
