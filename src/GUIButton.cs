/*
 * Base class for touch buttons. A touch start selects the button, shrinks it to 90%, plays a sound
 * and starts listening to global GUI touches. Touching another object, or swiping more than 30
 * from the start point, unselects it. When the touch ends, the button scales back, and 0.1 seconds
 * later calls OnButton only if it is still selected. The scale tweens ignore the time scale.
 */
using UnityEngine;

public class GUIButton : GameScript {
	private Vector2 touchStartPosition;
	private bool selected;

	private Vector3 oldScale;
	
	[HideInInspector]
	public Transform ourTransform;
	private Vector3 originalScale;
	
	private Subscription touchSubscription;
	
	public void Start()
	{
		base.Start();
		ourTransform = transform;
		originalScale = ourTransform.localScale;
		
		// Per-button touch messages arrive on the object's own name; swipes and unselect requests
		// arrive on the shared GUI channel.
		Subscribe(name, "TouchDidStart", TouchDidStart);
		Subscribe(name, "Touch", Touch);
		Subscribe(name, "TouchDidEnd", TouchDidEnd);
		Subscribe("GUI", "SwipeLeft", Swipe);
		Subscribe("GUI", "SwipeRight", Swipe);
		Subscribe("GUI", "UnselectButtons", Unselect);
	}
	
	void OnDisable()
	{
		base.OnDisable();
		transform.localScale = originalScale;

	}
	
	void TouchDidStart(Subscription subscription)
	{
		Vector2 position = subscription.data[0].Read<Vector2>();
		touchStartPosition = position;
		selected = true;
		
		
		oldScale = ourTransform.localScale;
		
		iTween.ScaleTo(gameObject, iTween.Hash("scale", originalScale * 0.9f, "time", 0.2f, "ignoretimescale", true));
		SendMessage("InputSFX", "ButtonDown");
		// Kept so the global Touch listener can be removed on touch end or unselect.
		touchSubscription = Subscribe("GUI", "Touch", Touch);
	} 
	
	void Touch(Subscription subscription)
	{
		// Only messages that carry the touched object's name at index 1 are considered; for these,
		// touching anything else unselects the button.
		if(subscription.data == null || subscription.data.Length < 2)
		{
			return;
		}
		string touchedObjectName = subscription.data[1].Read<string>();
		if(name != touchedObjectName)
		{
			Unselect();
		}
	}
	
	void TouchDidEnd(Subscription subscription)
	{
		iTween.ScaleTo(gameObject, iTween.Hash("scale", originalScale, "time", 0.15f, "ignoretimescale", true));
		
		SendMessage("InputSFX", "ButtonUp");
		if(touchSubscription != null) {
			touchSubscription.UnSubscribe();
		}
		// Any Unselect during this delay cancels the press.
		Timer.Add(0.1f, Activate);
	}
	
	void Unselect()
	{
		if(!selected)
			return;

		if(touchSubscription != null) {
			touchSubscription.UnSubscribe();
		}
		iTween.ScaleTo(gameObject, iTween.Hash("scale", originalScale, "time", 0.15f, "ignoretimescale", true));
		SendMessage("InputSFX", "ButtonUp");
		selected = false;
	}
	
	void Swipe(Subscription subscription)
	{
		Vector2 position = subscription.data[0].Read<Vector2>();
		if(Vector2.Distance(touchStartPosition, position) > 30)
		{
			Unselect();
		}
	}

	void Activate()
	{
		if(!selected)
			return;

		selected = false;
		OnButton ();
	}
	
	public virtual void OnButton()
	{
	}
}
