/*
 * Opens the configured url when pressed and skips an empty one.
 */
using UnityEngine;

public class GUIOpenURLButton : GUIButton
{
	public string url;

    //-----------------------------------------

    public override void OnButton()
    {
		if (url.Length > 0) {
			Application.OpenURL(url);
		}
    }
}
