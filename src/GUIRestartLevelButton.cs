/*
 * Asks the game to restart the current level when pressed.
 */
using UnityEngine;

public class GUIRestartLevelButton : GUIButton
{
    //-----------------------------------------

    public override void OnButton()
    {
        SendMessage("Game", "RestartLevel", new object[] { });
    }
}
