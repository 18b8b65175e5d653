/*
 * Asks the game to load the level-select menu when pressed.
 */
using UnityEngine;

public class GUILoadLevelSelectMenuButton : GUIButton
{
    //-----------------------------------------

    public override void OnButton()
    {
        SendMessage("Game", "LoadLevelSelectMenu", new object[] { });
    }
}
