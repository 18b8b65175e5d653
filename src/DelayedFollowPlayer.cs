/*
 * Trails the player one frame, applying the previously read BlackBoard position.
 */
using UnityEngine;

public class DelayedFollowPlayer : PlayfieldComponent {
  Vector3 previousPosition;
  
  void LateUpdate() {
    ourTransform.position = previousPosition;
    previousPosition = BlackBoard.Read<Vector3>("Player", "Position");
  }
}
