/*
 * Turns mouse, keyboard, axis and touch input into messages on the Input domain and values on the
 * blackboard. A DpadState models a virtual stick that can appear where a touch starts on the left
 * half of the screen. A PanningState tracks two fingers whose average position drives Pan
 * messages. RecreateDpad rebuilds both from blackboard settings at start, on level load and when
 * d-pad properties refresh. Each frame Update feeds input through them: on desktop the mouse
 * drives the stick, the z key its button and the axes a simulated two-finger pan; on phones each
 * touch goes to the stick, its button or the pan.
 */
using UnityEngine;

public class GeneralInput : GameScript {

    /// <summary>
    /// Keeps fingers in fixed slots, with -1 marking a free slot. A pan is active only while every
    /// slot holds a finger.
    /// </summary>
    private class PanningState {
        internal struct PanTouch {
            public int identifier;
            public Vector2 position;
            public PanTouch(int id, Vector2 pos) {
                identifier = id;
                position = pos;
            }
        }

        /// <summary>
        /// Count of filled slots, raised by AddPanTouch and lowered by RemovePanTouch.
        /// </summary>
        private int activeTouches;
        private int requiredTouches;
        private int[] touchIdentifiers;
        private Vector2[] touchPositions;
        private PanTouch[] touches;

        private Vector2 panOrigin;
        private Vector2 previousPanPosition;

        /// <summary>
        /// Edge flags: ProcessPanningTouchActual sets them and SendEvents clears them, so each
        /// start and finish is reported once.
        /// </summary>
        private bool panBecameActive;
        private bool panFinished;

        private float panStartTime;
        public PanningState(int req_touches) {
            requiredTouches = req_touches;

            touchIdentifiers = new int[req_touches];
            touches = new PanTouch[req_touches];

            for (int i = 0; i < req_touches; i++) {
                touches[i] = new PanTouch(-1, Vector2.zero);
            }

            ResetPan();
        }

        public bool panActive {
            get {
                return activeTouches == requiredTouches;
            }
        }
        /// <summary>
        /// Average of the slot positions. For example, fingers at (100,200) and (300,400) give
        /// (200,300).
        /// </summary>
        public Vector2 panPosition {
            get {
                if (!panActive) { return Vector2.zero; }

                Vector2 sum = Vector2.zero;
                for (int i = 0; i < requiredTouches; i++) {
                    sum += touches[i].position;
                }

                return sum / requiredTouches;
            }
        }

        /// <summary>
        /// Origin minus current position, so moving right gives a negative x. For example, origin
        /// (200,300) and now (250,300) give (-50,0).
        /// </summary>
        public Vector2 panOffset {
            get {
                if (!panActive) { return Vector2.zero; }
                return panOrigin - panPosition;
            }
        }

        /// <summary>
        /// Returns the slot it used, or returns -1 with no change when the count is already at
        /// requiredTouches.
        /// </summary>
        private int AddPanTouch(int fingerId, Vector2 position) {
            if (activeTouches >= requiredTouches) { return -1; }
            int index = FirstEmptyIndex();
            touches[index].identifier = fingerId;
            touches[index].position = position;
            activeTouches++;
            return index;
        }

        /// <summary>
        /// An id that no slot holds is ignored.
        /// </summary>
        private void RemovePanTouch(int fingerId) {
            int index = IndexForId(fingerId);
            if (index != -1) {
                touches[index].identifier = -1;
                touches[index].position = Vector2.zero;

                activeTouches--;
            }
        }

        private int FirstEmptyIndex() {
            for (int i = 0; i < requiredTouches; i++) {
                if (touches[i].identifier == -1) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns -1 at once when no slot is counted as filled.
        /// </summary>
        private int IndexForId(int id) {
            if (activeTouches == 0) { return -1; }
            for (int i = 0; i < requiredTouches; i++) {
                if (touches[i].identifier == id) {
                    return i;
                }
            }
            return -1;
        }

        public bool IsPanningTouch(Touch t) {
            int index = IndexForId(t.fingerId);
            if (index != -1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Applies one finger event. Began claims a free slot for a finger not yet held. Moved and
        /// Stationary update a held finger. Ended and Canceled free its slot. It then compares
        /// panActive before and after: losing it sets panFinished, and gaining it sets
        /// panBecameActive and records the origin, previous position and start time.
        /// </summary>
        public void ProcessPanningTouchActual(int fingerId, TouchPhase phase, Vector2 position) {
            int index = -1;
            bool previouslyActive = panActive;

            index = IndexForId(fingerId);

            switch (phase) {
                case TouchPhase.Began:
                    if (activeTouches < requiredTouches) {
                        if (index == -1) {
                            index = AddPanTouch(fingerId, position);
                        }
                    }
                    break;
                case TouchPhase.Moved:
                case TouchPhase.Stationary:
                    if (index != -1) {
                        touches[index].position = position;
                    }
                    break;
                case TouchPhase.Canceled:
                case TouchPhase.Ended:
                    if (index != -1) {
                        RemovePanTouch(fingerId);
                    }
                    break;
            }

            bool currentlyActive = panActive;
            if (previouslyActive != currentlyActive && !currentlyActive) {
                panFinished = true;
            }

            if (previouslyActive != currentlyActive && currentlyActive) {
                panBecameActive = true;
                // Origin and previous position start equal, so the first Pan after activation has
                // zero offset and zero step.
                panOrigin = panPosition;

                previousPanPosition = panOrigin;

                panStartTime = Time.time;
            }
        }

        public void ProcessPanningTouch(Touch t) {
            ProcessPanningTouchActual(t.fingerId, t.phase, t.position);
        }

        /// <summary>
        /// While the pan is inactive only PanDidFinish is sent, once, at the last sent position.
        /// </summary>
        public void SendEvents() {
            if (!panActive) {
                if (panFinished) {
                    Dispatcher.SendMessage("Input", "PanDidFinish",
                        previousPanPosition,
                        Time.time - panStartTime);
                    panFinished = false;
                }
                return;
            }

            // If the pan ended and restarted since the last call, PanDidStart is dropped and only
            // PanDidFinish goes out below, after the Pan.
            if(panFinished && panBecameActive){
                panBecameActive = false;
            }

            // Sends the current position, the origin, the total offset, the step since the last
            // Pan, and the seconds since the start. For example, origin (200,200), previous
            // (210,200) and now (215,200) give offset (-15,0) and step (5,0).
            Dispatcher.SendMessage("Input", "Pan",
                panPosition,
                panOrigin,
                panOrigin - panPosition,
                panPosition - previousPanPosition,
                Time.time - panStartTime);

            // Stored so the next step, and a later PanDidFinish sent while inactive, use this
            // frame's position.
            previousPanPosition = panPosition;

            if (panBecameActive) {
                Dispatcher.SendMessage("Input", "PanDidStart",
                    panOrigin,
                    panStartTime);
            }

            if (panFinished) {
                Dispatcher.SendMessage("Input", "PanDidFinish",
                    panPosition,
                    Time.time - panStartTime);
            }

            // Written only on frames where the pan is active, because the inactive case returned
            // above.
            BlackBoard.Write("PanInput", "TouchCount", activeTouches);
            panFinished = false;
            panBecameActive = false;
        }

        public void ResetPan() {
            for (int i = 0; i < requiredTouches; i++) {
                touches[i].identifier = -1;
                touches[i].position = Vector2.zero;
            }

            panFinished = false;
            panBecameActive = false;
        }
    }

    /// <summary>
    /// Virtual stick state: where it is centred, how far it can be pushed, which fingers hold it
    /// and its button, and whether the button is down.
    /// </summary>
    private class DpadState {
        public bool active;//controls whether the dpad is visible

        public Vector3 initialPosition;
        public Vector3 buttonPosition;

        public float sensitivity;
        public float radius;
        public float deadZone;

        public int touchIdentifier;
        public int buttonIdentifier;

        private bool _buttonState;
        private float buttonDownTime;

        public DpadState(float radius, float sensitivity, float deadzoneLength) {
            active = true;
            _buttonState = false;
            initialPosition = Vector3.zero;
            this.radius = radius;
            this.sensitivity = sensitivity;
            this.deadZone = deadzoneLength;
            touchIdentifier = int.MaxValue;
            // Publishes radius and dead zone at construction, so each RecreateDpad also sends
            // DpadAttributesDidChange.
            BlackBoard.Write("Dpad", "ControlCircleRadius", this.radius);
            BlackBoard.Write("Dpad", "DeadZonePercentage", this.deadZone);

            Dispatcher.SendMessage("Input", "DpadAttributesDidChange", this.radius, this.deadZone);
        }

        /// <summary>
        /// The setter sends DpadButtonDidPress and records the press time only on a false-to-true
        /// change. It sends DpadButtonDidRelease and clears buttonIdentifier only on a
        /// true-to-false change. Setting the same value again sends nothing.
        /// </summary>
        public bool buttonState {
            get {
                return this._buttonState;
            }
            set {
                if (value && !this.buttonState) {
                    this.buttonDownTime = Time.time;
                    Dispatcher.SendMessage("Input", "DpadButtonDidPress", value);
                }

                if (!value && this.buttonState) {
                    Dispatcher.SendMessage("Input", "DpadButtonDidRelease", value);
                    this.buttonIdentifier = -1;
                }

                this._buttonState = value;
            }
        }

        /// <summary>
        /// Acts only on a change. Hiding first sends one last Dpad event at the centre, which
        /// reports zero movement, then DpadBecameInvisible; showing sends DpadBecameVisible.
        /// </summary>
        public void SetActive(bool visible) {
            if (visible != active) {
                string message = "DpadBecameInvisible";
                active = visible;
                if (active) {
                    message = "DpadBecameVisible";
                } else {
                    SendEventsWithPosition(initialPosition);
                }
                Dispatcher.SendMessage("Input", message, initialPosition);
            }
        }

        /// <summary>
        /// Inside radius times deadZone, every value reads zero. Beyond it, each axis is clamped to
        /// plus or minus radius on its own, so the reach is a square, and then divided by radius.
        /// For example, radius 100, deadZone 0.2 and offset (150,-30): magnitude about 153 is at
        /// least 20, so clamped is (100,-30) and normalized is (1,-0.3).
        /// </summary>
        public void SendEventsWithPosition(Vector3 pos) {
            Vector2 normalizedDifference;
            // The Vector3 difference is narrowed to x and y.
            Vector2 absoluteDifference = pos - initialPosition;
            Vector2 clampedDifference;

            if (absoluteDifference.magnitude < radius * deadZone) {
                normalizedDifference = Vector2.zero;
                clampedDifference = Vector2.zero;
            } else {
                clampedDifference =
                    new Vector2(
                        Mathf.Clamp(absoluteDifference.x, -1.0f * radius, 1.0f * radius),
                        Mathf.Clamp(absoluteDifference.y, -1.0f * radius, 1.0f * radius));

                // With radius 0, every clamped axis is 0, and these checks give 0 instead of 0/0.
                normalizedDifference = new Vector2(
                    clampedDifference.x != 0.0f ? clampedDifference.x / radius : 0.0f,
                    clampedDifference.y != 0.0f ? clampedDifference.y / radius : 0.0f);
            }

            Dispatcher.SendMessage("Input", "Dpad",
                    normalizedDifference,
                    absoluteDifference,
                    initialPosition,
                    pos,
                    clampedDifference);
            // While the button is held, every call also sends the hold duration and the press
            // time.
            if (_buttonState) {
                Dispatcher.SendMessage("Input", "DpadButtonHeld",
                    Time.time - buttonDownTime, buttonDownTime);
            }

            BlackBoard.Write("Dpad", "AbsoluteDifference", absoluteDifference);
            BlackBoard.Write("Dpad", "ClampedDifference", clampedDifference);
            BlackBoard.Write("Dpad", "Normalized", normalizedDifference);
            BlackBoard.Write("Dpad", "ButtonState", _buttonState);
            BlackBoard.Write("Dpad", "ButtonDownTime", buttonDownTime);
        }
    }

    private DpadState dpadState;
    private PanningState panningState;

    private Vector2 virtualPanDistance;
    private DpadProperties.DpadControlScheme padControlScheme;
    private DpadProperties.RopeControlScheme ropeControlScheme;
    private Subscription messageDisableSub;

    // Use this for initialization
    void Start() {
        base.Start();
        Subscribe("Game", "LoadLevel", RecreateDpad);
        Subscribe("Dpad", "DpadPropertiesDidRefresh", RecreateDpad);
        RecreateDpad();
    }

    /// <summary>
    /// Builds a visible stick with sensitivity 0 and hides it at once, so each rebuild also sends
    /// one zero Dpad event and DpadBecameInvisible. It also makes a fresh two-finger pan state and
    /// clears the simulated pan, dropping any finger or pan in progress.
    /// </summary>
    private void RecreateDpad() {
        padControlScheme = (DpadProperties.DpadControlScheme)BlackBoard.Read<int>("Dpad", "DpadControlScheme");
        ropeControlScheme = (DpadProperties.RopeControlScheme)BlackBoard.Read<int>("Dpad", "RopeControlScheme");
        float radius = BlackBoard.Read<float>("Dpad", "DeviceConfigRadius");
        float deadZone = BlackBoard.Read<float>("Dpad", "DeviceConfigDeadZone");
        dpadState = new DpadState(radius, 0f, deadZone);
        dpadState.SetActive(false);

        panningState = new PanningState(2);

        virtualPanDistance = Vector2.zero;
    }

    /// <summary>
    /// With no d-pad scheme it does nothing and returns false. Otherwise a visible stick reports
    /// the position, and a hidden one is recentred there. The result says whether the point lies
    /// left of screen centre; for example, with width 1024, x 400 gives true and x 600 gives false.
    /// Callers pass it to SetActive.
    /// </summary>
    private bool HandleDPadAtPosition(Vector2 position) {
        if(padControlScheme == DpadProperties.DpadControlScheme.None){
            return false;
        }
        if (dpadState.active) {
            dpadState.SendEventsWithPosition(position);
        } else {
            dpadState.initialPosition = position;
        }

        if (position.x < (Screen.width / 2)) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Ignored under the TouchToTarget rope scheme. A new finger presses the button and becomes its
    /// owner, and only that owner's end or cancel releases it.
    /// </summary>
    private void HandleDpadButtonTouch(Touch touch) {
        if(ropeControlScheme == DpadProperties.RopeControlScheme.TouchToTarget){
            return;
        }
        if (touch.phase == TouchPhase.Began) {
            dpadState.buttonState = true;
            dpadState.buttonIdentifier = touch.fingerId;
            SendMessage("Input", "DpadButton", (Vector3)touch.position);
        }

        if ((touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended)
            && dpadState.buttonIdentifier == touch.fingerId
            && dpadState.buttonState) {
            dpadState.buttonState = false;
        }
    }

    // Update is called once per frame
    void Update() {

        if (messageDisableSub != null) {
            return;
        }

        if (Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer
            || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXWebPlayer) {
            Vector2 pos = Input.mousePosition;
            // The z key works the stick's button without a finger; its press also sends DpadButton
            // at the mouse position.
            if (Input.GetKeyDown("z")) {
                SendMessage("Input", "DpadButton", (Vector3)pos);
                dpadState.buttonState = true;
            }
            if (Input.GetKeyUp("z")) {
                dpadState.buttonState = false;
            }
            // A click shows the stick, centred at the click, only on the left half. The mouse is
            // reported as finger 1.
            if (Input.GetMouseButtonDown(0)) {
                dpadState.SetActive(HandleDPadAtPosition(pos));
                SendMessage("Input", "TouchDidStart", pos, 1);
            }
            if (Input.GetMouseButton(0)) {
                if (dpadState.active) {
                    HandleDPadAtPosition(pos);
                }
                SendMessage("Input", "Touch", pos, 1);
            }
            if (Input.GetMouseButtonUp(0)) {
                SendMessage("Input", "TouchDidEnd", pos, 1);
                if (dpadState.active) {
                    dpadState.SetActive(false);
                }
            }

            float xAxis = Input.GetAxis("Horizontal");
            float yAxis = Input.GetAxis("Vertical");

            TouchPhase phase = TouchPhase.Canceled;

            // Axis input moves fake fingers 1 and 2 together from (200,200), the two a pan needs;
            // starting sends Began, release sends Ended.
            if (xAxis == 0 && yAxis == 0) {
                // With the axes idle and no distance built up, the phase stays Canceled, which
                // changes nothing for fingers that hold no slot.
                if (virtualPanDistance != Vector2.zero) {
                    phase = TouchPhase.Ended;
                    virtualPanDistance = Vector2.zero;
                }
            } else {
                phase = TouchPhase.Moved;
                if (virtualPanDistance == Vector2.zero) {
                    phase = TouchPhase.Began;
                }
                // Axis values add up each frame. For example, holding right at 1 gives fake
                // fingers at (201,200), then (202,200), then (203,200); the pan origin is
                // (201,200), so the offset becomes (-2,0).
                virtualPanDistance += new Vector2(xAxis, yAxis);
            }

            panningState.ProcessPanningTouchActual(1, phase, new Vector2(200, 200) + virtualPanDistance);
            panningState.ProcessPanningTouchActual(2, phase, new Vector2(200, 200) + virtualPanDistance);
            panningState.SendEvents();

            // Scaled by pi, so full right writes about 3.14.
            BlackBoard.Write("Input", "Horizontal", Input.GetAxis("Horizontal") * Mathf.PI);
            BlackBoard.Write("Input", "Vertical", Input.GetAxis("Vertical") * Mathf.PI);
        }
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) {
            if (Input.touchCount > 0) {
                for (int i = 0; i < Input.touchCount; i++) {
                    Touch t = Input.touches[i];

                    Vector2 position = t.position;
                    // If no stick is shown, a starting finger shows it when the finger lands on
                    // the left half, and otherwise presses the button. Its id is recorded as the
                    // stick's finger either way. When the stick is already shown, the new finger
                    // goes to the button.
                    if (t.phase == TouchPhase.Began) {
                        if (!dpadState.active) {
                            dpadState.SetActive(HandleDPadAtPosition(position));
                            dpadState.touchIdentifier = t.fingerId;
                            if (!dpadState.active) {
                                HandleDpadButtonTouch(t);
                            }
                        } else {
                            HandleDpadButtonTouch(t);
                        }
                    }

                    // The fingers holding the d-pad or its button steer; only the others pan.
                    if (!(dpadState.active && t.fingerId == dpadState.touchIdentifier)
                        && !(dpadState.buttonState && t.fingerId == dpadState.buttonIdentifier)) {
                        panningState.ProcessPanningTouch(t);
                    }

                    // Plain touch messages, button release and stick tracking run only while no
                    // pan is active.
                    if (!panningState.panActive) {
                        if (t.phase == TouchPhase.Began) {
                            SendMessage("Input", "TouchDidStart", position, t.fingerId);
                        }
                        if (t.phase == TouchPhase.Stationary || t.phase == TouchPhase.Moved) {
                            SendMessage("Input", "Touch", position, t.fingerId);
                        }
                        if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
                            HandleDpadButtonTouch(t);
                            SendMessage("Input", "TouchDidEnd", position, t.fingerId);
                        }
                        // The stick's own finger moves it or, on end or cancel, hides it.
                        if (t.fingerId == dpadState.touchIdentifier) {
                            if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
                                dpadState.SetActive(false);
                            } else {
                                HandleDPadAtPosition(position);
                            }
                        }
                    }
                }
            }
            // Sent once after all touches, so Pan reflects every finger moved this frame.
            panningState.SendEvents();

            // Tilt becomes horizontal input: acceleration x on iPhone and negated acceleration y
            // on Android, both scaled by pi.
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                BlackBoard.Write("Input", "Horizontal", Input.acceleration.x * Mathf.PI);
            }

            if (Application.platform == RuntimePlatform.Android) {
                BlackBoard.Write("Input", "Horizontal", -Input.acceleration.y * Mathf.PI);
            }
        }
    }
}
