using UnityEngine;

/// <summary>
/// Gradually moves this object towards the current player.
/// </summary>
/// <remarks>
/// Unlike a Follow Player Component which simply maintains its position to
/// be on top of the ball, Move Towards Player will move this object towards
/// the player at a constant speed.
/// </remarks>
[AddComponentMenu("PlayfieldComponents/Move/MoveTowardsPlayer")]
public class MoveTowardsPlayer : PlayfieldComponent
{
    #region Properties

    /// <summary>
    /// The speed at which this object moves towards a player.
    /// </summary>
    public float speed = 0;

    /// <summary>
    /// If the enemy is currently recovering from an impact with a rope.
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
    /// While recovering, the object does not move toward the player.
    /// </summary>
    void Update()
    {
        if (isRecovering)
            return;


        Vector3 playerPosition = BlackBoard.Read<Vector3>("Player", "Position");

        // MoveTowards never overshoots, so the object stops on the player instead of jittering
        // around it.
        transform.position = Vector3.MoveTowards(transform.position, playerPosition, (speed * Time.deltaTime));
    }
}
