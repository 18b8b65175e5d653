/*
 * When a rope other than its own hits this object, it tells the rope's owner to release and
 * reports the collision with this object's name and position.
 */
using UnityEngine;

[AddComponentMenu("PlayfieldComponents/Rope/ReleaseRopeOnCollision")]
public class ReleaseRopeOnCollision : PlayfieldComponent {

	int lastReleaseMessageFrame = 0;

	void Start()
	{
		base.Start();
		Subscribe (name, "RopeDidHit", DidHitRope);
	}
	
	void DidHitRope(Subscription subscription)
	{
		string hitName = subscription.data[0].Read<string>();
		if(name == hitName)
			return;
		
		// At least two frames must pass between releases: after a release at frame 100, a hit at
		// 101 is ignored and one at 102 is sent.
		if(Time.frameCount > lastReleaseMessageFrame + 1)
		{
			SendMessage(hitName, "ReleaseRope");
			SendMessage(hitName, "RopeDidReleaseOnCollision", name, transform.position);
			lastReleaseMessageFrame = Time.frameCount;
		}
	}
}
