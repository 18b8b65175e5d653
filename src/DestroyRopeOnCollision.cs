/*
 * Listens for this object's rope-hit message and, unless the object hit is itself, sends
 * DestroyRope to the object it hit.
 */
using UnityEngine;

[AddComponentMenu("PlayfieldComponents/Rope/DestroyRopeOnCollision")]
public class DestroyRopeOnCollision : PlayfieldComponent
{
    void Start()
	{
		base.Start();
		Subscribe(name, "RopeDidHit", DidHitRope);
	}
	
	private void DidHitRope(Subscription subscription)
	{
		string collidedName = subscription.data[0].Read<string>();
		if(name == collidedName)
		{
			return;
		}
		
		SendMessage(collidedName, "DestroyRope"); 
	}
}
