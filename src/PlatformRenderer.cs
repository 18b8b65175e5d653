/*
 * Animates the moving parts of a rope-grabbable platform. At Start it finds child transforms by
 * name substring, and each LateUpdate it drives whichever ones were found: a swinging hook, gears,
 * guide, pulleys, a spool held at its pivot, a swirl, breaking phases, switch animations and a
 * slippery release check. A "RopeThrownTo" message calls RopeConnected, which wakes the platform,
 * stores the rope's name and starts any breaking or bomb timers. "RopeDidRelease" calls Reset,
 * which restarts the free swing and a three-second sleep timer. Rope direction, switch state and
 * hook length pass through BlackBoard entries keyed by object names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlatformRenderer : PlayfieldComponent {
    
    Transform hookTransform;
    Transform gearCWTransform;
    Transform gearCCWTransform;
    Transform guideTransform;
    
    Transform pulleyCWTransform;
    Transform pulleyCCWTransform;
    
    /// <summary>
    /// originalPosition is the spawn position, which UpdateSpool compares against. previousPosition
    /// is last frame's position, set at the end of LateUpdate and in Reset, so gears, guide and
    /// pulleys animate only on frames where the platform moved.
    /// </summary>
    Vector3 originalPosition, previousPosition;
    
    /// <summary>
    /// Stays true only while Start runs, so the first-time setup block in Reset (slippery flip,
    /// hiding breakpoints 2 to 4) happens once.
    /// </summary>
    bool isStart = true;
    /// <summary>
    /// While true, UpdateHook leaves the hook frozen. RopeConnected clears it, and GoSleep sets it
    /// again three seconds after a Reset if no rope is attached.
    /// </summary>
    bool isSleeping = true;
    bool isConnected;
    Timer sleepTimer;
    
    /// <summary>
    /// Name of the attached rope, used both as a BlackBoard key and as a message target. Reset
    /// empties it.
    /// </summary>
    string connectedRope = string.Empty;
    Transform grabTransform;
    Transform spoolTransform;
    
    /// <summary>
    /// Speeds in degrees per second, scaled by Time.deltaTime. For example, 180 turns a gear half a
    /// revolution per second of movement.
    /// </summary>
    static float gearRotationSpeed = 180;
    static float pulleyRotationSpeed = 30;
    static float spoolPulleyRotationSpeedCW = 300;
    static float spoolPulleyRotationSpeedCCW = 30;
    /// <summary>
    /// hookAngle is in degrees, signed from straight down, with leftward positive as Reset derives
    /// it. hookVelocity is added once per frame, not per second.
    /// </summary>
    float hookVelocity;
    float hookAngle;
    Transform hookEndpointTransform;
    
    Vector3 hookDirection = Vector3.down;
    Vector3 guideDirection = Vector3.up;
    
    float gearRotation;
    float pulleyRotation;
    
    Transform spoolPivot;
    Vector3 spoolPivotOriginalPosition;
    Transform wireconnectSource, wireconnectTarget;
    float spoolPulleyRotation;
        
    // Breaking    
    int breakingPhase = 1;
    /// <summary>
    /// Phases run 1 to 4. UpdateBreakpoints acts only when breakingPhase differs from
    /// breakingPreviousPhase, so both start equal.
    /// </summary>
    int breakingPreviousPhase = 1;
    /// <summary>
    /// Seconds between break phases. The timer is paused by Reset and played by RopeConnected, so
    /// the countdown only advances while a rope is attached.
    /// </summary>
    static float breakingDelay = 3;
    Timer breakingPhaseTimer;
    Transform breakpoint1Transform, breakpoint2Transform, breakpoint3Transform, breakpoint4Transform;
    Transform breakpointEndpoint1Transform, breakpointEndpoint2Transform, breakpointEndpoint3Transform;
    
    // Swirl
    float swirlRotation;
    static float swirlRotationSpeed = 90;
    Transform swirlTransform;
    
    // Switch
    bool isSwitch;
    bool isSwitchOn = true;
    
    // Slippery
    bool isSlippery;
    
    // Bomb
    bool isBomb;
    /// <summary>
    /// Seconds for the fuse-spark timer and the explosion timer. Both are created on the first rope
    /// connection.
    /// </summary>
    static float bombFuseDelay = 0.1f;
    static float bombExplosionDelay = 3;
    Timer bombFuseTimer;
    Timer bombExplosionTimer;
    Transform bombFuseTransform;
	
    /// <summary>
    /// Child names are matched with Contains, so one child can set several flags. A "spool" child
    /// becomes the spool root and also the pivot.
    /// </summary>
    void Start () {

        base.Start();

        originalPosition = transform.position;

        // DETERMINE WHAT TYPE OF PLATFORM WE'RE DEALING WITH
        foreach (Transform child in transform) {
            if(child.name.Contains("grab"))
                grabTransform = child;
            if (child.name.Contains("spool")) {
                spoolPivot = child;
                // Stores the spool's world position so UpdateSpool can pin it there every frame
                // while the parent moves.
                spoolPivotOriginalPosition = spoolPivot.position;
                spoolTransform = child;
            }
            if (child.name.Contains("switch"))
                isSwitch = true;
            if (child.name.Contains("slippery"))
                isSlippery = true;
            if (child.name.Contains("bomb"))
                isBomb = true;
        }

        // FIND ALL AVAILABLE PARTS
        if (grabTransform)
            FindGrabParts();
        if (spoolTransform) {
            FindSpoolParts();
            // Publishes the spool position under name + "Spool". This is the second endpoint for
            // the wire that TimedStart asks the LineRenderer to draw.
            BlackBoard.Write(name + "Spool", "Position", spoolPivotOriginalPosition);
            Timer.Add(0, TimedStart);
        }

        // SUBSCRIBE TO MESSAGES
        Subscribe(name, "RopeThrownTo", RopeConnected);
        Subscribe(name, "RopeDidRelease", Reset);

        // INITIALIZE
        Reset();

        // UPDATE REST AFTER RESET
        if (breakpoint1Transform)
            UpdateBreakpoints();

        // Later Resets, triggered by rope releases, skip the first-time setup.
        isStart = false;

    } // Start

    /// <summary>
    /// LateUpdate runs after every Update in the frame, so comparing against previousPosition sees
    /// this frame's movement from other components.
    /// </summary>
    void LateUpdate () {

        if (hookTransform)
            UpdateHook();

        if (gearCWTransform || gearCCWTransform)
            UpdateGears();

        if (guideTransform)
            UpdateGuide();

        // A spool drives the pulleys itself in UpdateSpool, so UpdatePulleys is skipped to keep
        // one writer per pulley rotation.
        if (!spoolTransform)
            if (pulleyCWTransform || pulleyCCWTransform)
                UpdatePulleys();

        if (spoolTransform)
            UpdateSpool();

        if (breakpoint1Transform)
            UpdateBreakpoints();

        if (swirlTransform)
            UpdateSwirl();

        if (isSwitch)
            UpdateSwitch();

        if (isSlippery)
            UpdateSlippery();

        if (isBomb)
            UpdateBomb();

        // Recorded after all updaters so each of them compared against the previous frame.
        previousPosition = ourTransform.position;

    } // LateUpdate
    
    void FindGrabParts() {
		
        if (grabTransform.name.Contains("breaking")) {
            // A "breaking" grab gets its phase timer at once but paused. RopeConnected resumes it.
            breakingPhaseTimer = Timer.Add(breakingDelay, TimedBreakPlatform, true);
            breakingPhaseTimer.Pause();
        }

        foreach (Transform child in grabTransform) {
			
            if (child.name.Contains("hook")) {
                hookTransform = child;
                foreach (Transform grandchild in hookTransform) {
                    if (grandchild.name.Contains("endpoint")) {
                        // If several grandchildren match "endpoint", the last one iterated wins.
                        hookEndpointTransform = grandchild;
					}
				}
			}
			
            if (child.name.Contains("guide")) {
                guideTransform = child;
                foreach (Transform grandchild in guideTransform) {
                    // "gearccw" does not contain "gearcw", so the two checks never both match one
                    // child. The same holds for the pulley names below.
                    if (grandchild.name.Contains("gearcw")) 
                        gearCWTransform = grandchild;
                    if (grandchild.name.Contains("gearccw"))
                        gearCCWTransform = grandchild;
                }
            }

            if (child.name.Contains("pulleycw"))
                pulleyCWTransform = child;

            if (child.name.Contains("pulleyccw"))
                pulleyCCWTransform = child;
			
            if (child.name.Contains("breakpoint1"))
			{
                breakpoint1Transform = child;
                // Breakpoint1's endpoint goes into hookEndpointTransform directly, so phase 1 uses
                // the ordinary endpoint path. UpdateBreakpoints hides it when the phase moves on.
                hookEndpointTransform = child.Find("grab_breaking_endpoint1");
			}
            if (child.name.Contains("breakpoint2"))
			{
                breakpoint2Transform = child;
                breakpointEndpoint2Transform = child.Find("grab_breaking_endpoint2");
			}
            if (child.name.Contains("breakpoint3"))
			{
                breakpoint3Transform = child;
                breakpointEndpoint3Transform = child.Find("grab_breaking_endpoint3");
			}
            if (child.name.Contains("breakpoint4"))
			{
                // Breakpoint4 has no endpoint, so the final phase leaves hookEndpointTransform
                // null.
                breakpoint4Transform = child;
			}

            if (child.name.Contains("wireconnect"))
                wireconnectTarget = child;

            if (child.name.Contains("swirl"))
                swirlTransform = child;

            if (child.name.Contains("fuse"))
                bombFuseTransform = child;

        } // foreach

    } // FindGrabParts
    
    /// <summary>
    /// Runs after FindGrabParts, so gears and pulleys found under the spool replace any of the same
    /// role found under the grab.
    /// </summary>
    void FindSpoolParts() {
        foreach (Transform child in spoolTransform) {
            if (child.name.Contains("pulleycw"))
                pulleyCWTransform = child;
            if (child.name.Contains("pulleyccw"))
                pulleyCCWTransform = child;
            if (child.name.Contains("gearcw"))
                gearCWTransform = child;
            if (child.name.Contains("gearccw"))
                gearCCWTransform = child;
            if (child.name.Contains("wireconnect"))
                wireconnectSource = child;
        }
    } // FindSpoolParts
    
    // UPDATES
    
    void UpdateHook() {
        if (isSleeping)
            return;
        if (isConnected) {
            // While connected, the hook faces along the rope normal read from the Player entry. A
            // zero vector, meaning no value yet, leaves the rotation unchanged.
            hookDirection = BlackBoard.Read<Vector3>("Player", "RopeNormal");
            if (hookDirection != Vector3.zero) {
                hookTransform.rotation = Quaternion.LookRotation(-hookDirection, Vector3.forward);
			}
        }
        else {
            float hookSign = Mathf.Sign(Vector3.Dot(hookDirection, Vector3.left));
            // Free swing: PhysicsUtils.SpringSimple gives a new velocity from the current angle
            // and velocity, and the angle is stepped by it once per frame.
            hookVelocity = PhysicsUtils.SpringSimple(hookAngle, hookVelocity, 3, 0.96f, 100);
            hookAngle += hookVelocity;
            float hookAngleRad = hookAngle * Mathf.Deg2Rad;
            // The angle maps to (sin, cos, 0). For example, 0° gives (0,1,0) and 90° gives
            // (1,0,0).
            hookDirection = new Vector3(Mathf.Sin(hookAngleRad), Mathf.Cos(hookAngleRad), 0);
	        hookTransform.rotation = Quaternion.LookRotation(hookDirection, Vector3.forward);
        }
    } // UpdateHook

    void UpdateGears() {
        // Gears spin at a fixed rate on any frame the platform moved, however far it moved.
        if (transform.position == previousPosition)
            return;
        // GRABS
        gearRotation += gearRotationSpeed * Time.deltaTime;
        if (gearCWTransform) {
            Vector3 direction = new Vector3(Mathf.Sin(gearRotation * Mathf.Deg2Rad), Mathf.Cos(gearRotation * Mathf.Deg2Rad), 0);
            gearCWTransform.rotation = Quaternion.LookRotation(direction, Vector3.forward);
        }
        if (gearCCWTransform) {
            // Swapping sin and cos mirrors the direction across the diagonal, so this gear turns
            // the opposite way. At 30°, CW faces (0.5, 0.87) and CCW faces (0.87, 0.5).
            Vector3 direction = new Vector3(Mathf.Cos(gearRotation * Mathf.Deg2Rad), Mathf.Sin(gearRotation * Mathf.Deg2Rad), 0);
            gearCCWTransform.rotation = Quaternion.LookRotation(direction, Vector3.forward);
        }
    } // UpdateGears
    
    void UpdateGuide() {
        if (transform.position == previousPosition)
            return;
        // The guide points along this frame's displacement.
        guideDirection = ourTransform.position - previousPosition;
        if (guideTransform)
            guideTransform.rotation = Quaternion.LookRotation(guideDirection, Vector3.forward);
    } // UpdateGuide
    
    void UpdatePulleys() {
        if (transform.position == previousPosition)
            return;
        pulleyRotation += pulleyRotationSpeed * Time.deltaTime;
        if (pulleyCWTransform) {
            Vector3 direction = new Vector3(Mathf.Sin(pulleyRotation * Mathf.Deg2Rad), Mathf.Cos(pulleyRotation * Mathf.Deg2Rad), 0);
            pulleyCWTransform.rotation = Quaternion.LookRotation(direction, Vector3.forward);
        }
        if (pulleyCCWTransform) {
            Vector3 direction = new Vector3(Mathf.Cos(pulleyRotation * Mathf.Deg2Rad), Mathf.Sin(pulleyRotation * Mathf.Deg2Rad), 0);
            pulleyCCWTransform.rotation = Quaternion.LookRotation(direction, Vector3.forward);
        }
    } // UpdatePulleys
    
    void UpdateSpool() {
        spoolPivot.position = spoolPivotOriginalPosition;
        // At the original position the spool pulleys stop. Elsewhere they wind backward at 30°/s
        // while connected and forward at 300°/s when free.
        if (transform.position == originalPosition)
            return; // GREENLIGHT FOR PULLEYS
        if (isConnected)
            spoolPulleyRotation -= spoolPulleyRotationSpeedCCW * Time.deltaTime;
        else
            spoolPulleyRotation += spoolPulleyRotationSpeedCW * Time.deltaTime;
        // Unlike UpdatePulleys, both spool pulleys get the same direction here.
        Vector3 direction = new Vector3(Mathf.Sin(spoolPulleyRotation * Mathf.Deg2Rad), Mathf.Cos(spoolPulleyRotation * Mathf.Deg2Rad), 0);
        if (pulleyCWTransform)
            pulleyCWTransform.rotation = Quaternion.LookRotation(direction, Vector3.forward);
        if (pulleyCCWTransform)
            pulleyCCWTransform.rotation = Quaternion.LookRotation(direction, Vector3.forward);
    } // UpdateSpool
    
    void UpdateBreakpoints() {
        if (breakingPhase == breakingPreviousPhase)
            return;
        // TURN OFF PREVIOUS ONE
        breakingPreviousPhase = breakingPhase;
        // SHOW AND HIDE BREAKING PHASE
        breakpoint1Transform.gameObject.SetActiveRecursively(breakingPhase == 1);
        breakpoint2Transform.gameObject.SetActiveRecursively(breakingPhase == 2);
        breakpoint3Transform.gameObject.SetActiveRecursively(breakingPhase == 3);
        breakpoint4Transform.gameObject.SetActiveRecursively(breakingPhase == 4);
        // CHANGE HOOK TRANSFORM
        hookTransform = breakingPhase == 1 ? breakpoint1Transform : breakingPhase == 2 ? breakpoint2Transform :
                        breakingPhase == 3 ? breakpoint3Transform : breakingPhase == 4 ? breakpoint4Transform : null;
        // SHOW AND HIDE INDIVIDUAL HOOK ENDPOINTS
        if (hookEndpointTransform)
            hookEndpointTransform.gameObject.active = false;
                        
        // Only phases 2 and 3 have their own endpoint. The previous endpoint was hidden just
        // above, so at most one is shown.
        hookEndpointTransform = breakingPhase == 2 ? breakpointEndpoint2Transform : breakingPhase == 3 ? breakpointEndpoint3Transform : null;
        if (hookEndpointTransform)
            hookEndpointTransform.gameObject.active = true;
        
        if (hookEndpointTransform)
            BlackBoard.Write(connectedRope, "HookLength", (hookEndpointTransform.position - transform.position).magnitude);
    } // UpdateBreakpoints
    
    void UpdateSwirl() {
        if (!isConnected)
            return;
        swirlRotation += swirlRotationSpeed * Time.deltaTime;
        Vector3 direction = new Vector3(Mathf.Sin(swirlRotation * Mathf.Deg2Rad), Mathf.Cos(swirlRotation * Mathf.Deg2Rad), 0);
        swirlTransform.rotation = Quaternion.LookRotation(direction, Vector3.forward);
        // PULLS PLAYER ORBITALLY
        SendMessage("Player", "SetVelocity", direction * Mathf.Abs(Physics.gravity.magnitude));
    } // UpdateSwirl
    
    void UpdateSwitch() {
        // Reads the state that SwitchPlatform writes under its own name, so the two pair up when
        // their objects share a name. Animation plays only on a change, starting from "on".
        bool switchStatus = BlackBoard.Read<bool>(name, "SwitchPlatformActive");
        if (isSwitchOn != switchStatus) {
            isSwitchOn = switchStatus;
            if (isSwitchOn)
                grabTransform.animation.Play("on");
            else
                grabTransform.animation.Play("off");
        }
    } // UpdateSwitch
    
    void UpdateSlippery() {
        Vector3 playerPosition = BlackBoard.Read<Vector3>("Player", "Position");
        if (!isConnected) 
            return;
        // Signed swing angle: AngleBetween returns radians, and the sign is positive when the hook
        // points left. Release is considered only at -45° or beyond. For example, a hook toward
        // (1,-1,0) gives 45°, signed -45, and continues.
        float hookAngle = Vector3.AngleBetween(hookDirection, Vector3.down) * Mathf.Rad2Deg; 
        hookAngle *= Mathf.Sign(Vector3.Dot(hookDirection, Vector3.left));
        if (hookAngle > -45)
            return;
        Vector3 ropePosition = BlackBoard.Read<Vector3>(connectedRope, "Position");
        Vector3 ropeVelocity = BlackBoard.Read<Vector3>(connectedRope, "Velocity");
        // True when the rope is at or to the right of the platform, since Mathf.Sign returns 1 for
        // zero.
        bool ropeIsLeft = Mathf.Sign(Vector3.Dot(Vector3.right, ropePosition - transform.position)) == 1 ? true : false;
        bool ropeIsDeparting = Mathf.Sign(Vector3.Dot(Vector3.right, ropeVelocity)) == 1 ? true : false; 
        bool ropeIsMovingAway = Mathf.Sign(Vector3.Dot(Vector3.up, ropeVelocity)) == 1 ? true : false;
        // Releases when the rope is on that side and its horizontal velocity is zero or rightward.
        if (ropeIsLeft && ropeIsDeparting)
            SendMessage(connectedRope, "ReleaseRope");
    } // UpdateSlippery
    
    void UpdateBomb() {}
    
    // Events
    
    void RopeConnected(Subscription subscription) {
        // The first data entry of the subscription carries the rope's name.
        connectedRope = subscription.data[0].Read<string>();
        isConnected = true;
        isSleeping = false;
        
        // SET HOOK ENDPOINT
        if (hookEndpointTransform) {
            hookEndpointTransform.gameObject.SetActiveRecursively(true);
            UpdateHook(); // ISSUE UPDATE IMMEDIATELY BECAUSE IT REFUSES TO READ
        }
        
        // START TIMED COUNTDOWN
        if (breakingPhaseTimer != null)
            breakingPhaseTimer.Play();
        
        // Bomb timers are made only once. A second connection does not restart them, and Reset
        // does not stop them, so the explosion countdown continues after release.
        if (isBomb && bombFuseTimer == null) {
            bombFuseTimer = Timer.Add(bombFuseDelay, TimedBombFuse, true);
            bombExplosionTimer = Timer.Add(bombExplosionDelay, TimedBombExplosion, true);
        }
        if (hookEndpointTransform)
            BlackBoard.Write(connectedRope, "HookLength", (hookEndpointTransform.position - transform.position).magnitude);
	} // RopeConnected
    
    void Reset() {
        isConnected = false;
        connectedRope = string.Empty;
        // Turns the current hook direction into a signed swing angle so the free swing resumes
        // from the pose the rope left. A hook pointing 45° down-left gives +45.
        hookAngle = Vector3.AngleBetween(hookDirection, Vector3.down) * Mathf.Rad2Deg;
        // DEAL WITH DIRECTION CHANGE
        hookAngle *= Mathf.Sign(Vector3.Dot(hookDirection, Vector3.left));
        // The swing restarts from rest at that angle.
        hookVelocity = 0;
        if (hookEndpointTransform)
            hookEndpointTransform.gameObject.SetActiveRecursively(false);
        
        // Resets previousPosition so gears and guide see no movement on this frame.
        previousPosition = transform.position;
        // Keeps a single pending sleep timer, so a quick reconnect and release does not sleep on
        // an earlier three-second schedule. GoSleep also checks isConnected.
        if (sleepTimer != null)
            sleepTimer.Remove();
        sleepTimer = Timer.Add(3, GoSleep);
        
        // PAUSE IF PRESENT
        if (breakingPhaseTimer != null)
            breakingPhaseTimer.Pause();
        
        if (isStart) {
            if (isSlippery)
                hookTransform.localScale = new Vector3(-1, 1, 1);
            if (breakpoint1Transform)
                hookTransform = breakpoint1Transform;
            if (breakpoint2Transform)
                breakpoint2Transform.gameObject.SetActiveRecursively(false);
            if (breakpoint3Transform)
                breakpoint3Transform.gameObject.SetActiveRecursively(false);
            if (breakpoint4Transform)
                breakpoint4Transform.gameObject.SetActiveRecursively(false);
        }
        
    } // Reset
    
    // Other
    
    void TimedStart() {
        // Unity's bool conversion is false for a destroyed object, so timers that fire afterwards
        // do nothing.
        if (!this)
            return;
        // ONLY DRAW THE LINES ONCE
        SendMessage("LineRenderer", "DrawLineBB", new object[] { name, name + "Spool", LineMaterial.Wire });
    } // TimedStart
    
    void GoSleep() {
        if (!this)
            return;
        if (!isConnected)
            isSleeping = true;
    } // GoSleep
    
    void TimedBreakPlatform() {
        if (!this)
            return;
        // Phases 2 and 3 only spark. Reaching 4 stops the timer, drops any attached rope, marks
        // the platform unropable and emits metal shards.
        breakingPhase++;
        if (breakingPhase == 4) {
            breakingPhaseTimer.Remove();
            if (isConnected)
                SendMessage(connectedRope, "ReleaseRope");
            BlackBoard.Write(name, "IsRopable", false);
            SendMessage("ParticleRenderer", "DrawParticle", new object[] { transform.position, "MetalShard" });
        }
        else
            SendMessage("ParticleRenderer", "DrawParticle", new object[] { transform.position, "Spark" }); // PLAY SPARK
    } // TimedBreakPlatform
    
    void TimedBombFuse() {
        if (!this)
            return;
        SendMessage("ParticleRenderer", "DrawParticle", new object[] { bombFuseTransform.position, "Spark" });
    } // TimedBombFuse
    
    void TimedBombExplosion() {
        if (!this)
            return;
        // Stops both bomb timers, then deactivates the whole object, which also stops LateUpdate.
        // It drops the rope and marks the platform unropable.
        bombFuseTimer.Remove();
        bombExplosionTimer.Remove();
        SendMessage("ParticleRenderer", "DrawParticle", new object[] { transform.position, "Explosion" });
        gameObject.SetActiveRecursively(false);
        if (isConnected)
            SendMessage(connectedRope, "ReleaseRope");
        BlackBoard.Write(name, "IsRopable", false);
    } // TimedBombExplosion
    
} // PlatformRenderer
