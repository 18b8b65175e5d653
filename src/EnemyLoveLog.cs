/*
 * Makes a log throw its rope at the nearest thing in range on a repeating timer, every two seconds
 * by default and every eight once it has hooked the player. The first throw happens in Start
 * whether or not the log is visible; later throws need it on screen and are skipped while the
 * player's rope is attached to this log.
 */
using UnityEngine;

[RequireComponent(typeof(Rope))]
[AddComponentMenu("PlayfieldComponents/Enemies/EnemyLoveLog")]
public class EnemyLoveLog : PlayfieldComponent {
	
	// privates
	private Timer connectionTimer;
	private bool isConnectedToPlayer;
	private bool isPlayerConnectedToUs;
	private bool isFirstConnection = true;
	
	//public
	public float ropeRange = 6.0f;
	
	// Use this for initialization
	void Start() 
	{
		base.Start();
		connectionTimer = Timer.Add(2.0f, ThrowRope, true);
		Subscribe(name, "RopeConnectionSourceDidConnect", RopeConnectionSourceDidConnect);
		Subscribe("Player", "RopeConnectionSourceDidConnect", PlayerConnected);
		ThrowRope();
		isFirstConnection = false;
	}
	
	private void ThrowRope()
	{
		if(isPlayerConnectedToUs)
		{
			return;
		}
		
		if(!MiscUtils.IsOnScreen(ourTransform.position) && !isFirstConnection) 
		{ 
			return;
		}
		
		// The aim offset points at the player, and once the log is hooked to the player it is
		// flipped to point away; the Vector2 conversion drops z.
		Vector2	ropeAimModifier = BlackBoard.Read<Vector3>("Player", "Position") - ourTransform.position;
		if(isConnectedToPlayer)
		{
			ropeAimModifier *= -1;
		}
		SendMessage(name, "ThrowRopeToNearestInRange", new object[]{ropeRange, ropeAimModifier});
	}
	
	private void RopeConnectionSourceDidConnect(Subscription subscription)
	{
		string source = subscription.data[0].Read<string>();
		if(source != "Player")
		{
			if(isConnectedToPlayer)
			{
				// Returns to the two-second cadence three seconds after the player is no longer
				// the connection.
				Timer.Add(3.0f, ResetDelay);
			}
			isConnectedToPlayer = false;
			return;
		}
		
		isConnectedToPlayer = true;
		ourTransform.parent = null;
		connectionTimer.Reset();
		connectionTimer.delay = 8.0f;
	}
	
	private void ResetDelay()
	{
		connectionTimer.Reset();
		connectionTimer.delay = 2.0f;
	}
	
	private void PlayerConnected(Subscription subscription)
	{
		string playerConnectedTo = subscription.data[0].Read<string>();
		if(playerConnectedTo != name)
		{
			isPlayerConnectedToUs = false;
		}
		else
		{
			isPlayerConnectedToUs = true;
		}
	}
}
