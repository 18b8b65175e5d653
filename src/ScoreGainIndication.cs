/*
 * Floating label that rises and fades every frame, then destroys its material and itself once
 * alpha drops below zero: from alpha 1 at the defaults, that is two seconds and three units up.
 */
using UnityEngine;

public class ScoreGainIndication : MonoBehaviour {
	public Color initialColor = Color.white;
	public float raiseSpeed = 1.5f;
	public float alphaDecaySpeed = 0.5f;

	void Start () {
		renderer.material.color = initialColor;
	}
	
	void Update () {
		Color color = renderer.material.color;
		color.a -= alphaDecaySpeed * Time.deltaTime;
		renderer.material.color = color;
		transform.position += new Vector3(0, raiseSpeed, 0) * Time.deltaTime;
		if (color.a < 0) {
			Destroy(renderer.material);
			Destroy(this.gameObject);
		}
	}
}
