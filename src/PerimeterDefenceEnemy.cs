/*
 * Guards the area around its starting point. While the player is within defenceRange of that
 * point, it moves toward the player (Normal) or away from them (Reverse); otherwise it moves back
 * home. Movement is at movementSpeed. Objects with the named child also send a rate-limited
 * detection message.
 */
using UnityEngine;

[AddComponentMenu("PlayfieldComponents/Enemies/PerimeterDefenceEnemy")]
public class PerimeterDefenceEnemy : PlayfieldComponent {

	public float soundTrigDelay = 4.0F;
	public bool isHitler;

	public enum ChaseType {
		Normal,
		Reverse
	}
	
	public ChaseType chaseType = ChaseType.Normal;
	public float defenceRange = 0.0F;
	public float movementSpeed = 0.0F;
	public Animation animation;
	
	private float lastSoundTrig;
	private Vector3 originalPosition;
	void Start()
	{
		base.Start();
		originalPosition = transform.position;
		Transform hitler = gameObject.transform.Find("char_bighitler");
		if (hitler != null) { this.isHitler = true;}
		// Starting at minus infinity lets the first detection play the sound. After that it plays
		// again only once soundTrigDelay seconds have passed.
		lastSoundTrig = Mathf.NegativeInfinity;
	}
	
	void Update()
	{
		Vector3 targetPosition = originalPosition;
		Vector3 playerPosition = BlackBoard.Read<Vector3>("Player", "Position");

		if(Vector3.Distance(originalPosition, playerPosition) <= defenceRange)
		{
			// Uses real time, so the delay is unaffected by the game's time scale.
			if (this.isHitler  && Time.realtimeSinceStartup - lastSoundTrig > soundTrigDelay) {
				SendMessage("Game", "HitlerDetectedPlayer");
				lastSoundTrig = Time.realtimeSinceStartup;
			}

			if(chaseType == PerimeterDefenceEnemy.ChaseType.Normal)
			{
				targetPosition = playerPosition;
			} else {
				// Recomputed every frame from the current position, so a Reverse enemy keeps
				// moving away instead of stopping 10 units off.
				Vector3 direction = (ourTransform.position - playerPosition).normalized;
				targetPosition = ourTransform.position + (direction * 10.0F);
			}

			if (animation) {
				animation.Play("idle");
			}

		} else if(ourTransform.position == originalPosition) {
			if (animation) {
				animation.Play("hanging");
			}
		}
		
		// MoveTowards lands exactly on the target when the target is within one step, which lets
		// the exact home-position check switch back to the hanging animation.
		ourTransform.position = Vector3.MoveTowards(ourTransform.position, targetPosition, movementSpeed * Time.deltaTime);
	}
}
