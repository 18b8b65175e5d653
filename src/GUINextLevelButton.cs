/*
 * Asks the game to load the next level when pressed.
 */
using UnityEngine;

public class GUINextLevelButton : GUIButton
{
    //-----------------------------------------

    public override void OnButton()
    {
        SendMessage("Game", "LoadNextLevel", new object[] { });
    }
}
