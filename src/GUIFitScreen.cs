/*
 * Scales the object to the GUI camera's full view, then shifts it half a pixel left and half a
 * pixel up.
 */
using UnityEngine;

public class GUIFitScreen : GameScript {

	void Start()
	{
		base.Start();
		Camera guiCamera = GameObject.Find("GUICamera").camera;
		Vector3 scale = guiCamera.ViewportToWorldPoint(Vector2.one) * 2;
		transform.localScale = scale;
		// The world-space size of one screen pixel.
		Vector3 oneDot = guiCamera.ScreenToWorldPoint(Vector3.one * 2) - guiCamera.ScreenToWorldPoint(Vector3.one);
		transform.localPosition += new Vector3(-oneDot.x / 2, oneDot.y / 2, 0);
	}
}
