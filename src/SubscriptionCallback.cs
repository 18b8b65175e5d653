/// <summary>
/// A message callback that receives its subscription, whose data holds the message's arguments.
/// </summary>
public delegate void SubscriptionCallback(Subscription subscription);
