/*
 * Flips an on/off switch when a rope hits it or when a chosen message arrives on its domain.
 * OnceOnly flips once, Toggle flips on every activation, and Timed flips and then flips back after
 * timer seconds. Each flip writes "SwitchPlatformActive" under the object's name and sends the on
 * or off message on the domain, which is customDomain or else the object's name. Activations are
 * separated by an activationCooldown gate.
 */
using UnityEngine;

[AddComponentMenu("PlayfieldComponents/Platforms/SwitchPlatform")]
public class SwitchPlatform : PlayfieldComponent {
    
    public enum SwitchState {
        On,
        Off,
    }
    
    public enum SwitchType {
        OnceOnly,
        Toggle,
        Timed,
    }
    
    public enum ActivationType {
        RopeHit,
        OnMessageReceipt,
    }
    
	public SwitchState switchState = SwitchState.Off;
	public SwitchType switchType;
	public ActivationType activationType;
    public float activationCooldown = 1;
    public float timer;
    public string customDomain = string.Empty;
    public string activationMessage = string.Empty;
    public string turnOnMessage = "SwitchDidTurnOn";
    public string turnOffMessage = "SwitchDidTurnOff";
    
    int toggleCount;
    float timerCurrent;
    bool canActivate = true; // RESPECT COOLDOWN
    
    void Start() {

        base.Start();

        string domain = customDomain.Length > 0 ? customDomain : name;
        
        // A message subscription is made only when both a message name is set and the activation
        // type is OnMessageReceipt.
        if (activationMessage.Length > 0)
            if (activationType == ActivationType.OnMessageReceipt)
                Subscribe(domain, activationMessage, Activate);

        Subscribe(name, "RopeThrownTo", RopeHit);
        Subscribe(name, "RopeDidRelease", ReleaseRope);
        
    } // Start
    
    void ToggleState() {
        
        string domain = customDomain.Length > 0 ? customDomain : name;
        
        toggleCount++;
        switchState = switchState == SwitchState.On ? SwitchState.Off : SwitchState.On;
        // This is the flag PlatformRenderer reads to play its on and off animations.
        BlackBoard.Write(name, "SwitchPlatformActive", switchState == SwitchState.On ? true : false);
        
        if (switchState == SwitchState.On)
            SendMessage(domain, turnOnMessage);
        else
            SendMessage(domain, turnOffMessage);
            
    } // ToggleState
    
    void Activate() {
        
        bool hasActivated = false;
        
        // Once past this check, the cooldown starts even if nothing toggled. A spent OnceOnly
        // switch still locks for activationCooldown seconds.
        if (!canActivate)
        return;
        
        switch (switchType) {
            
            case SwitchType.OnceOnly :
                if (toggleCount == 0) {
                    ToggleState();
                    hasActivated = true;
                }
                break;
                
            case SwitchType.Toggle :
                ToggleState();
                hasActivated = true;
                break;
                
            case SwitchType.Timed :
                // While a timed countdown runs, further activations are ignored.
                if (timerCurrent <= 0) { // REQUIRE COOLDOWN DURING TIMER
                    ToggleState();
                    hasActivated = true;
                    timerCurrent = timer;
                }
                break;
                
        } // switch
        
        // HANDLE COOLDOWN
        canActivate = false;
        Timer.Add(activationCooldown, ReallowActivation);
        
        // The activation message is sent again on the domain after a toggle. When this switch
        // listens for that same message, that can call Activate again, but it is blocked by the
        // cooldown set above.
        if (hasActivated)
            if (activationMessage.Length > 0) {
                string domain = customDomain.Length > 0 ? customDomain : name;
                SendMessage(domain, activationMessage);
            }
        
    } // Activate
    
    void ReallowActivation() {
        canActivate = true;
    } // ReallowActivation
    
    void RopeHit() {
        if (activationType == ActivationType.RopeHit)
            Activate();
    } // RopeHit
    
    void ReleaseRope() {} // IGNORE
    
    void Update() {
        
        if (switchType == SwitchType.Timed && timerCurrent > 0) {
            timerCurrent -= Time.deltaTime;
            // With timer = 5, the count goes below zero about 5 s later and the switch flips back.
            // With timer = 0 the countdown never starts, so there is no automatic flip back.
            if (timerCurrent < 0)
                ToggleState(); // TOGGLE (INDEPENDENT OF COOLDOWN)
        }
    } // Update
    
} // SwitchPlatform
