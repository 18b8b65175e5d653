/*
 * Makes the object hover in place: every frame it sets the position from its start position plus
 * sine offsets, and it can also pulse its scale and spin it.
 */
using UnityEngine;

public class Bobble : GameScript
{
    Vector3 originalPosition, originalScale;
    public bool bobbleScale, rotate;
	public float rotationSpeed = 1f;
    public float scalePeriod = 4f, scaleMultiplier = 0.05f, bobblePeriod = 4f;
    float verticalExtent = 0.1f;
    public float verticalAdder = 0.1f;
    float horizontalExtent = 0.1f;
    public float horizontalAdder = 0.1f;
    public bool bobblePosition = true;
	void Start ()
    {
        base.Start();
        originalPosition = transform.position;
        originalScale = transform.localScale;
	}
	
    void Update()
    {
        // Up and left share one sine, so the object moves along a diagonal line. Both sines run on
        // real time, which ignores the time scale, but the spin uses deltaTime, so it does not.
        if (bobblePosition)
            transform.position = originalPosition + (Vector3.up * (verticalExtent + verticalAdder * Mathf.Sin(Time.realtimeSinceStartup * bobblePeriod))) + (Vector3.left * (horizontalExtent + horizontalAdder * Mathf.Sin(Time.realtimeSinceStartup * bobblePeriod)));
        if (bobbleScale)
            transform.localScale = originalScale * (1 + scaleMultiplier * Mathf.Sin(Time.realtimeSinceStartup * scalePeriod));
		if(rotate) transform.Rotate(Vector3.up,rotationSpeed*Time.deltaTime);
	}
}
