using UnityEngine;

[AddComponentMenu("PlayfieldComponents/Platforms/TouchablePlatform")]
[RequireComponent(typeof(Rigidbody))]
public class TouchablePlatform : PlayfieldComponent {
  public enum ManipulationLimitMode {
    Unlimited,
    RadiusFree, // we can place the platform anywhere but will be recalled to the radius
    RadiusOnly, // we can only place the platform on the radius circle
    RailVertical, // we can only place the platform in the vertical axis in addition to current location
    RailHorizontal // same as vertical but for horizontal
  }
  
  Vector3     originalPosition;
  Vector3     railLimitPosition;
  Vector3     circularRailOrigin;
  bool        isBeingDragged;


  
  public Vector3                 radiusDirection  = new Vector3(0, 1, 0);
  public ManipulationLimitMode   limitMode        = ManipulationLimitMode.RadiusFree;
  public float                   movementRadius   = 5.0f;
  public float                   railLength       = 10.0f;
  Vector3                        railLimitVector  = Vector3.zero;

  void Start() { 
    base.Start();

    // For the radius and unlimited modes railLimitVector stays zero, so railLimitPosition equals
    // the start position.
    if ( limitMode == ManipulationLimitMode.RailHorizontal )
      railLimitVector = new Vector3(railLength, 0, 0);

    if ( limitMode == ManipulationLimitMode.RailVertical )
      railLimitVector = new Vector3(0, railLength, 0); 


    originalPosition = ourTransform.position;
    // The rail end sits railLength along the chosen axis from the start; a negative railLength
    // puts it on the other side, e.g. -4 on a vertical rail gives an end 4 below.
    railLimitPosition = originalPosition + railLimitVector;
    // The circle centre is movementRadius along the direction, so the start lies on the circle.
    circularRailOrigin = originalPosition + radiusDirection.normalized * movementRadius;

    radiusDirection = radiusDirection.normalized;

    Subscribe(name, "DragInputDidStart", new SubscriptionCallback(DragStart));
    Subscribe(name, "DragInput",         new SubscriptionCallback(DragUpdate));
    Subscribe(name, "DragInputDidEnd",   new SubscriptionCallback(DragEnd));
    Subscribe(name, "RopeThrownTo",      new SubscriptionCallback(RopeHit));
  }

  void RopeHit (Subscription sub) {
    this.SendMessage("Rope", "FollowTarget", name);
  }
  
  void DragStart(Subscription sub) {
    isBeingDragged = true;
  }

  void DragUpdate (Subscription sub) {
    Vector3  point = sub.data[0].Read<Vector3>();
    bool    isValid = false;
    
    // Drag updates that arrive without a preceding drag start are ignored.
    if (!isBeingDragged) return;
    
    point.z = transform.position.z;  // input doesn't care about depth, so we force platform into our current Z
    
    switch (limitMode) {
      case (ManipulationLimitMode.Unlimited): // if unlimited we don't care about movement
        isValid = true;
        break;
      case (ManipulationLimitMode.RadiusFree): // if its free we can go anywhere unless we're outside the radius then we snap in
        if ( Vector3.Distance(originalPosition, point) < movementRadius ) // we are already in the range
          isValid = true;
        else { // we are outside of our radius... snap the point
          // If the point equals the original position, normalized gives zero and the point snaps
          // to the centre; that case only occurs when movementRadius is zero or below.
          Vector3 direction = (point - originalPosition).normalized;
          point = originalPosition + direction * movementRadius;
          isValid = true;
        }
        break;
      case (ManipulationLimitMode.RadiusOnly): // if we are locked to radius... snaps it in
        // Every drag point is projected onto the circle, so the platform can never sit inside or
        // outside it; a point at the centre normalizes to zero and lands on the centre.
        Vector3 dir = (point - circularRailOrigin).normalized;
        point = circularRailOrigin + dir * movementRadius;
        isValid = true;
        break;
      case (ManipulationLimitMode.RailHorizontal):
        Vector3 hPoint = point;
        hPoint.y = originalPosition.y; 
        
        // Mathf.Clamp needs min below max, so the bounds are swapped when the rail runs in the
        // negative direction.
        if (railLength > 0)
          hPoint.x = Mathf.Clamp(hPoint.x, originalPosition.x, railLimitPosition.x);
        else 
          hPoint.x = Mathf.Clamp(hPoint.x, railLimitPosition.x, originalPosition.x);
          
        point = hPoint;
        isValid = true;
        break;
      case (ManipulationLimitMode.RailVertical):
        Vector3 vPoint = point;
        vPoint.x = originalPosition.x; 
        
        if (railLength > 0)
          vPoint.y = Mathf.Clamp(vPoint.y, originalPosition.y, railLimitPosition.y);
        else 
          vPoint.y = Mathf.Clamp(vPoint.y, railLimitPosition.y, originalPosition.y);
          
        point = vPoint;
        isValid = true;
        break;
    };
    
    if (isValid) {
      transform.position = point;
      // Publishes the new position so rope and targeting code reading the blackboard follow the
      // platform.
      BlackBoard.Write(name, "Position", transform.position);
    }
  }
  
  void DragEnd (Subscription sub) { isBeingDragged = false; } 

  void EnsureMovementConstraints() { 
  }

  void Update() {
    EnsureMovementConstraints();
  }
}
