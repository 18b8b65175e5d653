/*
 * Runs a roped enemy through a four-state cycle. A rope hit in Normal starts Transforming, where
 * it rises and pulses. When upTimer runs out it becomes Transformed, jumps off-screen and presents
 * its DropList reward at its last position. After a delay the reward pulses in Recovering, and
 * then the enemy returns as Normal wherever the reward ended up. Update drives the cycle by
 * counting down upTimer and recoveryTimer, each parked at positive infinity while unused, since
 * subtracting frame time leaves infinity unchanged. Rope and death messages run a separate hit and
 * recovery flag path through Timer callbacks.
 */
using UnityEngine;

[AddComponentMenu("PlayfieldComponents/Enemies/BalloonEnemy")]
public class BalloonEnemy : PlayfieldComponent
{
	/// <summary>
	/// NextState advances by integer value, so the declaration order is the cycle order; Recovering
	/// wraps back to Normal explicitly.
	/// </summary>
	private enum BalloonEnemyState
	{
		Normal,
		Transforming,
		Transformed,
		Recovering
	}
		
	public GameObject stateChangeParticleFX;
	/// <summary>
	/// Reward object chosen by DropList on entering Transformed; it is pulsed in Recovering and, if
	/// set, used as the return position in Normal.
	/// </summary>
	private GameObject ropingCollectableInstance;
	
	/// Animation with (possible) sound control events in it.
	private Animation soundControlAnimation;
	
	/// Previous time used with afmination sound check callback.
	private float previousAnimationTime = float.PositiveInfinity;
	
	/// <summary>
	/// Set by RopeHit; while set, entering Transformed tells the connected rope to let go. Cleared
	/// by DisableHitState, or at once on rope release when recoverDelayOnRopeRelease is off.
	/// </summary>
	private bool isHit;
	private bool isRecovering;
	
	private float originalScale;

	public float upSpeed = 1.0f;

	public float upTime = 3.0f;
	private float upTimer = float.PositiveInfinity;
	
	public float recoveryTime = 2.0f;
	private float recoveryTimer = float.PositiveInfinity;
	
	public float transformPulseDuration = 4.5f;
	public float transformPulseCount = 3;
	
	public float recoveryPulseDuration = 1.0f;
	public float recoveryPulseCount = 2;
	public float recoveryPulseScaleMultiplier = 0.4f;
	
	/// <summary>
	/// Name of the rope that hit this enemy; empty means no rope, which both the Transformed branch
	/// and Die test through Length.
	/// </summary>
	private string connectedRope = string.Empty;
	
	private BalloonEnemyState state;
	
	public bool destroyOnRewardCollection = true;
	
	public bool recoverDelayOnRopeRelease = true;
	
	private Vector3 rewardSpawnPosition = Vector3.zero;
	private DropList	dropList;
	
	/// <summary>
	/// Turns the optional movement components on or off together; any that are absent are skipped.
	/// </summary>
	private void SetOtherMovementComponents(bool isEnabled)
	{
		PlayfieldComponent c = GetComponent<MoveAlongPath>();
		if (c != null) {c.enabled = isEnabled;}
		
		c = GetComponent<MoveTowardsPlayer>();
		if (c != null) {c.enabled = isEnabled;}
		
		c = GetComponent<PerimeterDefenceEnemy>();
		if (c != null) {c.enabled = isEnabled;}
	}
	
	/// <summary>
	/// Advances state one step and runs the entry actions of the state it lands on. Called by
	/// RopeHit from Normal and by Update whenever either timer drops below zero.
	/// </summary>
	private void NextState()
	{
		if (state == BalloonEnemyState.Recovering)
		{
			state = BalloonEnemyState.Normal;
		}
		else
		{
			state = (BalloonEnemyState)((int)state + 1);
		}
		
		switch(state)
		{
		case BalloonEnemyState.Normal:
			recoveryTimer = float.PositiveInfinity;
			
			if (ropingCollectableInstance != null)
			{
				iTween.Stop(ropingCollectableInstance);
				transform.position = ropingCollectableInstance.transform.position;
			}
			else
			{
				// With no reward it reappears where it transformed.
				transform.position = rewardSpawnPosition;
			}
			
			if (dropList != null)
			{
				dropList.ResetReward();
				
				if (stateChangeParticleFX != null)
				{
					Instantiate(stateChangeParticleFX, transform.position, Quaternion.identity);
				}
			}
			
			// Movement components come back on, as Transforming turned them off.
			SetOtherMovementComponents(true);
			
			// Ropable again, as before StartTransformPulse; SetLethality writes the flags.
			ourObject.isRopable = true;
			this.SendMessage(name, "SetLethality", true);
			break;
		case BalloonEnemyState.Transforming:
			// Starts the rise countdown that Update turns into Transformed; the pulse is scheduled
			// to begin transformPulseDuration seconds before the rise ends.
			upTimer = upTime;
			
			SetOtherMovementComponents(false);
			
			Timer.Add(upTime - transformPulseDuration, StartTransformPulse);
			
			this.SendMessage(name, "SetLethality", false);
			break;
		case BalloonEnemyState.Transformed:
			// Stops the pulse that StartTransformPulse started on the child, which would otherwise
			// loop on.
			iTween.Stop(transform.GetChild(0).gameObject);
			transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			if (stateChangeParticleFX != null)
			{
				Instantiate(stateChangeParticleFX, transform.position, Quaternion.identity);
			}
			
			upTimer = float.PositiveInfinity;
			// The reward waits recoveryTime minus recoveryPulseDuration before Recovering, which
			// then adds recoveryPulseDuration, so Transformed to Normal takes recoveryTime in all;
			// defaults 2 and 1 give 1 s plus 1 s.
			recoveryTimer = recoveryTime - recoveryPulseDuration;
			
			Vector3 lastStatePosition = transform.position;
			rewardSpawnPosition = lastStatePosition;
			// Parks the enemy far off-screen rather than disabling it, so Update keeps running the
			// timers; the position is saved first so Normal can return here when there is no
			// reward.
			transform.position = new Vector3(9000,9000,0);
			
			if (dropList != null)
			{
				ropingCollectableInstance = dropList.SelectRewardCollectable();
				dropList.PresentReward(lastStatePosition);
			}
			
			if (isHit && connectedRope.Length > 0)
			{
				this.SendMessage(connectedRope, "ReleaseRope");
			}

			break;
		case BalloonEnemyState.Recovering:
			// Pulse period is recoveryPulseDuration divided by recoveryPulseCount; defaults 1 and
			// 2 give two 0.5 s pulses before Normal stops the tween.
			recoveryTimer = recoveryPulseDuration;
			
			if (ropingCollectableInstance != null)
			{
				iTween.PunchScale(ropingCollectableInstance, iTween.Hash("amount", ourTransform.localScale * recoveryPulseScaleMultiplier
					, "time", (recoveryTimer/recoveryPulseCount)
					, "loopType", "loop"));
			}
			
			break;
		}
	}
	
	void StartTransformPulse()
	{
		// Timer calls this after a delay; Unity's overloaded bool test is false once this
		// component is destroyed, so a late call does nothing.
		if (!this) return;
		
		Transform childTransform = transform.GetChild(0);
		
		ourObject.isRopable = false;
		ourObject.UpdateBlackboardAttributes();
		
		// Period is the remaining upTimer split by transformPulseCount, for example 3 s left and 3
		// pulses gives 1 s per pulse; the amount uses recoveryPulseScaleMultiplier.
		iTween.PunchScale(childTransform.gameObject, iTween.Hash("amount", ourTransform.localScale * recoveryPulseScaleMultiplier
				, "time", (upTimer/transformPulseCount)
				, "loopType", "loop"));
	}
	
	// Use this for initialization
	void Start ()
	{
		base.Start();
		dropList = GetComponent<DropList>();
		
		soundControlAnimation = GetComponentInChildren<Animation>();
		// Starting at infinity makes the first frame's normalized time smaller, so it counts as a
		// restart.
		previousAnimationTime = float.PositiveInfinity;
		
		Subscribe(name, "RopeThrownTo", RopeHit);
		Subscribe(name, "RopeDidRelease", ReleaseRope);
		
		originalScale = ourTransform.localScale.x;
		state = BalloonEnemyState.Normal;
	}
	
	// Update is called once per frame
	void Update ()
	{
		bool didCallbackFire = false;
		// A clip length of zero skips restart detection, leaving didCallbackFire false.
		float currentAnimationTime = soundControlAnimation.clip.length;
		float normalizedCurrentAnimationTime = 0.0f;
		if (currentAnimationTime > 0.0f)
		{
			// Retrieve the current time of the animation and normalize it
			normalizedCurrentAnimationTime = soundControlAnimation[soundControlAnimation.clip.name].normalizedTime % 1.0f;
			// If new animation time is smaller than before, animation has reloaded, and some sound events are due
			if (normalizedCurrentAnimationTime < previousAnimationTime)
			{
				didCallbackFire = true;
			}
			// Update previous time
			previousAnimationTime = normalizedCurrentAnimationTime;
		}
		
		// Both timers count down every frame; crossing zero advances one step, and the entered
		// state resets or parks that timer so it fires only once.
		upTimer -= Time.deltaTime;
		if (upTimer < 0.0f) NextState ();
		
		recoveryTimer -= Time.deltaTime;
		if (recoveryTimer < 0.0f) NextState ();
			
		switch(state)
		{
		case BalloonEnemyState.Normal:
			break;
		case BalloonEnemyState.Transforming:
			transform.position += Vector3.up * upSpeed * Time.deltaTime;
			
			if (didCallbackFire)
			{
				// Restart cue is sent only while rising; SoundFXController maps this message to a
				// clip.
				this.SendMessage("Game", "BalloonEnemyAnimationRestarted");
			}
			break;
		case BalloonEnemyState.Transformed:
			break;
		case BalloonEnemyState.Recovering:
			break;
		}
		
		// Published in every state, so readers see the off-screen position while Transformed.
		BlackBoard.Write(name, "Position", transform.position);
		
		if (isRecovering)
		{
			return;
		}
	}
	
	
	/// <summary>
	/// Handler for RopeThrownTo, whose payload holds the rope's name. The rope is always told to
	/// follow this enemy, but only a hit in Normal starts the cycle; in other states only the rope
	/// name and hit flag change.
	/// </summary>
	private void RopeHit(Subscription sub)
	{
		string ropeName = sub.data[0].Read<string>();
		connectedRope = ropeName;
		isHit = true;
		
		this.SendMessage("Rope", "FollowTarget", name);
		
		if( state == BalloonEnemyState.Normal )
		{
			NextState();
		}
	}
	
	/// <summary>
	/// Handler for RopeDidRelease: forgets the rope, then either holds isHit through a recoveryTime
	/// delay or clears it at once.
	/// </summary>
	private void ReleaseRope()
	{
		connectedRope = string.Empty;
		if(recoverDelayOnRopeRelease)
		{
			StartRecovery();
		}
		else
		{
			isHit = false;
		}
	}
	
	
	private void DisableHitState()
	{
		isHit = false;
		isRecovering = false;
		this.SendMessage(name, "EnemyDidRecover");
	}

	/// <summary>
	/// Marks recovery, announces its length, and has Timer call DisableHitState after recoveryTime
	/// seconds, which clears both flags and announces EnemyDidRecover.
	/// </summary>
	private void StartRecovery()
	{
		isRecovering = true;
		this.SendMessage(name, "EnemyDidStartRecovery", recoveryTime);
		Timer.Add(recoveryTime, DisableHitState);
	}
	
	
	/// <summary>
	/// Lets go of any connected rope before announcing Died, then runs the same delayed recovery as
	/// a rope release.
	/// </summary>
	private void Die()
	{
		if(connectedRope.Length > 0)
		{
			this.SendMessage(connectedRope, "ReleaseRope");
		}
		
		this.SendMessage(name, "Died");
		StartRecovery();
	}
}
