/*
 * Stages the level start. The closed box for the current chapter idles; the player's initial rope
 * throw swaps in the open box, plays the ground block's "break" animation, shows Britney and
 * reports the exit 0.4 s later. The chapter read from the blackboard is a 1-based index into the
 * material, starting-block and position arrays.
 */
using UnityEngine;

public class GroundAnimator : GameScript {
	
	public Animation groundFallAnimation;
	
	
	public GameObject britney;
	public GameObject boxClosed;
	public GameObject boxOpen;
	public GameObject[] startingBlocks;
	
	public GameObject[] boxPositions;
	
	public Material[] boxMaterials;
	public SkinnedMeshRenderer boxClosedRenderer;
	public SkinnedMeshRenderer boxOpenRenderer;
	
	bool boxClosedSFXPlayed = false;
	float boxClosedLastTime = 0f;
	public float boxClosedAnimationSFXTime = 0.5f;
	
	public ParticleEmitter openParticles;
	
	Timer closedBoxRestartTimer;
	
	/// <summary>
	/// Sets each clip's speed to 1/timeScale so that it plays at real-time rate; at a time scale of
	/// 0.5 the speed becomes 2. A time scale of 0 is left alone.
	/// </summary>
	void RepairAnimation(Animation anim){
		foreach(AnimationState animationState in anim) {
			if ( Time.timeScale > 0 ){
				animationState.speed = 1f / Time.timeScale;
			}
		}
	}
	
	// Use this for initialization
	void Start () {
		
		base.Start();
		
		
		Subscribe("Player", "DidThrowInitialRope", new SubscriptionCallback(InitialThrow));
		
		RepairAnimation(boxClosed.animation);
		RepairAnimation(groundFallAnimation);
		
		boxOpen.SetActiveRecursively(false);
		
		boxClosed.animation.Play();
		
		int chapter = BlackBoard.Read<int>("Game", "Chapter");
		
		
		// Chapter 1 uses element 0, so the chapter must lie between 1 and each array's length.
		boxClosedRenderer.material = boxMaterials[ chapter - 1 ];
		boxOpenRenderer.material = boxMaterials[ chapter - 1 ];
		
		GameObject startBlock = startingBlocks[ chapter - 1 ];
		startBlock.SetActiveRecursively(true);
		
		boxClosed.transform.position = boxPositions[ chapter -1 ].transform.position;
		boxOpen.transform.position = boxPositions[chapter -1 ].transform.position;
		
		groundFallAnimation = startBlock.animation;
		
	}
	
	void RestartBoxAnimation(){
		if (boxClosed != null ) {
			boxClosed.animation.Play();
		}
	}
	
	void SendDelayedExitMessage(){
		SendMessage("Player", "DidExitStartingBox");
	}
	void InitialThrow(Subscription subscription){
		boxClosed.SetActiveRecursively(false);
		boxOpen.SetActiveRecursively(true);
		
		// Parenting the open box to the chapter block makes it move with the break animation.
		boxOpen.transform.parent = groundFallAnimation.gameObject.transform;
		
		openParticles.Emit();
		
		boxOpen.animation.Play();
		
		
		// Start replaced groundFallAnimation with the chapter block's animation, so that
		// animation's speed is set here.
		RepairAnimation(groundFallAnimation);
		
		groundFallAnimation.Play("break");
		
		britney.SetActiveRecursively(true);
		
		Timer.Add(0.4f, SendDelayedExitMessage);
		
	}
	
	// Update is called once per frame
	void Update () {
		
		if ( boxClosed != null && boxClosed.active ){
			// Position within the current loop; for example, 5.3 s into a 2 s idle is 1.3 s. The
			// flag resets when the time wraps below the last value, so the message goes out once
			// per loop.
			float time = boxClosed.animation["idle"].time % boxClosed.animation["idle"].length;
			
			if (time >= boxClosedAnimationSFXTime && !boxClosedSFXPlayed){
				SendMessage("Player", "BoxAnimationStart");
				boxClosedSFXPlayed = true;
			}
			
			if (time < boxClosedLastTime){
				boxClosedSFXPlayed = false;
			}
			
			boxClosedLastTime = time;
		}
	}
}
