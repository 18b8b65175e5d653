/*
 * Releases its bees one at a time toward the target named in the RopeThrownTo message, and calls
 * them all back three seconds after the rope is released unless a rope is connected again by then.
 * Bee names are cached one frame after start, and SendBee reschedules itself every second while
 * the rope stays attached.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("PlayfieldComponents/Enemies/EnemyBeehive")]
[RequireComponent(typeof(SphereCollider))]
public class EnemyBeehive : PlayfieldComponent {
	public Transform[] bees;
	private string[] beeNames;
	private string target;
	private bool ropeConnected;
	private int sendBeeIndex;
	private static float sendBeesDelay = 0;

	#region Monobehaviour
	IEnumerator Start()
	{
		base.Start();

		Subscribe(name, "RopeThrownTo", RopeThrownTo);
		Subscribe(name, "RopeDidRelease", RopeDidRelease);
		yield return 0;
		beeNames = new string[bees.Length];
		for(int i = 0; i < beeNames.Length; i++)
		{
			beeNames[i] = bees[i].name; 
			
		}
	}
	#endregion
	#region Message handlers
	private void RopeThrownTo(Subscription subscription)
	{
		target = subscription.data[0].Read<string>();
		ropeConnected = true;
		sendBeeIndex = 0;
		Timer.Add(sendBeesDelay, SendBee);
	}
	
	private void RopeDidRelease()
	{
		ropeConnected = false;
		Timer.Add(3.0f, CallBeesBack);
	}
	#endregion
	
	private void SendBee()
	{
		if(ropeConnected == true)
		{
			sendBeeIndex = Mathf.Clamp(sendBeeIndex, 0, bees.Length-1);
			// With three bees, messages go to indices 0, 1 and 2 at 0, 1 and 2 seconds; index 3
			// ends the chain.
			SendMessage(beeNames[sendBeeIndex++], "BeehiveDidReleaseBees", new object[]{target});
			
			if(sendBeeIndex < bees.Length)
			{			
				Timer.Add(1.0f, SendBee);
			}
		}
		else
		{
			sendBeeIndex = 0;
		}
	}

	
	private void CallBeesBack()
	{
		if(ropeConnected == true)
		{
			return;
		}
		
		foreach(string beeName in beeNames)
		{
			SendMessage(beeName, "BeehiveDidCallBeesBack", new object[]{target});
		}
	}

}
