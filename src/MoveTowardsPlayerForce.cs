using UnityEngine;

/// <summary>
/// Moves this object slowly towards the player using a physics force
/// </summary>
/// <remarks>
/// Unlike a Move Towards Player component, this component works with physics and transfers
/// force instead of subtracting velocity.
/// </remarks>
[AddComponentMenu("PlayfieldComponents/Move/MoveTowardsPlayerForce")]
public class MoveTowardsPlayerForce : PlayfieldComponent
{
    #region Properties

    /// <summary>
    /// The speed at which this object will being moving towards the player
    /// </summary>
    public float speed = 0;
    
    /// <summary>
    /// Whether this object is in a recovery
    /// </summary>
    bool isRecovering;
    #endregion

    /// <summary>
    /// Subscribes to the recovery messages.
    /// </summary>
    void Start()
    {
        base.Start();

        Subscribe(name, "EnemyDidStartRecovery", new Callback(StartRecovery));
        Subscribe(name,"EnemyDidRecover", new Callback(StopRecovery));
    }

    void StartRecovery()
    {
        isRecovering = true;
    }

    void StopRecovery()
    {
        isRecovering = false;
    }

    /// <summary>
    /// The force grows with distance: speed times the offset to the player. None is applied while
    /// recovering. Added once per physics step, so the pull does not depend on the frame rate.
    /// </summary>
    void FixedUpdate()
    {
        if (isRecovering)
            return;

        Vector3 playerPosition = BlackBoard.Read<Vector3>("Player", "Position");
        // Needs a Rigidbody on this object.
        rigidbody.AddForce((playerPosition - ourTransform.position) * speed);
    }
}
