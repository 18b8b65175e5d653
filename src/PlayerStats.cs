/*
 * Tracks the player's life, score, combo, harpoons, shield and timed attribute modifiers by
 * reacting to messages subscribed in Start, and publishes that state to the BlackBoard. Attribute
 * modifiers live in a list of value structs whose expired slots are reused. A cached next expiry
 * time lets Update run DoExpiryPass only when a modifier may have lapsed, and each change
 * broadcasts the recomputed attribute value. Update also runs the par timer and sends HitEnemy
 * when the player leaves the bottom of the view. While dead, it either revives through the feather
 * bonus or leaves FireEmitDidEnd to announce death. The attribute table and modifier list are
 * built in Start, so handlers that use them rely on it having run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerStats : PlayfieldComponent {
  
  /// <summary>
  /// One timed modifier on a named attribute. Because it is a struct, a copy read from the list
  /// must be written back at its index for changes to stick.
  /// </summary>
  internal struct AttributeChange {
    public AttributeModifierType modifyType;
    public float                 modifyValue;
    public float                 creationTime;
    public float                 expiryTime;  // abs time this attribute expires
    public string                attribute;
    /// <summary>
    /// Expired entries are skipped by ValueWithAttributeChanges and are the slots ModifyAttribute
    /// reuses.
    /// </summary>
    public bool                  hasExpired;
    /// <summary>
    /// A struct constructor must assign every field before it can call an instance method, which is
    /// why the assignments come ahead of SetValues.
    /// </summary>
    public AttributeChange (string attribute, AttributeModifierType type, float modifier, float duration) {
      modifyType = type;
      this.attribute = attribute;
      modifyValue = modifier;
      creationTime = Time.time;
      expiryTime = creationTime + duration;
      hasExpired = false;
      
      SetValues(attribute, type, modifier, duration);
    }
    /// <summary>
    /// Restarts the clock at Time.time: duration 3 set at time 10 gives expiryTime 13. It leaves
    /// hasExpired untouched, so callers clear it themselves.
    /// </summary>
    public void SetValues (string attribute, AttributeModifierType type, float modifier, float duration) {
      modifyType = type;
      this.attribute = attribute;
      modifyValue = modifier;
      creationTime = Time.time;
      expiryTime = creationTime + duration;
    }
  }
  
  public GameObject        hitPrefab;
  public GameObject[]      scoreFloaterPrefabs;  // prefabs for score floaters
  public float             scoreFloaterLifetime   = 1.0f;
  public float             scoreFloaterDistance   = 2.0f;
  public int[]             scoreFloaterScores;  // scores that trigger the score floaters, aligned with prefabs
  /// <summary>
  /// Indexed by comboLength in FirstTimeRopeConnect, with the last entry used for every longer
  /// combo, so it must have at least one entry.
  /// </summary>
  public int[]             comboScores;
  public int               comboLength;
  
  /// <summary>
  /// Maximum seconds between first-time rope connections for the combo to grow rather than reset.
  /// </summary>
  public float             connectionComboMaxTime = 0.25f;
  
  /// <summary>
  /// While true, Die ignores every hit; ActivateFeatherBonus sets it and FeatherBonusDidDeactivate
  /// clears it.
  /// </summary>
  public bool              isImmortal;
  
  /// <summary>
  /// While set, Die keeps the rope, and Update revives the player through ActivateFeatherBonus once
  /// the dead player is low in the view.
  /// </summary>
  bool                     isFeatherBonusCollected;
  bool                     isFeatherBonusActive;
  private bool             isAlive = true;
  /// <summary>
  /// Anchor the feather bonus hover bobs around, half a unit above where the bonus activated.
  /// </summary>
  Vector3                  dyingPosition = Vector3.zero;
  
  /// <summary>
  /// Negative infinity makes the first connection fall outside the combo window, so it always
  /// resets comboLength to 0.
  /// </summary>
  float                    lastConnectionComboAward = Mathf.NegativeInfinity;
  
  //current state of player's attributes:  
  string          ropeConnectedObject = string.Empty;
  
  public ParticleEmitter  coinCollectionEmitter;
  
  public float            _itemAttractionRange  = 6.0f;
  public float            _coinAttractionRange;
  public int              _currentHarpoons      = 3;  
  public bool             _shieldActive;
  /// <summary>
  /// Counts down in every Update, and Die ignores hits while it is positive. Starting at negative
  /// infinity gives no grace period at spawn.
  /// </summary>
  float                   invulnerabilityTimer = Mathf.NegativeInfinity;
  
  /// <summary>
  /// Each setter mirrors its value to the BlackBoard for other components. Start reassigns these
  /// properties to publish the inspector values.
  /// </summary>
  public float itemAttractionRange   { get { return _itemAttractionRange; } 
                                       set { _itemAttractionRange = value;
                                             BlackBoard.Write("Player", "CollectableAttractionRange", value);  } }
  
  public float coinAttractionRange   { get { return _coinAttractionRange; } 
                                       set { _coinAttractionRange = value;
                                             BlackBoard.Write("Player", "CoinAttractionRange", value);  } }
   /// <summary>
   /// Exposed as a float but stored as an int, so the cast truncates: setting 2.7 stores 2. The
   /// setter also pushes the count to the HarpoonInd display.
   /// </summary>
   public float currentHarpoons        { get { return _currentHarpoons; } 
                                        set { _currentHarpoons = (int)value;
                                              BlackBoard.Write("Player", "HarpoonCount", (int)value);  
                                              this.SendMessage("HarpoonInd", "NumberValueDidChange", (int)value); } }
  
  /// <summary>
  /// Applied in GainScore before truncating to int: 15 points at a multiplier of 1.5 adds 22.
  /// </summary>
  public float currentScoreMultiplier = 1f;
  
  public float scoreToCoinMultiplier { get { return _scoreToCoinMultiplier; } 
                                       set { _scoreToCoinMultiplier = value;
                                             BlackBoard.Write("Player", "ScoreToCoinMultiplier", value);  } }
  public float scoreCoinExchangeRatio = 10000;
  /// <summary>
  /// Any positive value turns the shield on, and zero or less turns it off; the getter reports 1 or
  /// 0.
  /// </summary>
  public float shieldState           { get { return _shieldActive ? 1f : 0f; } 
                                       set { if (value > 0f) 
                                               _shieldActive = true; 
                                             else 
                                               _shieldActive = false; 
                                             BlackBoard.Write("Player", "ShieldActive", _shieldActive );} }
  
  public float shieldHitInvulnerabilityDuration = 2f;
  
  public float _scoreToCoinMultiplier;
  Hashtable                             baseAttributes;           //base values for attributes < string, float >
  /// <summary>
  /// Slot 0 holds an expired dummy entry, so the first real modifier reuses that slot rather than
  /// appending.
  /// </summary>
  List<AttributeChange>                 attributeModifiers;
  /// <summary>
  /// Earliest pending expiry time. Update calls DoExpiryPass once Time.time reaches it, and
  /// infinity means nothing is pending.
  /// </summary>
  float                                 nextExpiryTime;
  int                                   nextExpiryIndex;
  
  public int      currentScore;
  float           maxHeight;
  /// <summary>
  /// Values travel as ints in SetAttributeModifier messages, so the order matters: Add is 0 and
  /// Assign is 4.
  /// </summary>
  public enum AttributeModifierType {
    Add,
    Substract,
    Multiply,
    Divide,
    Assign
  };
  
  /// <summary>
  /// Transform.Find returns null when the parent has no child with that name.
  /// </summary>
  Transform   britneyTransform;

  /// <summary>
  /// Par-time clock in real seconds. It runs only after the first rope throw sets timeCanElapse.
  /// </summary>
  float     elapsedTime;
  bool      timeCanElapse;
  bool      halfWayTimeReported;
  bool      timeOverReported;
  
  /// <summary>
  /// Subscriptions keyed on name receive messages addressed to this object, while the "Player" ones
  /// are shared player events.
  /// </summary>
  void Start() { 
    base.Start();
    
    britneyTransform = transform.parent.Find("Britney");
        
    Subscribe("Player",  "RegisterAttribute",                  new SubscriptionCallback(RegisterBaseAttributeValue));
    Subscribe("Player",  "SetAttributeModifier",               new SubscriptionCallback(SetAttributeModifier));
    Subscribe("Rope",    "Destroyed",                          new Callback(RopeDestroyed));
    Subscribe("Player",  "HitEnemy",                           new SubscriptionCallback(Die));
    Subscribe(name,      "RopeConnectionSourceDidConnect",     new SubscriptionCallback(RopeHit));
    Subscribe(name,      "ReleaseRope",                        new Callback(ReleaseRope));
    Subscribe(name,      "RopeThrowIntersectedGeometry",       new SubscriptionCallback(RopeThrowOnGeometry));
    Subscribe(name,      "RopeDidCollideWithGeometry",         new SubscriptionCallback(RopeOnGeometry));
    Subscribe(name,      "RopeDidReleaseOnCollision",          new SubscriptionCallback(RopeThrowOnGeometry));
    Subscribe("Player",  "DidReachEndOfLevel",                 new Callback(this.EndOfLevel));
    Subscribe("Player",  "DidGainScore",                       new SubscriptionCallback(GainScore));
    Subscribe("Player",  "DidCollect",                         new SubscriptionCallback(PlayerDidCollect));
    Subscribe("Player",  "DidFirstTimeRopeConnection",         new SubscriptionCallback(FirstTimeRopeConnect));
    Subscribe("Player",  "DidCompleteCollectableGroup",        new SubscriptionCallback(CollectableGroupCompleted));
    Subscribe("Player",  "DidThrowInitialRope",                new SubscriptionCallback(InitialRopeThrow));
    // Any rope connection ends the feather bonus hover; the handler returns early when no bonus is
    // active.
    Subscribe("Player",  "RopeConnectionSourceDidConnect",     new Callback(FeatherBonusDidDeactivate));
    
    Subscribe("Fire",    "EmitDidEnd",                         new SubscriptionCallback(FireEmitDidEnd));
    Subscribe("Player",  "SetVelocity",                        new SubscriptionCallback(SetVelocity));
    
    BlackBoard.Write("Player", "Velocity", rigidbody.velocity);
    BlackBoard.Write("Player", "CollectableAttractionRange", itemAttractionRange);
    rigidbody.centerOfMass = Vector3.zero;
    baseAttributes = new Hashtable();
    // Base value for the dummy attribute used by the dummy modifier below.
    baseAttributes["dummy"] = 0.0f;
    
    attributeModifiers = new List<AttributeChange>();
    // The dummy has infinite value and duration and is marked expired immediately, so it never
    // affects a computed value.
    AttributeChange changeDummy = new AttributeChange("dummy", AttributeModifierType.Add, Mathf.Infinity, Mathf.Infinity);
    changeDummy.hasExpired = true;
    attributeModifiers.Add(changeDummy);
    nextExpiryTime = Mathf.Infinity;
    nextExpiryIndex = -1;
    
    currentScore   = 0;
    maxHeight      = 0.0f;
    
    // Resets the score display to zero at spawn.
    this.SendMessage("ScoreRenderer", "NumberValueDidChange", 0);
    
    // These self-assignments run the property setters, which publish the inspector values to the
    // BlackBoard and the harpoon display.
    itemAttractionRange     = _itemAttractionRange;  
    coinAttractionRange     = _coinAttractionRange;
    currentHarpoons         = _currentHarpoons;
    
    RegisterAttributes();
    
    this.SendMessage("Player", "PlayerDidSpawn");
  }
  
  void FeatherBonusDidDeactivate() {
    if (!isFeatherBonusActive)
      return;
      
    this.SendMessage("Player", "FeatherBonusDidDeactivate");
    isFeatherBonusActive = false;
    isImmortal = false;
  }
  
  void Update() {
    
    // Decremented without a floor, so it keeps falling below zero; Die only checks whether it is
    // positive.
    invulnerabilityTimer -= Time.deltaTime;
    if (invulnerabilityTimer > 0f) {
    }
    
    if (Time.time >= nextExpiryTime) {
      DoExpiryPass();
    }
    
    // Dividing by timeScale counts real time: at timeScale 0.5, a deltaTime of 0.01 adds 0.02. The
    // check skips the update while paused, avoiding a division by zero.
    if ( timeCanElapse && Time.timeScale > 0)
      elapsedTime += Time.deltaTime / Time.timeScale;
      
    // While hovering, the position is forced every frame, bobbing up to 0.25 units above and below
    // dyingPosition.
    if (isFeatherBonusActive) {
      Vector3 pos = dyingPosition;
      pos.y += Mathf.Sin(Time.time * 4) / 4f;
      ourTransform.position = pos;
    }
    
    Vector3 viewportPosition = Camera.main.WorldToViewportPoint(ourTransform.position);
    // A viewport y below 0 means the player is under the bottom edge of the camera. HitEnemy goes
    // out only while alive, but Emit and the scroll unlock repeat on every frame spent below.
    if ( viewportPosition.y < 0 ) {
      if (isAlive)
        this.SendMessage("Player", "HitEnemy");
      
      this.SendMessage("Fire", "Emit");
      this.SendMessage("CameraControl", "SetScrollLock", false, false, false, false);
    }
        
    if (!isAlive) {
      // dead

      // zero x velocity to prevent unintended gameover at end of bridge
      rigidbody.velocity = new Vector3(0, Mathf.Min(rigidbody.velocity.y, -3f), 0);

      // Revival needs the dead player to be in the bottom tenth of the view or below it.
      if ( isFeatherBonusCollected && viewportPosition.y < 0.1f ) {
        ActivateFeatherBonus();
      }
      // A dead player skips the par timer and the BlackBoard position and velocity updates.
      return;
    }
    
    float levelParTime = BlackBoard.Read<float>("Game", "LevelParTime");
    // Each report fires once thanks to its flag. With a par of 60, the halfway message comes after
    // 30 seconds and the time-over message at 60.
    if ( !halfWayTimeReported && elapsedTime > (levelParTime / 2) ) {
      halfWayTimeReported = true;
      this.SendMessage("Game", "ParTimeHalfWayPassed");
    }
    if ( !timeOverReported && elapsedTime >= levelParTime) {
      timeOverReported = true;
      this.SendMessage("Game", "ParTimeElapsed");
    }
    
    BlackBoard.Write("Player", "Position", transform.position);
    BlackBoard.Write("Player", "Velocity", rigidbody.velocity);
    
    Vector3 reportedPosition = transform.position;
    if (reportedPosition == Vector3.zero) {
      Debug.LogWarning("targeting origin for player is zero???");
    }
  }

  void OnCollisionEnter(Collision collInfo) {
    // Lethality is looked up on the BlackBoard by the other object's name.
    if ( BlackBoard.Read<bool>(collInfo.transform.name, "IsLethal") )
      this.SendMessage("Player", "HitEnemy");
  }

  void OnTriggerEnter (Collider hit) {
    // The object the rope is attached to is exempt, so latching onto a lethal target does not kill
    // the player.
    if ( hit.name != ropeConnectedObject &&  BlackBoard.Read<bool>(hit.name, "IsLethal") ) {
      this.SendMessage("Player", "HitEnemy");
    }
    if ( hit.tag == "Finish" ) {
      this.SendMessage("Game", "LevelCleared");
    }
  }  
  
  /// <summary>
  /// Revives the player. Clearing the collected flag stops a second revival, immortality lasts
  /// until the next rope connection, and the collider turns solid again after Die made it a
  /// trigger.
  /// </summary>
  void ActivateFeatherBonus() {
    
    this.SendMessage("Player", "FeatherBonusDidActivate", ourTransform.position - Vector3.up * 0.5f);
    isFeatherBonusCollected = false;
    isFeatherBonusActive = true;
    isImmortal = true;
    isAlive = true;
    collider.isTrigger = false;
    dyingPosition = ourTransform.position + Vector3.up * 0.5f;
  }
    
  /// <summary>
  /// Only scores listed exactly in scoreFloaterScores get a floater. The matching index also picks
  /// the prefab, so the two arrays must line up.
  /// </summary>
  void CreateFloatingIndicationForScore(int score, Vector3 position) {
    int index;
    bool canFloat = false;
    for (index=0; index < scoreFloaterScores.Length; index++)
    {
      if (score == scoreFloaterScores[index]) {
        canFloat = true;
        break;
      }
    }
    if (!canFloat) return;
    
    // The empty container is tweened upward and destroyed 0.2 seconds after the tween ends, taking
    // the prefab instance with it.
    GameObject prefabContainer = new GameObject();
    prefabContainer.name = "ScoreFloater " + score;
    
    GameObject particleEmitterInstance = Instantiate(scoreFloaterPrefabs[index]) as GameObject;
    prefabContainer.transform.position = position + new Vector3(0.0f, 0.0f, -2.0f);
    particleEmitterInstance.transform.parent = prefabContainer.transform;
    
    iTween.MoveBy(prefabContainer, iTween.Hash("amount", new Vector3(0, scoreFloaterDistance, 0), "time", scoreFloaterLifetime, "easetype", iTween.EaseType.easeOutSine));
    Destroy(prefabContainer, scoreFloaterLifetime + 0.2f);
  }
  
  /// <summary>
  /// Applies each active modifier for the attribute in list order, so slot order matters. With base
  /// 10, Add 5 then Multiply 2 gives 30, while the reverse order gives 25. An Assign discards
  /// everything applied before it.
  /// </summary>
  float ValueWithAttributeChanges (string attribute, float base_value) {
    float    outVal = base_value;
    
    for (int i=0; i<attributeModifiers.Count; i++) {
      AttributeChange change = attributeModifiers[i];
      if (!change.hasExpired  &&  change.attribute == attribute) {
        switch (change.modifyType) {
          case AttributeModifierType.Add:
            outVal += change.modifyValue;
            break;
          case AttributeModifierType.Substract:
            outVal -= change.modifyValue;
            break;
          case AttributeModifierType.Multiply:
            outVal *= change.modifyValue;
            break;
          case AttributeModifierType.Divide:
            outVal /= change.modifyValue;
            break;
          case AttributeModifierType.Assign:
            outVal = change.modifyValue;
            break;
        }
      }  
    }
    return outVal;
  }
  
  /// <summary>
  /// Expires every due entry and records the earliest remaining expiry for the next pass. Expired
  /// entries carry an infinite expiryTime, so they never win the comparison. When nothing is
  /// pending, nextExpiryTime becomes infinity and Update stops calling this.
  /// </summary>
  void DoExpiryPass () {
    float   earliest        = Mathf.Infinity;
    int     earliestIndex   = -1;
    
    if (attributeModifiers.Count == 0) return;
    
    for (int i=0; i<attributeModifiers.Count; i++) {
      AttributeChange change = attributeModifiers[i];
      
      // Because of the >= comparison, a modifier with duration 0 expires on the first pass at or
      // after its creation.
      if ( Time.time >= change.expiryTime && !change.hasExpired ) {
        ExpireAttribute(i);
      }
      else if (change.expiryTime < earliest) {
        earliest      = change.expiryTime;
        earliestIndex = i;
      }
    }
    
    if (earliestIndex != -1) {
      nextExpiryTime = earliest;
      nextExpiryIndex = earliestIndex;
    }
    else 
      nextExpiryTime = Mathf.Infinity;
  }
  
  /// <summary>
  /// Out-of-range indices are ignored. Listeners get the recomputed value only when the attribute
  /// has a registered base value.
  /// </summary>
  void ExpireAttribute (int attributeIndex) {
    if (attributeIndex > attributeModifiers.Count - 1 || attributeIndex < 0) 
      return;
    
    AttributeChange change = attributeModifiers[attributeIndex];
    
    change.hasExpired   = true;
    change.expiryTime   = Mathf.Infinity;
    // Writes the modified struct copy back into the list.
    attributeModifiers[attributeIndex]   = change;
    
    if (baseAttributes.ContainsKey(change.attribute)) {
      this.SendMessage("Player", "AttributeDidChange", change.attribute, ValueWithAttributeChanges(change.attribute, (float) baseAttributes[change.attribute]));
    }
  }
  
  /// <summary>
  /// Reuses the first expired slot or appends a new one, then returns the slot index, or -1 before
  /// Start has built the list. At time 5 with nothing pending, a 2-second modifier moves
  /// nextExpiryTime to 7.
  /// </summary>
  int ModifyAttribute (string attribute, AttributeModifierType mod_type, float modifier, float duration) {
    if (attributeModifiers == null) return -1;
    
    int slotIndex = 0;
    bool reuseExpiredSlot = false;
    // When no slot is free, the loop leaves slotIndex at Count, and the append branch then sets
    // it.
    for (slotIndex=0; slotIndex<attributeModifiers.Count; slotIndex++) {
      if (attributeModifiers[slotIndex].hasExpired) {
        reuseExpiredSlot = true;
        break;
      }
    }
    
    AttributeChange change;
    if (!reuseExpiredSlot) {
      //This is a brand new element
      change = new AttributeChange(attribute, mod_type, modifier, duration);
      attributeModifiers.Add(change);
      slotIndex = attributeModifiers.Count - 1;
    }
    else {
      //We're reusing an expired element
      change = attributeModifiers[slotIndex];
      change.SetValues(attribute, mod_type, modifier, duration);
    }
    
    if (change.expiryTime < nextExpiryTime) {
      nextExpiryTime = change.expiryTime;
      nextExpiryIndex = slotIndex;
    }
    
    // Cleared explicitly because SetValues leaves the expired flag of a reused slot set.
    change.hasExpired = false;
    
    attributeModifiers[slotIndex] = change;
    
    if (baseAttributes.ContainsKey(change.attribute)) {
      this.SendMessage("Player", "AttributeDidChange", change.attribute, ValueWithAttributeChanges(change.attribute, (float) baseAttributes[change.attribute]));
    }    
    
    return slotIndex;
  }

  /// <summary>
  /// Expects the attribute name and then its base value. Re-registering replaces the value but
  /// broadcasts nothing.
  /// </summary>
  void RegisterBaseAttributeValue(Subscription sub) {
    string attribute             = sub.data[0].Read<string>();
    float  base_value            = sub.data[1].Read<float>();
    if (!baseAttributes.ContainsKey(attribute))
      baseAttributes.Add(attribute, base_value);
    else
      baseAttributes[attribute]  = base_value;
  }
  
  void SetAttributeModifier(Subscription sub) {
    string                  attribute =    sub.data[0].Read<string>();
    // The modifier type arrives as an int and is cast to the enum.
    AttributeModifierType   modType   =    (AttributeModifierType) sub.data[1].Read<int>();
    float                   modifier  =    sub.data[2].Read<float>();
    float                   duration  =    sub.data[3].Read<float>();
    
    int index = ModifyAttribute(attribute, modType, modifier, duration);
    
    // Echoes the request along with the slot index of the entry it created.
    this.SendMessage("Player", "DidGainAttributeModifier", attribute, modType, modifier, duration, index);
    
  }
  
  void CollectableGroupCompleted(Subscription subscription) {
    // For this message, data slot 2 holds the score and slot 1 the position.
    int   completedScore = subscription.data[2].Read<int>();
    Vector3 position = subscription.data[1].Read<Vector3>();
    this.SendMessage("Player", "DidGainScore", completedScore, position);
  }
  
  void RopeOnGeometry (Subscription sub) {
    // This message carries the hit position in data slot 2, while the handler below reads slot 1
    // for the two messages it serves.
    Vector3 position = sub.data[2].Read<Vector3>();
    DisplayHitAtLocation(position);
  }
  
  void RopeThrowOnGeometry (Subscription sub) {
    Vector3 position = sub.data[1].Read<Vector3>();
    DisplayHitAtLocation(position);
  }
  
  /// <summary>
  /// The first rope throw starts the par-time clock.
  /// </summary>
  void InitialRopeThrow (Subscription sub) {
    bool isTutorial = BlackBoard.Read<bool>("Game", "TutorialLevel");
    timeCanElapse = true;
  }
  
  /// <summary>
  /// A connection within connectionComboMaxTime of the previous award extends the combo; otherwise
  /// the combo restarts at 0. With comboScores {10, 20, 50}, connections 0.1 seconds apart score
  /// 10, 20, 50 and 50. The cap is stored back into comboLength, and each award restarts the
  /// window.
  /// </summary>
  void FirstTimeRopeConnect (Subscription sub) {
    Vector3    connectPosition = sub.data[1].Read<Vector3>();
    
    if (Time.time - lastConnectionComboAward < connectionComboMaxTime) {
      comboLength++;
    } else {
      comboLength = 0;
      this.SendMessage("Player", "ComboDidReset");
    }
    
    comboLength = Mathf.Min(comboLength, comboScores.Length - 1);
    int score = comboScores[comboLength];
    
    this.SendMessage("Player", "DidGainScore", score, connectPosition);
    if (comboLength > 0)
      this.SendMessage("Player", "DidContinueCombo", comboLength);
    
    lastConnectionComboAward = Time.time;
  }
  
  /// <summary>
  /// Remembers the connected object so OnTriggerEnter spares it, and publishes that object's
  /// BlackBoard position as the targeting origin.
  /// </summary>
  void RopeHit(Subscription sub) {
    string  objName = sub.data[0].Read<string>();
    ropeConnectedObject = objName;
      
    BlackBoard.Write("Player", "LastConnectedObject", objName);  // safeguard for robo lookup
    
    Vector3 targetingOrigin = BlackBoard.Read<Vector3>(ropeConnectedObject, "Position");
    
    BlackBoard.Write("Player", "TargetingOrigin", targetingOrigin);
    
    // Latching onto a lethal object costs one harpoon.
    if ( BlackBoard.Read<bool>(ropeConnectedObject, "IsLethal") ) {
      currentHarpoons--;
      BlackBoard.Write("Player", "HarpoonCount", _currentHarpoons);  
      this.SendMessage("Player", "DidConsumeHarpoon", _currentHarpoons); 
    }
  }
  
  void ReleaseRope() {
    ropeConnectedObject = string.Empty;
  }
  
  void DisplayHitAtLocation(Vector3 pos) {
    GameObject    hitInstance = Instantiate(hitPrefab) as GameObject;
    hitInstance.transform.position = pos;
  }
  
  /// <summary>
  /// Shows the hit effect 2 units toward negative z from the player's last published position, then
  /// activates each direct child.
  /// </summary>
  void ActivateParticles () {
    var killPosition = BlackBoard.Read<Vector3>("Player", "Position");
    DisplayHitAtLocation(killPosition + new Vector3(0.0f, 0.0f, -2.0f));
    
    foreach (Transform segment in transform)
      segment.gameObject.active = true;
  }
  
  void SetVelocity(Subscription sub) {
    rigidbody.velocity = sub.data[0].Read<Vector3>();
  }
  
  /// <summary>
  /// Death is announced and the restart screen shown only when the fire effect ends. If the player
  /// has been revived by then, nothing happens.
  /// </summary>
  void FireEmitDidEnd(Subscription sub) {
    if (!isAlive) {
      this.SendMessage("Player", "PlayerDidDie");
      this.SendMessage("UI", "ShowScreen", "RestartLevel");
    }
  }
  
  /// <summary>
  /// Checks run in order: already dead, immortal, invulnerable, shielded. A shielded hit uses up
  /// the shield and grants shieldHitInvulnerabilityDuration seconds of immunity instead of killing
  /// the player.
  /// </summary>
  void Die(Subscription sub) {
    if (!isAlive) return;  // we dont need delayed string of unmatched messages
    if (isImmortal) return;
    
    if (invulnerabilityTimer > 0f) return;
    
    if (_shieldActive) {
      invulnerabilityTimer = shieldHitInvulnerabilityDuration;
      shieldState = 0f;
      return;
    }
    
    isAlive = false;
    // As a trigger, the dead player's collider no longer collides; ActivateFeatherBonus makes it
    // solid again.
    collider.isTrigger = true;
    ActivateParticles();
    
    this.SendMessage(name, "ReleaseRope");

    // With the feather bonus collected, the rope is kept for the revival.
    if (isFeatherBonusCollected)
      return;

    this.SendMessage(name, "DestroyRope");
    this.SendMessage(name, "DisableRope");
  }
  
  void RopeDestroyed() {
  }
  
  /// <summary>
  /// A kinematic rigidbody ignores physics, so the Timer-driven MoveTowardsEOL controls the
  /// position.
  /// </summary>
  void EndOfLevel() {
    this.SendMessage(name, "DestroyRope");
    rigidbody.isKinematic = true;
    Timer.Add(0f, new Callback(MoveTowardsEOL), true);
  }

  /// <summary>
  /// The floater shows the raw delta, while the score adds the multiplied and truncated value.
  /// </summary>
  void GainScore (Subscription subscription) {
    int   scoreDelta = subscription.data[0].Read<int>();
    Vector3 position = subscription.data[1].Read<Vector3>();
    CreateFloatingIndicationForScore(scoreDelta, position);
    currentScore += (int)(scoreDelta * currentScoreMultiplier);
    BlackBoard.Write("Player", "Score", currentScore);
    this.SendMessage("Player", "ScoreDidChange", currentScore);
  }

  void PlayerDidCollect(Subscription subscription) {
    string collectedType    = subscription.data[2].Read<string>();

    if (collectedType == "Coin") {
      // The integer overload of Random.Range excludes its maximum, so count is 1.
      int count = UnityEngine.Random.Range(1, 2);
      for (int i=0; i<count; i++) {
        var     speed      = UnityEngine.Random.Range(0.5f, 0.75f); 
        var     ttl        = UnityEngine.Random.Range(1.2f, 1.5f);
        var     randomDir  = new Vector3(UnityEngine.Random.Range(-0.75f, 0.75f),
                                         UnityEngine.Random.Range(-0.1f, 0.1f),
                                         0);        
        // Each particle starts within 0.75 units horizontally and 0.1 vertically of the emitter,
        // and drifts down at 0.5 to 0.75 units per second for 1.2 to 1.5 seconds.
        coinCollectionEmitter.Emit(coinCollectionEmitter.transform.position + randomDir, Vector3.down * speed, 1f, ttl, Color.white);
      }
    }
  }
  
  /// <summary>
  /// Moves toward the EOL position on the BlackBoard at 3 units per second, without overshooting.
  /// </summary>
  void MoveTowardsEOL () {
    Vector3 pos = BlackBoard.Read<Vector3>("EOL", "Position");
    
    ourTransform.position = Vector3.MoveTowards(ourTransform.position, pos, 3f * Time.deltaTime);
  }
}
