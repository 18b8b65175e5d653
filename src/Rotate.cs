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
        // Builds a z-axis quaternion from sin(rad) and cos(rad), which turns the object through
        // 2*rad, so it spins at twice speed in degrees per second.
        rotation.z = Mathf.Sin(rad);
        rotation.w = Mathf.Cos(rad);
        ourTransform.rotation = rotation;

    }
}
