/*
 * Toggles the game between paused and running by sending Pause or ReturnToGame on alternate
 * presses.
 */
using UnityEngine;

public class GUIPauseButton : GUIButton
{
    private bool isPaused;
    private Vector3 origScale;

    //-----------------------------------------

    private void Start()
    {
        base.Start();
        origScale = transform.localScale;
    }

    //-----------------------------------------

    private void OnLevelWasLoaded()
    {
        // A new level starts unpaused, so the next press pauses again.
        isPaused = false;
    }

    //-----------------------------------------

    public override void OnButton()
    {
        if (isPaused)
            SendMessage("Game", "ReturnToGame", new object[] { });
        else
            SendMessage("Game", "Pause", new object[] { });

        isPaused = !isPaused;
        // The scale recorded in Start is restored after each press.
        transform.localScale = origScale;
    }
}
