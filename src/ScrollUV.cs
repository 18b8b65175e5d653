/*
 * Scrolls the material's main texture by offset units per second, with the running total kept in
 * currentOffset.
 */
using UnityEngine;

public class ScrollUV : MonoBehaviour
{
    public Material material;
    public Vector2 offset;

    Vector2 currentOffset;
	
	void Update ()
    {
	    currentOffset += offset * Time.deltaTime;
	    material.SetTextureOffset("_MainTex", currentOffset);
	}
}
