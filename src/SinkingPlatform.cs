/*
 * Sinks the platform steadily while at least one rope is attached and slides it back to its
 * starting point once every rope is released, publishing its position to BlackBoard each frame.
 */
using UnityEngine;

[AddComponentMenu("PlayfieldComponents/Platforms/SinkingPlatform")]
public class SinkingPlatform : PlayfieldComponent {
    
    public float upSpeed = 1;
    public float downSpeed = 1;
    bool isHit;

    Vector3 originalPosition;
    
    /// <summary>
    /// Counts attached ropes. With two attached, one release keeps it sinking, and only the count
    /// reaching zero clears isHit.
    /// </summary>
    private int connectedRopes = 0;
    
    void Start() {

        base.Start();

        originalPosition = transform.position;
        
        Subscribe(name, "RopeThrownTo", RopeHit);
        Subscribe(name, "RopeDidRelease", ReleaseRope);
        
    } // Start
    
    void Update() {
        
        if (isHit) {
            transform.position += Vector3.down * downSpeed * Time.deltaTime;
        }
        else if (transform.position != originalPosition) {
            // MoveTowards never overshoots, so the platform stops exactly at its original
            // position.
            transform.position = Vector3.MoveTowards(transform.position, originalPosition, upSpeed * Time.deltaTime);
        }
        BlackBoard.Write(name, "Position", transform.position);
        
    } // Update
        
    void RopeHit(Subscription sub) 
    {
        connectedRopes++;
        isHit = true;
    } // RopeHit
    
    void ReleaseRope()
    {
        connectedRopes--;
        
        if (connectedRopes == 0)
            isHit = false;
    } // ReleaseRope
    
} // SinkingPlatform
