/*
 * At level end, shrinks this object by 5% on each ScaleDown call, and deactivates it with all
 * children once its scale magnitude drops below 0.5.
 */
using UnityEngine;

public class PlayerScaleDown : PlayfieldComponent {
  void Start() { 
    base.Start();
    
    Subscribe("Player", "DidReachEndOfLevel", new Callback(this.EndOfLevel));
  }

  void EndOfLevel() {
    Timer.Add(0.0f, new Callback(ScaleDown), true);
  }
  
  void ScaleDown() {
    ourTransform.localScale *= 0.95f;
    
    // Starting from unit scale (magnitude about 1.73), it takes about 25 calls at 0.95 to fall
    // below 0.5.
    if (ourTransform.localScale.magnitude < 0.5f) {
      ourTransform.gameObject.SetActiveRecursively(false);
    }
  }
}
