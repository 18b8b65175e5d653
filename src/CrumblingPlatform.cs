using UnityEngine;

/// <summary>
/// A platform which crumbles
/// </summary>
[AddComponentMenu("PlayfieldComponents/Platforms/CrumblingPlatform")]
class CrumblingPlatform : PlayfieldComponent
{
    private Vector3 originalPosition;
    private int connectedRopes;
    private string connectedRope;
    private bool isHit;
    private bool crumblingFinished;

    /// <summary>
    /// Particle to spew out whenever this object changes states
    /// </summary>
    public GameObject stateChangeEffect;

    /// <summary>
    /// Occurs every #crumbleTimeStep# seconds, iterates over
    /// these game objects, setting the active one disabled, and 
    /// the next one enabled.
    /// </summary>
    public MeshRenderer[] substateRenderers;

    /// <summary>
    /// The time in between the crumbling states
    /// </summary>
    public float crumbleTimeStep = 4f;
    /// <summary>
    /// The time at which this platform should be reverted to 0,
    /// when the crumbling is finished
    /// </summary>
    public float rebirthTimeout = float.PositiveInfinity;

    /// <summary>
    /// Index into substateRenderers; the array needs at least one entry, or Start fails.
    /// </summary>
    private int crumbleState = 0;
    private float crumbleTimer = float.PositiveInfinity;
    private float rebirthTimer = float.PositiveInfinity;

    /// <summary>
    /// This object should not be hittable by the rope
    /// </summary>
    void FinishCrumble()
    {
        crumblingFinished = true;
        crumbleTimer = float.PositiveInfinity;
        rebirthTimer = rebirthTimeout;
        ourObject.isRopable = false;
        ourObject.UpdateBlackboardAttributes();
        // Lets go of the rope still attached, since the platform can no longer be roped.
        if (isHit)
            SendMessage(connectedRope, "ReleaseRope");
    }

    /// <summary>
    /// Enables a specified crumble state, and disables the current state.
    /// </summary>
    /// <param name="index">The crumble state to enable</param>
    void EnableState(int index)
    {
        if (crumblingFinished)
            return;

        // The current state is hidden first. Past the last state this leaves all renderers hidden.
        substateRenderers[crumbleState].enabled = false;

        if (index < substateRenderers.Length)
        {
            substateRenderers[index].enabled = true;
            crumbleState = index;
            crumbleTimer = crumbleTimeStep;
        }
        else
        {
            FinishCrumble();
        }
    }
    void Start()
    {
        base.Start();
        
        originalPosition = transform.position;
        Subscribe(name, "RopeThrownTo", new SubscriptionCallback(RopeHit));
        Subscribe(name, "RopeDidRelease", new Callback(ReleaseRope));
        for (int i = 0; i < substateRenderers.Length; i++)
        {
            substateRenderers[i].enabled = false;
        }
        // Starts with only the first renderer visible.
        EnableState(0);
    }

    void Update()
    {
        if (crumblingFinished)
        {
            rebirthTimer -= Time.deltaTime;
            // With the default infinite timeout the platform never comes back.
            if (rebirthTimer < 0)
            {
                //lose everything, start over.
                crumblingFinished = false;
                ourObject.isRopable = true;
                ourObject.UpdateBlackboardAttributes();
                EnableState(0);
            }
        }

        if (!isHit)
            return;

        crumbleTimer -= Time.deltaTime;
        if (crumbleTimer < 0)
        {
            if (stateChangeEffect != null)
                Instantiate(stateChangeEffect, transform.position, Quaternion.identity);
            EnableState(crumbleState + 1);
        }
    }

    void RopeHit(Subscription sub)
    {
        string ropeName = sub.data[0].Read<string>();
        connectedRopes++;
        isHit = true;
        connectedRope = ropeName;
        // The timer is infinite only until the first hit; later hits resume the countdown instead
        // of restarting it.
        if (crumbleTimer == float.PositiveInfinity)
            crumbleTimer = crumbleTimeStep;
    }

    void ReleaseRope()
    {
        // Counts attached ropes, so the platform stays hit until the last one is released.
        connectedRopes--;
        if (connectedRopes == 0)
            isHit = false;
        // Clears the name even if other ropes are still attached.
        connectedRope = string.Empty;
    }
}
