/*
 * Scrolls the material's _UVOffset at speed texture units per second.
 */
using UnityEngine;

public class UVOffsetAnimator : MonoBehaviour {
	
	public Material material;
	public Vector2 speed;
	Vector2 offset;
	
	void Update () {
		offset += speed * Time.deltaTime;
		material.SetVector("_UVOffset", offset);
	}
}
