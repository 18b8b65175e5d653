/*
 * Hides the platform by moving it to z = -1000 and shows it by restoring its starting depth, in
 * response to turn-on, turn-off and toggle messages on its domain, announcing each change. A rope
 * hit asks the rope to follow the platform, and turning off sends "Died" to itself to release any
 * rope.
 */
using UnityEngine;

[AddComponentMenu("PlayfieldComponents/Platforms/TogglablePlatform")]
public class TogglablePlatform : PlayfieldComponent {
    
    public bool initiallyVisible = true;
    public string customDomain = string.Empty;
    public string turnOnMessageRecv = "TurnOn";
    public string turnOffMessageRecv = "TurnOff";
    public string turnOnMessageSend = "DidTurnOn";
    public string turnOffMessageSend = "DidTurnOff";
    public string toggleMessageRecv = "Toggle";
    public string toggleMessageSend = "DidToggle";
    
    float ourZdepth;
    bool visibilityState = true;
    
    void Start() {

        base.Start();

        string domain = customDomain.Length == 0 ? name : customDomain;
        Subscribe(name, "RopeThrownTo", RopeHit);
        Subscribe(domain, turnOnMessageRecv, TurnOn);
        Subscribe(domain, turnOffMessageRecv, TurnOff);
        Subscribe(domain, toggleMessageRecv, Toggle);
        
        // Depth is saved before any TurnOff, so TurnOn can restore it.
        ourZdepth = transform.position.z;
        // Starting hidden also sends the off message and "Died" during Start.
        if (!initiallyVisible)
            TurnOff();
        
    } // Start
        
    void RopeHit() {
        SendMessage("Rope", "FollowTarget", name);
    } // RopeHit
    
    void TurnOn() {
        Vector3 position = transform.position;
        position.z = ourZdepth;
        transform.position = position;
        visibilityState = true;
        
        if (turnOnMessageSend.Length > 0) {
            string domain = customDomain.Length == 0 ? name : customDomain;
            SendMessage(domain, turnOnMessageSend);
        }
    } // TurnOn
    
    void TurnOff() {
        Vector3 position = transform.position;
        // Pushes the platform far along z instead of deactivating it, so it keeps running and
        // still receives messages.
        position.z = -1000;
        transform.position = position;
        visibilityState = false;
        
        if (turnOffMessageSend.Length > 0) {
            string domain = customDomain.Length == 0 ? name : customDomain;
            SendMessage(domain, turnOffMessageSend);
        }
        
        // RELEASE ROPE
        SendMessage(name, "Died");
        
    } // TurnOff
    
    /// <summary>
    /// Toggle announces twice: the TurnOn or TurnOff message first, then the toggle message
    /// carrying the new visibility.
    /// </summary>
    void Toggle() {
        if (visibilityState == true)
            TurnOff();
        else
            TurnOn();
        
        if (toggleMessageSend.Length > 0) {
            string domain = customDomain.Length == 0 ? name : customDomain;
            SendMessage(domain, toggleMessageSend, visibilityState);
        }
    } // Toggle

} // TogglablPlatform
