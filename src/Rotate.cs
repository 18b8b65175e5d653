using UnityEngine;

/// <summary>
/// Rotates this object around the Z-axis
/// </summary>
public class Rotate : GameScript
{
    Transform ourTransform;
    float deg2Rad = 0.0174532924F;
    Quaternion rotation; 
    float rad;

    /// <summary>
    /// The speed at which this object rotates
    /// </summary>
    public float speed = 1f;

    /// <summary>
    /// First handles getting the component references.
    /// </summary>
    void Start()
    {
        ourTransform = transform;
    }

    // Update is called once per frame
    void Update()
    {
        // Accumulates an angle in radians; speed is in degrees per second.
        rad += speed * Time.deltaTime * deg2Rad;
        // Builds a z-axis quaternion from the half angle, which turns the object through rad.
        rotation.z = Mathf.Sin(rad / 2);
        rotation.w = Mathf.Cos(rad / 2);
        ourTransform.rotation = rotation;

    }
}
