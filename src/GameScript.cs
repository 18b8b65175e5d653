/*
 * Base component that records every Dispatcher subscription made through it. Enabling or disabling
 * the component switches their delivery, and destroying it unsubscribes them and clears its
 * blackboard. Start creates the list, so subclasses call base.Start before subscribing.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameScript : MonoBehaviour {
	
	List<Subscription> subscriptions;
	protected bool purgeBlackboardOnDestroy = true;
	
	public void Unsubscribe(Subscription sub){
		Dispatcher.UnSubscribe(sub);
		if (subscriptions.Contains(sub)){
			subscriptions.Remove(sub);
		}
	}
	
	public Subscription Subscribe(string domain, string message, Callback callback){
		return Subscribe(new Subscription(domain, message, callback));
	}
	
	public Subscription Subscribe(string domain, string message, SubscriptionCallback callback){
		return Subscribe(new Subscription(domain, message, callback));
	}
	
	public Subscription Subscribe(Subscription subscription){
		Dispatcher.Subscribe(subscription);
		subscriptions.Add(subscription);
		// A subscription made while the component is disabled starts with delivery off.
		subscription.deliveryEnabled = enabled;
		return subscription;
	}
	
	public void SendMessage(Publisher publisher){
		Dispatcher.SendMessage(publisher);
	}
	
	public Publisher SendMessage(string domain, string message, params object[] args){
		return Dispatcher.SendMessage(domain, message, args);
	}
	
	public void SetSubscriptionsActive(bool enabled){
		// Unity runs OnEnable before Start, when the list does not exist yet.
		if (subscriptions == null){
			return;
		}
		
		for (int i = 0; i < subscriptions.Count; i++){
			subscriptions[i].deliveryEnabled = enabled;
		}
	}
	
	public virtual void OnEnable(){
		SetSubscriptionsActive(true);
		// Announces the change with the object's name as the domain.
		SendMessage(name, "Enabled");
	}
	
	public virtual void OnDisable(){
		SetSubscriptionsActive(false);
		SendMessage(name, "Disabled");
	}
	
	public void OnDestroy(){
		// Subclasses can set purgeBlackboardOnDestroy to false to keep the board named after this
		// object.
		if (purgeBlackboardOnDestroy){
			BlackBoard.Clear(name);
		}
		
		if (subscriptions != null && subscriptions.Count > 0){
			foreach (Subscription subscription in subscriptions){
				if (subscription != null){
					Dispatcher.UnSubscribe(subscription);
				}
			}
		}
	}
	
	void GameStartCallback(){
	}
	
	public void Start(){
		subscriptions = new List<Subscription>();
		Subscribe("Game", "GameDidStart", new Callback(GameStartCallback));
	}
}
