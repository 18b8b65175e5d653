/*
 * Sizes the object to the GUI camera's view, and uses that same size vector as the material's
 * tiling.
 */
using UnityEngine;

public class GUIBottomMenu : GameScript {

	public Material material;
	
	void Start()
	{
		base.Start();
		Vector3 scale = GameObject.Find("GUICamera").camera.ViewportToWorldPoint(Vector2.one) * 2;
		scale.x *= 2.66666666f;
		scale.y = 1;
		
		material.SetVector("_Tiling", scale);
		transform.localScale = scale;
	}
	
}
