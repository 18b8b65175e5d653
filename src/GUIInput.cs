/*
 * Turns mouse input on desktop and in the editor, and touches on phones, into TouchDidStart, Touch
 * and TouchDidEnd messages. Each message goes to the name of the object hit on the GUI layer, and
 * again to the GUI domain with that name added. A DisableUntilMessage request mutes all of this
 * until a chosen message arrives. Every frame that is not muted writes the camera's orthographic
 * size to the blackboard.
 */
using UnityEngine;

public class GUIInput : GameScript {

    public Camera camera;

    /// <summary>
    /// Non-null while input is muted; it holds the subscription that will reopen input.
    /// </summary>
    private Subscription messageDisableSub;

    /// <summary>
    /// Runs when the awaited message arrives: it unsubscribes and clears the field, so Update
    /// resumes next frame.
    /// </summary>
    private void DisableUntilMessageCallback(Subscription subscription){
        if(messageDisableSub != null){
            Dispatcher.UnSubscribe(messageDisableSub);
            messageDisableSub = null;
        }
    }

    /// <summary>
    /// Reads the domain and message to wait for from the first two data items. A second request
    /// replaces the first, so only the latest pair ends the mute.
    /// </summary>
    private void DisableUntilMessage(Subscription subscription){
        var disableDomain = subscription.data[0].Read<string>();
        var disableMessage = subscription.data[1].Read<string>();

        if(messageDisableSub != null){
            Dispatcher.UnSubscribe(messageDisableSub);
        }

        messageDisableSub = new Subscription(disableDomain, disableMessage, DisableUntilMessageCallback);

        Dispatcher.Subscribe(messageDisableSub);
    }

    // Use this for initialization
    void Start () {
        base.Start();

        Subscribe("GUIInput", "DisableUntilMessage", DisableUntilMessage);
    }
	
	// Update is called once per frame
	void Update () {

        //disabled until DisableUntilMessageCallback is called
        if(messageDisableSub != null){
            return;
        }

        // On the frame mouse button 0 goes down, both TouchDidStart and Touch are sent, in that
        // order.
        if (Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer
            || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
        {
            Vector2 pos = Input.mousePosition;
            if (Input.GetMouseButtonDown(0))
            {
                TouchDidStart(pos);
            }
            if (Input.GetMouseButton(0))
            {
                Touch(pos);
            }
            if(Input.GetMouseButtonUp(0))
            {
                TouchDidEnd(pos);
            }
        }
        // Each finger is handled on its own; Stationary counts as Touch and Canceled as an end.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            foreach (Touch t in Input.touches)
            {
                if (t.phase == TouchPhase.Began)
                {
                    TouchDidStart(t.position);
                }
                if ((t.phase == TouchPhase.Moved)
                    || (t.phase == TouchPhase.Stationary))
                {
                    Touch(t.position);
                }
                if ((t.phase == TouchPhase.Ended)
                    || (t.phase == TouchPhase.Canceled))
                {
                    TouchDidEnd(t.position);
                }
            }
        }
        BlackBoard.Write("GUI", "OrthographicSize", camera.orthographicSize);
	}

    /// <summary>
    /// The Subscription overloads read the screen position from the first data item, then do the
    /// same work as the Vector2 overloads.
    /// </summary>
    private void TouchDidStart(Subscription subscription){
        Vector2 position = subscription.data[0].Read<Vector2>();
        string objectName = Raycast(position);

        SendMessage(objectName,"TouchDidStart", position);
        
        SendMessage("GUI", "TouchDidStart", position, objectName);
    }

    private void TouchDidStart(Vector2 position){
        string objectName = Raycast(position);

        SendMessage(objectName, "TouchDidStart", position);

        SendMessage("GUI", "TouchDidStart", position, objectName);
    }

    private void Touch(Subscription subscription){
        Vector2 position = subscription.data[0].Read<Vector2>();
        string objectName = Raycast(position);

        SendMessage(objectName, "Touch", position);

        SendMessage("GUI", "Touch", position, objectName);
    }

    private void Touch(Vector2 position){
        string objectName = Raycast(position);

        SendMessage(objectName, "Touch", position);

        SendMessage("GUI", "Touch", position, objectName);
    }


    private void TouchDidEnd(Subscription subscription){
        Vector2 position = subscription.data[0].Read<Vector2>();
        string objectName = Raycast(position);

        SendMessage(objectName, "TouchDidEnd", position);

        SendMessage("GUI", "TouchDidEnd", position, objectName);
    }

    private void TouchDidEnd(Vector2 position){
        string objectName = Raycast(position);

        SendMessage(objectName, "TouchDidEnd", position);

        SendMessage("GUI", "TouchDidEnd", position, objectName);
    }

    /// <summary>
    /// Casts from the camera through the screen point with z 0, against the GUI layer only and with
    /// no distance limit. It returns the name of the nearest hit's transform, or an empty string on
    /// a miss.
    /// </summary>
    public string Raycast(Vector3 position){
        Ray ray = camera.ScreenPointToRay(position);
        RaycastHit hit;
        if(Physics.Raycast(ray, out hit, float.MaxValue, LayerUtils.GetLayerMask("GUI")) ){
            return hit.transform.name;
        }
        return string.Empty;
    }
}
