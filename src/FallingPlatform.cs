using UnityEngine;

/// <summary>
/// A platform which falls down when sufficient time has passed, and rope has been hit
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[AddComponentMenu("PlayfieldComponents/Platforms/FallingPlatform")]
class FallingPlatform : PlayfieldComponent
{
    /// <summary>
    /// If true then we are in the process of falling, and are shaking the platform.
    /// </summary>
    bool isShaking;

    /// <summary>
    /// If true, it means the rope has hit this object and we should begin falling
    /// </summary>
    bool isHit;

    /// <summary>
    /// The countdown timer for how long till the platform should fall
    /// </summary>
    float fallTimer;
    
    /// <summary>
    /// Y-cord location to trigger a respawn
    /// </summary>
    public float respawnY = -30f;
    
    /// <summary>
    /// Original position of the game object
    /// </summary>
    Vector3 originalPosition;

    /// <summary>
    /// Amount that we should horizontally shake this object every update
    /// </summary>
    Vector3 shakeOffset = Vector3.zero;

    /// <summary>
    /// Reference to a rigidbody on the game object
    /// </summary>
    Rigidbody ourRigidbody;
    /// <summary>
    /// The time after a rope has hit this platform - the time at which
    /// this platform still appears as a static platform before it falls down
    /// </summary>
    public float fallDelay = 5f;

    int connectedRopes;
    string connectedRope = string.Empty;

    void StartFall()
    {
        // Removes any shake offset before physics takes over.
        transform.position = originalPosition;
        ourRigidbody.isKinematic = false;
        ourRigidbody.useGravity = true;
        isShaking = false;
    }

    void Respawn()
    {
        transform.position = originalPosition;
        transform.rotation = Quaternion.identity;
        if (connectedRope.Length > 0)
        {
            SendMessage(connectedRope, "ReleaseRope");
            connectedRope = string.Empty;
        }
        // With a delay of zero or less, the platform falls straight away and keeps respawning and
        // falling.
        if (fallDelay > 0)
        {
            ourRigidbody.isKinematic = true;
            ourRigidbody.useGravity = false;
            isShaking = true;
            fallTimer = fallDelay;
        }
        else
        {
            StartFall();
        }
    }

    void Start()
    {
        base.Start();

        originalPosition = transform.position;
        ourRigidbody = gameObject.GetComponent<Rigidbody>();
        Subscribe(name, "RopeThrownTo", new SubscriptionCallback(RopeHit));
        Subscribe(name, "RopeDidRelease", new Callback(ReleaseRope));
        Respawn();
    }

    void RopeHit(Subscription sub)
    {
        string ropeName = sub.data[0].Read<string>();
        connectedRopes++;
        isHit = true;
        connectedRope = ropeName;
    }

    void ReleaseRope()
    {
        connectedRopes--;
        if (connectedRopes == 0)
            isHit = false;
        connectedRope = string.Empty;
    }

    void Update()
    {
        
        // Once falling, it only checks for respawn. The fall timer and the shake run only while a
        // rope is on it.
        if (ourRigidbody.useGravity)
        {
            if (transform.position.y < respawnY)
            {
                Respawn();
            }
            return;
        }

        if (isHit)
            fallTimer -= Time.deltaTime;
        if (fallTimer < 0)
        {
            StartFall();
        }
        if (isShaking && isHit)
        {

            // Undoes the previous frame's offset so the shake never drifts the platform.
            transform.position -= shakeOffset;
            shakeOffset = new Vector3(Random.Range(-0.25f, 0.25f), Random.Range(-0.25f, 0.25f), 0f);
            transform.position += shakeOffset;
        }
    }
}
