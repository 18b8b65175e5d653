/*
 * Turns Input-domain touches into drags on playfield objects. A touch start raycasts from the
 * FollowCamera's camera, climbs to the nearest object with a PlayfieldComponent, and starts a drag
 * on it. Each Touch sends that object the world point. A touch end closes the drag. Only one drag
 * is held at a time, and starting a new one ends the old one first.
 */
using UnityEngine;

public class TouchLayerInput : GameScript {
    private string touchObject;
    private Camera raycastCamera;
    private GameObject activeDragObject;

    // Use this for initialization
	void Start () {
        base.Start();

        Subscribe("Input", "TouchDidStart", TouchStart);
        Subscribe("Input", "Touch", TouchContinue);
        Subscribe("Input", "TouchDidEnd", TouchEnd);

        raycastCamera = GameObject.Find("FollowCamera").camera;

        if (raycastCamera == null) {
            Debug.LogError("TouchLayerInput cannot find follow camera!");
        }
	}

    private Transform GetPlayfieldObjectAtScreenPos(Vector2 pos) {
        Transform returnValue = null;

        if (raycastCamera == null) { return null; }

        Ray r = raycastCamera.ScreenPointToRay(pos);

        RaycastHit hit;
        if (Physics.Raycast(r, out hit)) {
            Transform current = hit.transform;
            // Climbs parents until one has a PlayfieldComponent; if none does, the root of the hit
            // object is returned.
            while (current.gameObject.GetComponent<PlayfieldComponent>() == null && current.parent != null) {
                current = current.parent;
            }

            returnValue = current;
        }

        return returnValue;
    }

    /// <summary>
    /// Tells the object and the Input domain by name, then forgets the object; callers check that
    /// one is set first.
    /// </summary>
    private void EndDrag() {
        SendMessage(activeDragObject.name, "DragInputDidEnd");
        SendMessage("Input", "DragDidEnd", activeDragObject.name);
        activeDragObject = null;
    }

    private void StartDragOnObject(GameObject dragObject) {
        
        if (activeDragObject != null) {
            EndDrag();
        }

        activeDragObject = dragObject;

        SendMessage(activeDragObject.name, "DragInputDidStart");
        SendMessage("Input", "DragDidStart", activeDragObject.name);
    }

    private void TouchStart(Subscription sub) {
        Vector2 touchPos = sub.data[0].Read<Vector2>();

        Transform hitTransform = GetPlayfieldObjectAtScreenPos(touchPos);

        if (hitTransform != null) {
            StartDragOnObject(hitTransform.gameObject);
        }
    }

    private void TouchContinue(Subscription sub) {
        Vector2 touchPos = sub.data[0].Read<Vector2>();
        if (activeDragObject != null) {
            // The Vector2 becomes a screen point with z 0 for the conversion.
            SendMessage(activeDragObject.name, "DragInput", raycastCamera.ScreenToWorldPoint(touchPos));
        }
    }

    private void TouchEnd(Subscription sub) {
        if (activeDragObject != null) {
            EndDrag();
        }
    }
}
