/*
 * Counters Time.timeScale on this object's animation clips during Awake, then plays them.
 */
using UnityEngine;

public class RepairAnimationSpeed : MonoBehaviour {
	
	void Awake () {
		foreach ( AnimationState anim in animation) {
			if ( Time.timeScale > 0 ){
				anim.speed = 1f / Time.timeScale;
			}
		}
		
		animation.Play();
	}
}
