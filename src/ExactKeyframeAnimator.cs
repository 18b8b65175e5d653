using UnityEngine;

public static class ExactKeyframeAnimator {

 
    /**
     * Moves the animation state to the given keyframe and holds it there
     * by setting its speed to zero. The time is clamped to the clip length.
     */
	public static void SetFrame(AnimationState animationState, float frame)
    {
        float keyFrameCount = animationState.length * animationState.clip.frameRate;
        // clipDistance reduces to 1 / frameRate: at 30 fps keyframe 15 lands at 0.5 s. Only the
        // upper end is clamped.
        float clipDistance = animationState.length / keyFrameCount;
        float time = frame * clipDistance;
        if (time >= animationState.length) time = animationState.length;
        animationState.time = time;
		animationState.speed = 0f;
    }
}
