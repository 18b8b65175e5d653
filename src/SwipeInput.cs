/*
 * Reads each GUI Touch message as one swipe and sends it back on the GUI domain as SwipeUp,
 * SwipeDown, SwipeLeft or SwipeRight, with the point and the step. The start point moves to each
 * new point, so the direction comes from the latest step, not from where the touch began.
 */
using UnityEngine;

public class SwipeInput : GameScript {

    private enum SwipeDirection {
        None = 0,
        Up = 1,
        Down = 2,
        Left = 3,
        Right = 4
    };

    private SwipeDirection swipeDirection;
    private Vector2 swipeStartPoint;
    private Vector2 swipeDelta;
    // Use this for initialization
    void Start () {
        base.Start();

        Subscribe("GUI", "TouchDidStart", TouchDidStart);
        Subscribe("GUI","Touch", Touch);
        Subscribe("GUI", "TouchDidEnd", TouchDidEnd);
        Subscribe("GUI", "SwipeUp", SwipeUp);
        Subscribe("GUI", "SwipeDown", SwipeDown);
        Subscribe("GUI", "SwipeLeft", SwipeLeft);
        Subscribe("GUI", "SwipeRight", SwipeRight);
    }

    void OnDisable () {
        base.OnDisable();

        swipeStartPoint = Vector3.zero;
        swipeDelta = Vector3.zero;
    }

    private void TouchDidStart(Subscription subscription){
        swipeStartPoint = subscription.data[0].Read<Vector2>();
    }

    private void Touch(Subscription subscription) {

        Vector2 point = subscription.data[0].Read<Vector2>();

        ResolveSwipeDirection(point);

        ResolveSwipeAction(point, swipeDelta);
    }

    private void TouchDidEnd() {
    }

    private void SwipeUp() {
        
    }

    private void SwipeDown() {
        
    }

    private void SwipeLeft() {
        
    }

    private void SwipeRight() {
        
    }

    /// <summary>
    /// Vertical comes from the sign of the dot with up, and zero counts as Down. Horizontal
    /// overrides it when the horizontal dot exceeds 0.8 in size, within about 37 degrees of the
    /// axis. For example, step (10,2) normalizes to about (0.98,0.20), giving Right. A zero step
    /// normalizes to zero and gives Down.
    /// </summary>
    private void ResolveSwipeDirection(Vector2 point) {

        swipeDelta = point - swipeStartPoint;
        Vector2 vectorDelta = swipeDelta;
        swipeStartPoint = point;

        vectorDelta.Normalize();
        float dotVertical = Vector2.Dot(vectorDelta, Vector2.up);
        float dotHorizontal = Vector2.Dot(vectorDelta, Vector2.right);

        // Adding 1 relies on Down following Up and Right following Left in the enum values.
        swipeDirection = SwipeDirection.Up + (dotVertical > 0.0f ? 0 : 1);

        if (Mathf.Abs(dotHorizontal) > 0.8f) {
            swipeDirection = SwipeDirection.Left + (dotHorizontal > 0.0f ? 1 : 0);
        }
    }

    private void ResolveSwipeAction(Vector2 point, Vector2 delta) {
        switch (swipeDirection) {
            case SwipeDirection.Up:
                SendMessage("GUI", "SwipeUp", point, delta);
                break;
            case SwipeDirection.Down:
                SendMessage("GUI", "SwipeDown", point, delta);
                break;
            case SwipeDirection.Left:
                SendMessage("GUI", "SwipeLeft", point, delta);
                break;
            case SwipeDirection.Right:
                SendMessage("GUI", "SwipeRight", point, delta);
                break;
            default:
                break;
        }
    }
}
