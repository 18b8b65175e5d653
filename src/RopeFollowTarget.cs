/*
 * Releases this object's rope when the object it follows dies. FollowTarget stores the target's
 * name and subscribes to that target's Died event. RopeDidRelease clears the following flag.
 * TargetDied sends ReleaseRope only while following, and only for the current target.
 */
using UnityEngine;

public class RopeFollowTarget : PlayfieldComponent
{
	bool isFollowingTarget = false;
	string targetName;
	Subscription targetDied;

	void Start()
	{
		base.Start();

		Subscribe("Rope", "FollowTarget", FollowTarget);
		Subscribe("Rope", "RopeDidRelease", Release);
	}

	void Release()
	{
		isFollowingTarget = false;
	}

	void FollowTarget(Subscription subscription)
	{
		isFollowingTarget = true;
		targetName = subscription.data[0].Read<string> ();
		// Each follow drops the previous target's Died subscription.
		Unsubscribe (targetDied);
		targetDied = Subscribe (targetName, "Died", TargetDied);
	}

	void TargetDied(Subscription subscription)
	{
		if (isFollowingTarget && subscription.domain == targetName)
		{
			isFollowingTarget = false;
			SendMessage (name, "ReleaseRope");
		}
	}
}
