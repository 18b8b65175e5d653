using UnityEngine;

/// <summary>
/// The GameObject to which this particle generator
/// is attached will always have the same position 
/// as the player.
/// </summary>
[AddComponentMenu("PlayfieldComponents/Move/FollowPlayer")]
public class FollowPlayer : PlayfieldComponent
{
    #region Methods

    /// <summary>
    /// Runs in LateUpdate so it reads the player position after that frame's movement.
    /// </summary>
    void LateUpdate()
    {
        transform.position = BlackBoard.Read<Vector3>("Player", "Position");
    }

    #endregion
}
