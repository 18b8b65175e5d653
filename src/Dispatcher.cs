using System.Collections.Generic;

/// <summary>
/// Delivers messages, named by a domain and a message, at once to every subscription for them.
/// </summary>
public static class Dispatcher {
	
	static Dictionary<string, List<Subscription>> subscriptions = new Dictionary<string, List<Subscription>>();
	
	static string Key(string domain, string message){
		return domain + "\n" + message;
	}
	
	public static Subscription Subscribe(Subscription subscription){
		string key = Key(subscription.domain, subscription.message);
		List<Subscription> list;
		if (!subscriptions.TryGetValue(key, out list)){
			list = new List<Subscription>();
			subscriptions[key] = list;
		}
		if (!list.Contains(subscription)){
			list.Add(subscription);
		}
		subscription.isSubscribed = true;
		return subscription;
	}
	
	public static Subscription Subscribe(string domain, string message, Callback callback){
		return Subscribe(new Subscription(domain, message, callback));
	}
	
	public static Subscription Subscribe(string domain, string message, SubscriptionCallback callback){
		return Subscribe(new Subscription(domain, message, callback));
	}
	
	public static void UnSubscribe(Subscription subscription){
		if (subscription == null){
			return;
		}
		List<Subscription> list;
		if (subscriptions.TryGetValue(Key(subscription.domain, subscription.message), out list)){
			list.Remove(subscription);
		}
		subscription.isSubscribed = false;
	}
	
	/// <summary>
	/// Delivers to the subscriptions registered when sending starts, in the order they subscribed;
	/// one unsubscribed on the way is skipped, one subscribed on the way waits for the next message.
	/// A subscription whose owner was destroyed without unsubscribing is dropped.
	/// </summary>
	public static void SendMessage(Publisher publisher){
		List<Subscription> list;
		if (!subscriptions.TryGetValue(Key(publisher.domain, publisher.message), out list) || list.Count == 0){
			return;
		}
		
		MessageData[] data = publisher.MakeData();
		Subscription[] receivers = list.ToArray();
		for (int i = 0; i < receivers.Length; i++){
			Subscription subscription = receivers[i];
			if (!subscription.isSubscribed || !subscription.deliveryEnabled){
				continue;
			}
			if (subscription.IsOwnerDestroyed()){
				UnSubscribe(subscription);
				continue;
			}
			subscription.Deliver(data);
		}
	}
	
	public static Publisher SendMessage(string domain, string message, params object[] args){
		Publisher publisher = new Publisher(domain, message, args);
		SendMessage(publisher);
		return publisher;
	}
}
