/*
 * Makes a playfield object collectable by the player. A repeating timer pulls coins, and any item
 * with attraction on, toward the player's position read from the BlackBoard. When the player's
 * collider enters, the item moves to z -1000 and sends collection, score and bonus messages, once
 * only. Collectables can form a chain through nextInSequence. Each one starts the next, which
 * hides at z -1000 until the previous one sends "WasCollected". The last one in the chain then
 * reports that the sequence is complete.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[RequireComponent(typeof(PlayfieldObject))]
[AddComponentMenu("PlayfieldComponents/Collectables/Collectable")]
public class Collectable : PlayfieldComponent 
{
	public enum CollectableType{
		None,
		Coin,
		EndOfLevelBonus
	}
	public int  baseScoreValue = 100;
	public int  scoreValueRandomAdder;
	public string categoryName = "Generic";
	public CollectableType collectableType;
	public bool  isAttractedToPlayer;
	/// <summary>
	/// Caps how far an attracted item moves per tick: 5 times deltaTime, so 0.1 units at a
	/// deltaTime of 0.02.
	/// </summary>
	private float maxAttractionSpeed = 5F;
	public GameObject nextInSequence;
	public string sequenceNotificationDomain;
	
	[Serializable]
	public class CollectionBonusEffect{
		public string attribute;
		public PlayerStats.AttributeModifierType modifierType;
		public float change;
		public float duration;
		public CollectionBonusEffect(string attribute, PlayerStats.AttributeModifierType mod, float change, float dur){
			this.attribute = attribute;
			modifierType = mod;
			this.change = change;
			duration = dur;
		}
	}
	
	public CollectionBonusEffect[] collectionBonusEffects;
	
	//Original z position, restored when the previous collectable in the sequence is collected
	private float oldZ;
	
	/// <summary>
	/// Read again from the BlackBoard on every tick, so range changes take effect at once.
	/// </summary>
	private float attractionRange;
	
	private bool isCollected;
	/// <summary>
	/// Set only when the previous link in the chain has been collected; it gates the completion
	/// message.
	/// </summary>
	private bool inSequence;
	private PlayfieldObject playfieldObject;
	private float currentAttractionSpeed;
	private bool isPlayerInRange;
	private Timer updateTimer;
	
	void Start()
	{
		base.Start();
		playfieldObject = GetComponent<PlayfieldObject>();
		playfieldObject.isCollectable = true;
		
		if (playfieldObject){
			Subscribe(this.name, "CollectableSequenceStarted", SequenceStart);
		}
		
		if (sequenceNotificationDomain.Length == 0){
			sequenceNotificationDomain = "Game";
		}
		
		if (nextInSequence != null){
			SendMessage(nextInSequence.name, "CollectableSequenceStarted", this.name);
			SendMessage(sequenceNotificationDomain, "CollectableSequenceStarted", this.name);
		}
		
		// The first tick comes after a random delay of 0.1 to 1 second, so items placed together
		// don't all poll on the same frame.
		updateTimer = Timer.Add(UnityEngine.Random.Range(0.1f,1f),TimedUpdate,true);
	}
	
	/// <summary>
	/// Moves the collectable towards the player while the player is within attraction range.
	/// </summary>
	private void TimedUpdate(){
		if (this == null) return;
		
		// Removes the timer, but the rest of this tick still runs.
		if (isCollected) updateTimer.Remove();
		
		// Coins always attract and use their own range key; other types attract only when
		// isAttractedToPlayer is set.
		if (isAttractedToPlayer || collectableType == CollectableType.Coin){
			if (collectableType == CollectableType.Coin){
				attractionRange = BlackBoard.Read<float>("Player", "CoinAttractionRange");
			} else {
				attractionRange = BlackBoard.Read<float>("Player", "CollectableAttractionRange");
			}
			Vector3 playerPosition = BlackBoard.Read<Vector3>("Player", "Position");
			float distance = Vector3.Distance(ourTransform.position, playerPosition);
			if (distance < attractionRange){
				isPlayerInRange = true;	
			} else {
				// Out of range, the next check is delayed by an amount derived from the distance,
				// and the item doesn't move.
				updateTimer.delay = TimerUtils.GetDelayFromDistance(distance);
				return;
			}
			
			// Always true here, since the out-of-range branch has already returned; the flag is
			// never reset.
			if (isPlayerInRange)
			{
				base.transform.position = Vector3.MoveTowards(ourTransform.position,playerPosition, maxAttractionSpeed * Time.deltaTime);
			}
			// While in range, a zero delay makes the next step come as soon as the timer allows.
			updateTimer.delay = 0f;
		}
	}
	
	private void SequenceStart(Subscription sub){
		// The first data item is the name of the previous collectable, sent from its Start.
		string nameThatCalled = sub.data[0].Read<string>();
		Vector3 pos = ourTransform.position;
		
		oldZ = pos.z;
		// Pushes this item to z -1000 so it stays out of play until the previous item is
		// collected.
		pos.z = -1000;
		
		ourTransform.position = pos;
		
		Subscribe(nameThatCalled, "WasCollected", PreviousInSequenceCollected);
	}
	
	private void PreviousInSequenceCollected(){
		Vector3 pos = ourTransform.position;
		pos.z = oldZ;
		ourTransform.position = pos;
		inSequence = true;
	}
	
	private void OnTriggerEnter(Collider hit){
		// The isCollected check makes later trigger entries do nothing.
		if (hit.gameObject.CompareTag("Player") && !isCollected){
			Vector3 origin = base.transform.position;
			origin.z = -1000;
			base.transform.position = origin;
			SendMessage(this.name, "WasCollected", hit.gameObject.name);
			SendMessage("Player", "DidCollect", this.name, categoryName, collectableType.ToString());
			if (collectableType == CollectableType.EndOfLevelBonus){
				SendMessage("Player", "DidCollectEOLBonus", this.name, categoryName);
			} else {
				SendMessage("Player", "DidCollectNormalBonus", this.name, categoryName);
			}
			isCollected = true;
			
			int finalScoreValue = baseScoreValue;
			// Int Random.Range excludes its maximum, so base 100 with adder 50 gives 100 to 149,
			// and an adder of 0 adds nothing.
			finalScoreValue += UnityEngine.Random.Range(0,scoreValueRandomAdder);
			
			if (finalScoreValue > 0){
				Vector3 scoreGainPosition = origin;
				if (collectableType != CollectableType.Coin){
					// The item now sits at z -1000, so adding 1000 puts non-coin score popups at z
					// 0. Coin popups stay at -1000.
					scoreGainPosition += new Vector3(0,0,1000);
				}
				SendMessage("Player", "DidGainScore", finalScoreValue, scoreGainPosition);
			}
			for (int i = 0; i < collectionBonusEffects.Length; i++){
				CollectionBonusEffect effect = collectionBonusEffects[i];
				SendMessage("Player", "SetAttributeModifier", effect.attribute, effect.modifierType, effect.change, effect.duration);
			}
			
			// Only the last link, reached through the chain, reports completion.
			if (inSequence && nextInSequence == null){
				SendMessage(sequenceNotificationDomain, "CollectableSequenceDidComplete", this.name);
			}
		}
	}
}
