/*
 * Makes the goal platform pulse from the start, and when a rope is thrown to it, turns off
 * controls and stops the pulse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Functionality to the finish platform.
/// </summary>
[AddComponentMenu("PlayfieldComponents/Platforms/LevelFinishPlatform")]
public class LevelFinishPlatform : PlayfieldComponent
{
    IEnumerator Start()
    {
        base.Start();

        Subscribe(name, "RopeThrownTo", new Callback(RopeHit));
        // The pulse waits one frame after subscribing. Its amount is a quarter of the local scale,
        // so a scale of 2 punches by 0.5 on each axis.
        yield return null;
        iTween.PunchScale(gameObject, iTween.Hash("name", "goalpulse", "amount", ourTransform.localScale * 0.25f, "time", 3f, "loopType", "loop"));
    }
    void RopeHit()
    {
        SendMessage("Game", "DisableControls");
        // Stops every iTween running on this object, not only the pulse.
        iTween.Stop(gameObject);
    }
}
