/*
 * Sends the configured message to the configured domain when pressed, with stringArgument as its
 * only argument.
 */
using UnityEngine;

public class GUISendMessageButton : GUIButton
{
	public string domain;
	public string message;
	
	public string stringArgument;

    //-----------------------------------------

    public override void OnButton()
    {
        SendMessage(domain, message, new object[] { stringArgument });
    }
}
