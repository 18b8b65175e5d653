/*
 * Runs a talking-head dialogue: a list of entries, each typed out one character at a time into a
 * top or bottom text box beside a chosen head and speech bubble. Activate asks DialogueControl for
 * a turn. Run resets state, marks the dialog active and slides the box in 0.25 s later, and Update
 * then starts each entry when allowed. TypingFinished arms a wait for a click or a delay. A click
 * moves to the next entry, while a finished delay or the last click ends the dialog through
 * DialogFinished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TalkingHeadDialog : GameScript
{
    public enum Alignment
    {
        Top,
        Bottom
    }

    public enum DialogueType
    {
        Serial,
        SingleRandomComment
    }

    public enum MessageEvent
    {
        None,
        OnStart,
        OnFinish,
        OnInput
    }

    public enum Name
    {
        None,
        britney,
        gator,
        monkey,
        hp,
        telvarix,
        raltelin,
        alrevel
    }

    public enum BubbleStyle
    {
        None,
        normal_l,
        normal_m,
        normal_s,
        threat_l,
        threat_m,
        threat_s,
        tremble_l,
        tremble_m,
        tremble_s,
        whisp_l,
        whisp_m,
        whisp_s
    }

    /// <summary>
    /// One line of dialogue. Both delays are in seconds, and a delay timer starts only when its
    /// value is above 0; an unskipable delay takes the place of the skipable one.
    /// </summary>
    [Serializable]
    public class Entry
    {
        /// <summary>
        /// The name picks which head child to show and bubbleStyle which bubble child, both matched
        /// by substring under the talker that alignment selects.
        /// </summary>
        public Name name;
        public Alignment alignment;
        public BubbleStyle bubbleStyle;
        /// <summary>
        /// When true, the entry waits after typing for a mouse-button release before anything moves
        /// on.
        /// </summary>
        public bool isWaitingForInput;
        public bool isClearedWhenFinished;
        public float unskipableDelay;
        public float skipableDelay;
        /// <summary>
        /// Seconds between typed characters, used as the interval of the repeating typing timer.
        /// </summary>
        public float typingSpeed;
        /// <summary>
        /// Chooses when domain and message go through Dispatcher: at typing start, at typing end,
        /// on the click that ends the entry, or not at all.
        /// </summary>
        public MessageEvent messageEvent;

        public string dialog = String.Empty;
        public string domain = String.Empty;
        public string message = String.Empty;

        public void SendMessage()
        {
            Dispatcher.SendMessage(this.domain, this.message);
        }
    }

    public DialogueType dialogueType;
    /// <summary>
    /// Typed in list order, indexed by currentEntry; entry 0 is also read by Run and rewritten by
    /// DisplayMessage.
    /// </summary>
    public List<Entry> entries = new List<Entry>();

    /// <summary>
    /// Characters still to type for the current entry; Type removes one from the front on each
    /// tick.
    /// </summary>
    public string dialog = String.Empty;

    private Entry entry;
    private string text = String.Empty;
    /// <summary>
    /// Index of the entry being typed; it is -1 before the first, so StartTyping's increment lands
    /// on 0.
    /// </summary>
    private int currentEntry = -1;

    private bool _isActive;
    /// <summary>
    /// Setting it to true rewinds currentEntry to -1, so each activation types from the first
    /// entry.
    /// </summary>
    private bool isActive
    {
        get
        {
            return _isActive;
        }
        set
        {
            _isActive = value;
            if (value == true)
            {
                currentEntry = -1;
            }
        }
    }

    private bool isWaitingForInput = false;

    /// <summary>
    /// While a skipable timer runs, a click ends the dialog early; while an unskipable one runs,
    /// Update ignores all input.
    /// </summary>
    private Timer skipableDelayTimer;
    private Timer unskipableDelayTimer;

    private Timer typingTimer;
    private bool isTyping = false;
    /// <summary>
    /// Set by Run, and by InputReceived when another entry remains. Update starts an entry only
    /// while it is true, and StartTyping clears it.
    /// </summary>
    private bool canStartTyping = false;

    private GUIText top;
    private GUIText bottom;
    private GUIText guiText;

    private float aspectRatio;
    private Vector3 guiTextOffset;

    /// <summary>
    /// Positions of Talker_0 and Talker_1 for an orthographic size of 5; UpdateGUIPosition shifts
    /// their y to fit other sizes.
    /// </summary>
    private Vector3 originalTopAnchor = new Vector3(-5, 5.1f, 5);
    private Vector3 originalBottomAnchor = new Vector3(5, -5.1f, 5);
    private Vector3 bottomAnchor;
    private Vector3 topAnchor;

    private Transform talker_top;
    private Transform talker_bottom;
    private new Camera camera;

    // requests

    private void Start()
    {
        base.Start();

        // All four requests are subscribed under this object's own name, so each dialog object is
        // addressed separately.
        this.Subscribe(this.name, "Activate", this.Activate);
        this.Subscribe(this.name, "Run", this.Run);
        this.Subscribe(this.name, "Deactivate", this.DialogFinished);
        this.Subscribe(this.name, "DisplayMessage", this.DisplayMessage);

        // Any UI/ShowScreen message also ends the dialog.
        Subscribe("UI", "ShowScreen", DialogFinished);

        this.UpdateGUIPosition();
        Clear();

        DisableAllGraphics();
    }

    private void Update()
    {
        // Checks run in priority order: an unskipable delay blocks everything, a skipable delay
        // turns a click into an early finish, then comes waiting for a click, then starting the
        // next entry.
        if (this.isActive == false)
        {
            return;
        }

        if (this.unskipableDelayTimer != null)
        {
            return;
        }

        if (this.skipableDelayTimer != null)
        {
            if (Input.GetMouseButtonUp(0))
            {
                // A mouse-button release cuts the skipable delay short, ending the dialog as the
                // timer would have.
                this.SkipableDelayTimerFinished();
                this.skipableDelayTimer = null;
            }
            return;
        }

        if (this.isWaitingForInput == true && Input.GetMouseButtonUp(0))
        {
            this.InputReceived();
        }
        else if (this.isWaitingForInput == false)
        {
            // All three conditions keep a new entry from starting while one is typing, or before a
            // click or Run has allowed it.
            if (this.isTyping == false && this.typingTimer == null && this.canStartTyping == true)
            {
                this.StartTyping();
            }
        }
    }

    private void LateUpdate()
    {
        if (this.isActive == false)
        {
            return;
        }

        if (this.entry != null)
        {
            this.UpdateTextPosition(this.entry);
        }
    }

    private void UpdateTextPosition(Entry entry)
    {
    }

    /// <summary>
    /// Stretches text vertically by the aspect ratio ar. The top box is also scaled by 1 + (0.75 -
    /// ar), which is 1 at ar 0.75 and 0.9 at ar 0.85.
    /// </summary>
    private void UpdateTextScale()
    {
        float ar = this.aspectRatio;
        Vector3 scale = new Vector3(1, ar, 1);

        this.top.transform.localScale = scale * (1 + (0.75f - ar));
        this.bottom.transform.localScale = scale;
    }

    private void UpdateGUIPosition()
    {
        this.top = this.GetTopGUIText();
        this.bottom = this.GetBottomGUIText();

        // Width over height, e.g. a 480 by 640 screen gives 0.75.
        this.aspectRatio = (float)Screen.width / (float)Screen.height;

        this.talker_top = this.transform.Find("Talker_0");
        this.talker_bottom = this.transform.Find("Talker_1");

        this.camera = GameObject.Find("DialogCamera").camera;

        // The layout is fitted to the screen only in play mode; otherwise the camera, anchors and
        // text offset return to their values for size 5.
        if (Application.isPlaying)
        {
            // set camera
            float h = 5 / this.aspectRatio;
            // A half-height of 5 / aspect keeps the visible width at 10 units; aspect 0.75 gives h
            // of about 6.67.
            this.camera.orthographicSize = h;

            // set anchors
            Vector3 pos = this.originalTopAnchor;
            // The top anchor ends at y = h + 0.1 and the bottom one at -(h + 0.1); with h at 6.67,
            // both move 1.67 outward from 5.1 and -5.1.
            pos.y = pos.y - (5 - h);
            this.transform.Find("Talker_0").localPosition = pos;

            pos = this.originalBottomAnchor;
            pos.y = pos.y + (5 - h);
            this.transform.Find("Talker_1").localPosition = pos;

            this.guiTextOffset = new Vector3(0.36f, (this.aspectRatio / 100) * 8, 0);
            this.UpdateTextScale();
            this.talker_top.localScale = Vector3.one * (0.5f + (0.75f - this.aspectRatio));
        }
        else
        {
            // return orthographic camera size to original
            this.camera.orthographicSize = 5;

            // return anchors to original
            this.transform.Find("Talker_0").localPosition = this.originalTopAnchor;
            this.transform.Find("Talker_1").localPosition = this.originalBottomAnchor;

            // return GUIText to original position
            this.guiTextOffset = new Vector3(0.36f, 0.08f, 0);
        }
    }

    /// <summary>
    /// The given entry becomes the current one before the screen layout is recomputed.
    /// </summary>
    public void UpdateAllGUIElements(Entry entry)
    {
        this.entry = entry;

        this.UpdateGUIPosition();
        this.UpdateTextPosition(entry);
    }

    // -----------------------------------------------------
    private void StartTyping()
    {
        // Advances before reading, so currentEntry must be below entries.Count - 1 here;
        // InputReceived checks this before allowing another start.
        this.currentEntry++;
        this.entry = this.entries[currentEntry];

        // Heads and bubbles change only under the talker for this entry's alignment; the other
        // side keeps what it showed.
        this.EnableHeads(this.entry);
        this.EnableBubbles(this.entry);

        this.UpdateTextPosition(this.entry);

        if (this.entry.messageEvent == MessageEvent.OnStart)
        {
            this.entry.SendMessage();
        }

        if (this.entry.alignment == Alignment.Top)
        {
            this.guiText = this.top;
        }
        else
        {
            this.guiText = this.bottom;
        }

        this.dialog = entry.dialog;
        this.text = String.Empty;
        this.guiText.text = String.Empty;

        this.isTyping = true;
        this.canStartTyping = false;
        // Typing begins 0.1 s later. TimerStartTyping checks typingTimer so it never adds a second
        // repeating timer, and isTyping so a dialog finished meanwhile stays empty.
        Timer.Add(0.1f, TimerStartTyping);
    }

    private void TimerStartTyping()
    {
        if (this.typingTimer == null && this.isTyping == true)
        {
            // The repeating timer calls Type every typingSpeed seconds until TypingFinished
            // removes it.
            this.typingTimer = Timer.Add(this.entry.typingSpeed, Type, true);
        }
    }
    // -----------------------------------------------------

    private void InputReceived()
    {
        this.isWaitingForInput = false;

        if (this.entry.isClearedWhenFinished == true)
        {
            this.Clear();
        }

        if (this.entry.messageEvent == MessageEvent.OnInput)
        {
            this.entry.SendMessage();
        }

        // Update types the next entry; after the last one the dialog is finished.
        if (this.currentEntry + 1 < this.entries.Count)
        {
            this.canStartTyping = true;
        }
        else
        {
            this.DialogFinished();
        }
    }

    public void TypingFinished()
    {
        if (this.typingTimer != null)
        {
            // Removing and nulling the typing timer is what lets Update start a later entry,
            // because Update requires typingTimer to be null.
            this.typingTimer.Remove();
            this.typingTimer = null;
        }

        this.isTyping = false;

        // If the entry's flag is set, Update waits for a click. If it is not set and no delay is
        // armed, Update stays idle until Run or a finish request arrives.
        this.isWaitingForInput = this.entry.isWaitingForInput;

        // The text is cleared at once only when nothing follows that would keep it on screen: no
        // click to wait for and no delay.
        if (this.isWaitingForInput == false && this.entry.isClearedWhenFinished == true && this.entry.skipableDelay == 0f && this.entry.unskipableDelay == 0f)
        {
            this.Clear();
        }

        // When either delay runs out, it ends the whole dialog through DialogFinished instead of
        // moving to another entry.
        if (this.entry.skipableDelay > 0 && this.entry.unskipableDelay <= 0)
        {
            this.skipableDelayTimer = Timer.Add(this.entry.skipableDelay, this.SkipableDelayTimerFinished);
        }

        if (this.entry.unskipableDelay > 0)
        {
            this.unskipableDelayTimer = Timer.Add(this.entry.unskipableDelay, this.UnskipableDelayTimerFinished);
        }

        if (this.entry.messageEvent == MessageEvent.OnFinish)
        {
            this.entry.SendMessage();
        }
    }

    private void UnskipableDelayTimerFinished()
    {
        if (this.entry.isClearedWhenFinished == true)
        {
            this.Clear();
        }

        if (this.unskipableDelayTimer != null)
        {
            this.unskipableDelayTimer.Remove();
        }
        this.unskipableDelayTimer = null;

        this.DialogFinished();
    }

    private void SkipableDelayTimerFinished()
    {
        if (this.entry.isClearedWhenFinished == true)
        {
            this.Clear();
        }

        // Reached both from the timer and from a click in Update; removing the timer in both cases
        // means it cannot fire again after a click.
        this.skipableDelayTimer.Remove();
        this.skipableDelayTimer = null;

        this.DialogFinished();
    }

    private void SendFinish()
    {
        // Sends this object's name as data, like DialogueRequest and DialogueDidStart.
        this.SendMessage("DialogueControl", "DialogueDidFinish", this.name);
    }

    /// <summary>
    /// Slides the box to x = -10 over 1 s regardless of timescale, and stops the typing and delay
    /// timers. The finish messages go out once, when the dialog is active.
    /// </summary>
    public void DialogFinished()
    {
        this.Clear();
        iTween.MoveTo(this.gameObject, iTween.Hash("x", -10, "Time", 1, "ignoretimescale", true));

        // Rewinding here keeps a later Run or Update from resuming the old entry sequence.
        this.currentEntry = -1;
        this.isWaitingForInput = false;

        if (this.typingTimer != null)
        {
            this.typingTimer.Remove();
            this.typingTimer = null;
        }

        if (this.skipableDelayTimer != null)
        {
            this.skipableDelayTimer.Remove();
            this.skipableDelayTimer = null;
        }

        if (this.unskipableDelayTimer != null)
        {
            this.unskipableDelayTimer.Remove();
            this.unskipableDelayTimer = null;
        }

        this.isTyping = false;

        // Because of this check, a second finish call, such as Deactivate after a delay has
        // already ended the dialog, sends nothing.
        if (this.isActive == true)
        {
            this.isActive = false;
            // The bar is hidden before the finish, which may start the next queued dialogue.
            this.SendMessage("GUICommentBar", "Hide");
            this.SendFinish();
        }
    }

    // -----------------------------------------------------

    public void Clear()
    {
        // Empties both boxes, not just guiText, since either side may still hold the last text
        // shown.
        this.text = String.Empty;
        this.top.text = String.Empty;
        this.bottom.text = String.Empty;
    }

    public GUIText GetTopGUIText()
    {
        return this.transform.Find("Dialog_0_Top").GetComponent<GUIText>();
    }

    public GUIText GetBottomGUIText()
    {
        return this.transform.Find("Dialog_1_Bottom").GetComponent<GUIText>();
    }

    // -----------------------------------------------------

    private void DisableAllGraphics()
    {
        // Deactivates every child of both talkers, so no head or bubble shows until an entry
        // enables one.
        foreach (Transform t in this.transform.Find("Talker_0"))
        {
            t.gameObject.SetActiveRecursively(false);
        }

        foreach (Transform t in this.transform.Find("Talker_1"))
        {
            t.gameObject.SetActiveRecursively(false);
        }
    }

    public void EnableBubbles(Entry entry)
    {
        if (entry.alignment == Alignment.Top)
        {
            this.ToggleBubbleOnOff(this.transform.Find("Talker_0"), entry.bubbleStyle);
        }
        else
        {
            this.ToggleBubbleOnOff(this.transform.Find("Talker_1"), entry.bubbleStyle);
        }
    }

    private void ToggleBubbleOnOff(Transform parent, BubbleStyle bubbleStyle)
    {
        // Among children whose name contains bubble, only those whose name also contains the style
        // text stay active; e.g. style normal_m keeps any bubble child named with normal_m.
        foreach (Transform t in parent)
        {
            if (t.name.Contains("bubble"))
            {
                t.gameObject.SetActiveRecursively(t.name.Contains(bubbleStyle.ToString()));
            }
        }
    }

    public void EnableHeads(Entry entry)
    {
        if (entry.alignment == Alignment.Top)
        {
            this.ToggleHeadOnOff(this.transform.Find("Talker_0"), entry.name);
        }
        else
        {
            this.ToggleHeadOnOff(this.transform.Find("Talker_1"), entry.name);
        }
    }

    private void ToggleHeadOnOff(Transform parent, Name name)
    {
        foreach (Transform t in parent)
        {
            // Heads follow the same substring rule, with the Name value's text, such as gator,
            // picking which head children stay active.
            if (t.name.Contains("head"))
            {
                t.gameObject.SetActiveRecursively(t.name.Contains(name.ToString()));
            }
        }
    }

    // -----------------------------------------------------

    public void Run()
    {
        // Running again while still typing first closes the current entry, which may send its
        // OnFinish message, and any delay it arms is removed below. Otherwise the comment bar is
        // shown.
        if (this.isTyping == true)
        {
            this.TypingFinished();
        }
        else
        {
            this.SendMessage("GUICommentBar", "Show");
        }

        this.Clear();
        this.dialog = this.entries[0].dialog;
        this.canStartTyping = true;

        if (this.typingTimer != null)
        {
            this.typingTimer.Remove();
        }

        if (this.skipableDelayTimer != null)
        {
            this.skipableDelayTimer.Remove();
        }

        if (this.unskipableDelayTimer != null)
        {
            this.unskipableDelayTimer.Remove();
        }

        this.typingTimer = null;
        this.skipableDelayTimer = null;
        this.unskipableDelayTimer = null;

        // The slide-in comes 0.25 s later, but Update can start typing entry 0 on the next frame.
        Timer.Add(0.25f, TimedActivation);

        this.SendMessage("DialogueControl", "DialogueDidStart", this.name);

        // Set last, through the property, so currentEntry returns to -1 and Update starts from the
        // first entry.
        this.isActive = true;
    }

    private void Activate()
    {
        // Only asks DialogueControl for a turn; nothing here starts the dialog.
        this.SendMessage("DialogueControl", "DialogueRequest", this.name);
    }

    /// <summary>
    /// Replaces the first entry's text with data index 0, and the change stays in entries for later
    /// runs. The box slides in at once, without Run's 0.25 s wait. It sets isActive but not
    /// canStartTyping.
    /// </summary>
    private void DisplayMessage(Subscription subscription)
    {
        this.entries[0].dialog = subscription.data[0].Read<string>();
        iTween.MoveTo(this.gameObject, iTween.Hash("x", 0, "easetype", "bounce", "Time", 0.5f, "ignoretimescale", true));
        isActive = true;
    }

    private void Type()
    {
        // An empty buffer means every character has been typed, so this tick ends typing instead
        // of adding one.
        if (this.dialog == String.Empty)
        {
            this.TypingFinished();
            return;
        }

        // Each tick moves one character from the front of dialog to the end of text: Hi shows H,
        // then Hi, and the third tick finishes.
        this.text += this.dialog[0];
        this.dialog = this.dialog.Remove(0, 1);
        this.guiText.text = this.text;
    }

    private void TimedDisableGraphics()
    {
        // Does nothing if a dialog has become active again in the meantime, so its graphics stay
        // shown.
        if (isActive == true)
        {
            return;
        }
        this.DisableAllGraphics();
    }

    private void TimedActivation()
    {
        // A dialog finished before its slide-in stays off screen.
        if (isActive == false)
        {
            return;
        }

        // Snapping to x = -10 first makes the bounce start off screen, wherever the box was.
        Vector3 pos = this.transform.position;
        pos.x = -10;
        this.transform.position = pos;
        iTween.MoveTo(this.gameObject, iTween.Hash("x", 0, "easetype", "bounce", "Time", 0.5f, "ignoretimescale", true));

        // The backing field, so the entry already started is not rewound.
        _isActive = true;

        // activated model early if next entry does not interrupt this one: it talks on the other side
        if (this.entries.Count > 1 && this.entries[0].alignment != this.entries[1].alignment)
        {
            this.EnableBubbles(this.entries[1]);
            this.EnableHeads(this.entries[1]);
        }

        // if there are more than one comments, the next is shown early only when it talks on the
        // other side; on this side it would interrupt this one
        if (this.entries.Count > 1 && this.entries[0].alignment != this.entries[1].alignment)
        {
            this.EnableBubbles(this.entries[1]);
            this.EnableHeads(this.entries[1]);
        }
    }
}
