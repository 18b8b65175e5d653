/*
 * Awards a bonus once every direct child of this object has been collected. One frame after Start,
 * it subscribes to each child's "WasCollected" by name and records the names. It then tells "Game"
 * how many children there are. A group with no children never completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tracks when a particular group of collectables has been collected then awards a bonus.
/// </summary>
[AddComponentMenu("PlayfieldComponents/Collectables/CollectableGroup")]
public class CollectableGroup : GameScript
{
	public int completionBonusScore = 2500;
	public String completeMessageDomain = string.Empty;
	public String completeMessageName = string.Empty;
	
	List<string> uncollected;
	int originalCount = 0;
	bool collectionCompleted = false;
	
	IEnumerator  Start(){
		
		base.Start();
		
		// Waits one frame before scanning the children.
		yield return null;
		
		uncollected = new List<string>();
		originalCount = 0;
		foreach (Transform t in transform){
			Subscribe(t.gameObject.name, "WasCollected", CollectionCallback);
			uncollected.Add(t.gameObject.name);
			originalCount ++;
		}
		
		SendMessage("Game","CollectableGroupDidActivate", this.name, this.transform.position, originalCount);
	}
	
	void CollectionCallback(Subscription subscription){
		// The subscription's domain is the sender's name, which is the child's name.
		string childName = subscription.domain;
		if (uncollected.Contains(childName)){
			uncollected.Remove(childName);
		}
		
		// The collectionCompleted flag keeps the completion messages from being sent again.
		if (uncollected.Count == 0 && !collectionCompleted){
			SendMessage("Player", "DidCompleteCollectableGroup", this.name, transform.position, completionBonusScore);
			// The extra message is sent only when both its domain and its name are set.
			if (completeMessageDomain.Length > 0 &&  completeMessageName.Length > 0){
				SendMessage(completeMessageDomain, completeMessageName, this.name, transform.position, completionBonusScore);
			}
			collectionCompleted = true;
		}
	}
}
