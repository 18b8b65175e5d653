/// <summary>
/// A callback registered with the Dispatcher for one domain and message. While deliveryEnabled is
/// false the subscription stays registered but receives nothing.
/// </summary>
public class Subscription {
	
	public string domain;
	public string message;
	/// <summary>
	/// The arguments of the message being delivered, one MessageData each.
	/// </summary>
	public MessageData[] data = new MessageData[0];
	public bool deliveryEnabled = true;
	
	Callback callback;
	SubscriptionCallback subscriptionCallback;
	internal bool isSubscribed;
	
	public Subscription(string domain, string message, Callback callback){
		this.domain = domain;
		this.message = message;
		this.callback = callback;
	}
	
	public Subscription(string domain, string message, SubscriptionCallback callback){
		this.domain = domain;
		this.message = message;
		this.subscriptionCallback = callback;
	}
	
	public void UnSubscribe(){
		Dispatcher.UnSubscribe(this);
	}
	
	/// <summary>
	/// True when the callback belongs to an engine object that has since been destroyed.
	/// </summary>
	internal bool IsOwnerDestroyed(){
		object target = callback != null ? callback.Target : (subscriptionCallback != null ? subscriptionCallback.Target : null);
		UnityEngine.Object owner = target as UnityEngine.Object;
		return (object)owner != null && !owner;
	}
	
	internal void Deliver(MessageData[] data){
		this.data = data;
		if (callback != null){
			callback();
		}
		if (subscriptionCallback != null){
			subscriptionCallback(this);
		}
	}
}
