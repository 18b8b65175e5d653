/*
 * Plays x-sheet clips, in which each frame names a keyframe of the "xsheet" Animation clip and a
 * sprite cell for each body part. XSheetAnimation builds a UVSpriteAnimator for each named child.
 * While playing, each Update advances a fractional counter, applies the clip's wrap mode, sets
 * every part's cell and freezes "xsheet" at the frame's keyframe. Play resets through Stop and
 * selects the clip by name.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class XSheetAnimationFrame
{
    public int frameNumber;
    public int keyframeStart, keyframeEnd;
    public int[] indexes;
    public int shortcutStart, shortcutEnd;

    public XSheetAnimationFrame(int frameNumber, int keyframeStart, int keyframeEnd, params int[] indexes)
    {
        this.frameNumber = frameNumber;
        this.keyframeStart = keyframeStart;
        this.keyframeEnd = keyframeEnd;
        this.indexes = indexes;
    }

    /// <summary>
    /// Parses a row such as "f3-5 10-12 2 x 4" into frame 3 with shortcut 3–5, keyframes 10–12 and
    /// cells [2, int.MaxValue, 4]. The row needs at least two fields, and every field other than x
    /// must be an integer.
    /// </summary>
    public XSheetAnimationFrame(string line)
    {
        line = line.Trim();

        line = Regex.Replace(line, @"[\s]+", ",");

        string[] parts = line.Split(new char[] { ',' });

        //first check
        if (parts[0].Contains("-"))
        {
            // shortcutStart and shortcutEnd stay 0 when the first field is not a range.
            string[] shortcutFrames = parts[0].Replace("f", string.Empty).Split(new char[] { '-' });

            shortcutStart = int.Parse(shortcutFrames[0]);
            shortcutEnd = int.Parse(shortcutFrames[1]);
            // The frame number is the range's start.
            parts[0] = shortcutFrames[0];
        }
        else
        {
            parts[0] = parts[0].Replace("f", string.Empty);
        }
        frameNumber = int.Parse(parts[0]);


        if (parts[1].Contains("-"))
        {
            string[] ks = parts[1].Split( new char[] { '-' });

            keyframeStart= int.Parse(ks[0]);
            keyframeEnd = int.Parse(ks[1]);
        }
        else
        {
            keyframeStart = keyframeEnd = int.Parse(parts[1]);
        }

        indexes = new int[parts.Length - 2];

        for (int i = 0; i < indexes.Length; i++)
        {
            if (parts[i + 2] == "x")
            {
                // int.MaxValue marks an x entry, and Update and PlayMerge leave that part's cell
                // unchanged.
                indexes[i] = int.MaxValue;
            }
            else
            {
                indexes[i] = int.Parse(parts[i + 2]);
            }
        }

    }
}

[System.Serializable]
public class XSheetAnimationClip
{
    public string name;
    public float frameRate;
    public WrapMode wrapMode;
    public XSheetAnimationFrame[] frames;

    public XSheetAnimationClip(string name, float frameRate, WrapMode wrapMode, XSheetAnimationFrame[] frames)
    {
        this.name = name;
        this.frameRate = frameRate;
        this.wrapMode = wrapMode;
        this.frames = frames;
    }

    /// <summary>
    /// Fills the gaps between listed frames by reusing the earlier frame's cell array and stepping
    /// its keyframe by one, clamped to keyframeEnd. Frames 2 (keys 10–12) and 6 give frames 3, 4
    /// and 5 with keyframes 11, 12 and 12. Adjacent or out-of-order frame numbers add nothing.
    /// </summary>
    void CalculateMissingFrames()
    {
        List<XSheetAnimationFrame> filledFrames = new List<XSheetAnimationFrame>();
        for (int i = 0; i < frames.Length - 1; i++)
        {
            filledFrames.Add(frames[i]);

            int nextFrame = i + 1;

            int numberOfFramesToInterpolate = frames[nextFrame].frameNumber - frames[i].frameNumber - 1;


            for (int j = 0; j < numberOfFramesToInterpolate; j++)
            {
                int frameNumber = frames[i].frameNumber + j + 1;

                int keyframeStart = (frames[i].keyframeStart + (j + 1));
                keyframeStart = Mathf.Clamp(keyframeStart, frames[i].keyframeStart, frames[i].keyframeEnd);
                int keyframeEnd = keyframeStart;

                int[] indexes = frames[i].indexes;


                filledFrames.Add(new XSheetAnimationFrame(frameNumber, keyframeStart, keyframeEnd, indexes));
            }


        }
        if (frames.Length > 0)
        {
            filledFrames.Add(frames[frames.Length - 1]);
        }
        frames = filledFrames.ToArray();
    }
}





public class XSheetAnimation : MonoBehaviour
{

    public XSheetAnimationClip xSheetAnimation;

    /// <summary>
    /// Linear search by name that returns the first match, or null when none matches.
    /// </summary>
    public XSheetAnimationClip this[string name]
    {
        get
        {
            for (int i = 0; i < xSheetAnimations.Length; i++)
            {
                if (xSheetAnimations[i].name == name)
                {
                    return xSheetAnimations[i];
                }
            }
            return null;
        }
    }

    public XSheetAnimationClip[] xSheetAnimations;





    Transform ourTransform;
    public UVSpriteAnimator[] parts;
    public string[] partNames;

  

    public bool isPlaying = true;
    
    float currentFrame = 0.0f;


    bool isPong = false;
    float sign = 1;

    void Start()
    {
        ourTransform = this.transform;

        parts = new UVSpriteAnimator[partNames.Length];

        

        for (int i = 0; i < parts.Length; i++)
        {
            var part = TransformUtils.FindChild(ourTransform, partNames[i]);

            if (part == null)
            {
                part = ourTransform;
            }

            parts[i] = new UVSpriteAnimator(part);
        }

        currentFrame = 0.0f;

        isPlaying = false;
    }

    int previousFrame = -1;
    void Update()
    {
        if (!isPlaying)
        {
            return;
        }


        int frameCount = xSheetAnimation.frames.Length;

        int nextFrame = CalculateNextFrame();


        // Skips calls in which the counter has not reached a new whole frame.
        if (nextFrame == previousFrame)
        {
            return;
        }

        switch (xSheetAnimation.wrapMode)
        { 
            case WrapMode.Default:
            case WrapMode.Once:
                // Stops once the index runs past the last frame, leaving the last applied frame on
                // screen; Default plays as Once, the Animation component's default.
                if (nextFrame >= frameCount)
                {
                    isPlaying = false;
                    return;
                }

                break;
            case WrapMode.ClampForever:
                // Holds the last frame and keeps playing.
                nextFrame = Mathf.Min(nextFrame, frameCount - 1);

                break;
            case WrapMode.Loop:

                nextFrame = nextFrame % frameCount;

                break;
            case WrapMode.PingPong:


                // Turns at the ends: reaching frameCount plays frameCount - 1 and runs backward;
                // reaching 0 runs forward again.
                if (!isPong && nextFrame == frameCount)
                {
                    isPong = true;

                    currentFrame = frameCount - 1;

                    nextFrame = (int)currentFrame;
                }
                else if (isPong && nextFrame == 0)
                {
                    isPong = false;
                    currentFrame = 0;

                    nextFrame = (int)currentFrame;
                }


                // sign makes CalculateNextFrame count down while isPong is set, so with 4 frames
                // the cells go 0, 1, 2, 3, 2, 1, 0, 1 and so on.
                if (isPong)
                {
                    sign = -1;
                }
                else
                {
                    sign = 1;
                }
                break;
            default:
                break;
        }


        // After wrapping, the frame may equal the one just shown, as when PingPong turns at the
        // end and maps frameCount to frameCount − 1; in that case nothing is redrawn.
        if (nextFrame == previousFrame)
        {
            return;
        }

        for (int i = 0; i < parts.Length; i++)
        {
            // Cells are matched to parts by position, so each frame row needs at least as many
            // entries as partNames.
            var index = xSheetAnimation.frames[nextFrame].indexes[i];

            if (index != int.MaxValue)
            {
                parts[i].SetFrame(index);
            }
        }

        // Only keyframeStart is used. ExactKeyframeAnimator turns it into a time of keyframe
        // divided by the clip's frame rate, so keyframe 12 at 24 fps is 0.5 s, and sets speed 0 so
        // the pose holds.
        var keyframe = xSheetAnimation.frames[nextFrame].keyframeStart;

        ExactKeyframeAnimator.SetFrame(this.animation["xsheet"], keyframe);

        // Stores the counter's unwrapped whole part, which the next call compares with
        // CalculateNextFrame's unwrapped result.
        previousFrame = (int)currentFrame;
    }

    int CalculateNextFrame()
    {
        // Advances once per call, not per second: a frameRate of 12 adds 0.2 each Update, so a new
        // frame appears every 5 calls.
        currentFrame += sign * (xSheetAnimation.frameRate / 60.0f);

        return (int)currentFrame;
    }

    public void Play(string name)
    {
        // Stop resets the counter, the direction and previousFrame, so the first Update after Play
        // applies frame 0.
        Stop(name);
        
        animation.Play("xsheet");

        xSheetAnimation = this[name];

        isPlaying = true;

        previousFrame = -1;


    }

    public void Stop(string name)
    {
        currentFrame = 0;
        animation.Stop("xsheet");


        currentFrame = 0;
        sign = 1;
        isPong = false;

        isPlaying = false;

        previousFrame = -1;
    }

    /// <summary>
    /// Sets the parts to the named clip's first-frame cells without changing the playing clip, the
    /// counter or the keyframe; x entries leave a part as it is.
    /// </summary>
    public void PlayMerge(string name)
    {
        for (int i = 0; i < parts.Length; i++)
        {
            var index = this[name].frames[0].indexes[i];

            if (index != int.MaxValue)
            {
                parts[i].SetFrame(index);
            }
        }
    }



}
