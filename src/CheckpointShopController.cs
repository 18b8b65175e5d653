/*
 * Runs a shop that stops time at checkpoints. When the player enters, it eases Time.timeScale down
 * to zero, slides its UI into view, fills the item slots from a random draw of sellable entries
 * and listens for touches. A touch that buys an item, or misses every item text, closes the shop:
 * time ramps back up, the UI slides away, touch listening ends and re-entry is blocked until the
 * next PlayerReachedCheckpoint. The UI tweens ignore time scale, so they still move while time is
 * stopped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

class CheckpointShopController : PlayfieldComponent
{
	public enum ShopPurchaseType
	{
		BasicItem,
		Nothing
	}
	
	
	[System.Serializable]
	public class ShopSellableEntry
	{
		public ShopPurchaseType type;
		public string itemText;
		/// <summary>
		/// Chance threshold: an entry is offered when the shared roll in SelectNewItems falls below
		/// it, so 0 never offers and larger values offer more often.
		/// </summary>
		public float rarity;
		public int basePrice;
		public GameObject collectionPrefab;
	}
	
	public ShopSellableEntry[] shopSellableItems;
	
	bool canEnterShop = true;
	
	public GUIText[] priceTexts;
	public GUIText[] itemTexts;
	/// <summary>
	/// Parallel to itemTexts and priceTexts by index; a null slot cannot be bought. Its length
	/// comes from priceTexts while SelectNewItems indexes all three by the length of itemTexts, so
	/// the arrays need matching lengths.
	/// </summary>
	ShopSellableEntry[] currentEntries;
	
	bool shopActive = false;
	
	/// <summary>
	/// Saved by SlowDownTime and restored by RestartTime.
	/// </summary>
	float origTimeScale;
	
	Transform shopUITransform;
	
	Subscription touchSubscription;
	
	// Use this for initialization
	void Start ()
	{
		base.Start();
		
		shopUITransform = gameObject.transform;
		
		shopUITransform.position = new Vector3(0,0.7f,0);
		
		currentEntries = new ShopSellableEntry[priceTexts.Length];
		for (int i = 0; i < currentEntries.Length; ++i)
		{
			currentEntries[i] = null;
		}
		
		Subscribe("Player", "PlayerDidEnterShop", ActivateShop);
		Subscribe("Player", "PlayerReachedCheckpoint", AllowShopEntry);
	}
	
	IEnumerator RestartTime()
	{
		if( Time.timeScale != 0.0f )
		{
			yield break;
		}
		
		// Raises timeScale by twice the real seconds elapsed each frame, so from 0 back to 1 takes
		// about half a second of real time; the assignment after the loop trims any overshoot.
		float lastTime = Time.realtimeSinceStartup;
		Time.timeScale = 0.0f;
		while( Time.timeScale < origTimeScale )
		{
			float diff = Time.realtimeSinceStartup - lastTime;
			Time.timeScale += 2.0f * diff;
			lastTime = Time.realtimeSinceStartup;
			
			yield return 0;
		}
		
		Time.timeScale = origTimeScale;
	}
	
	IEnumerator SlowDownTime()
	{
		// Uses real time because timeScale itself is changing; from 1 it reaches 0 in about 0.5 s
		// of real time, and the final assignment clears any negative overshoot.
		origTimeScale = Time.timeScale;
		
		float lastTime = Time.realtimeSinceStartup;
		while( Time.timeScale > 0.0f )
		{
			float diff = Time.realtimeSinceStartup - lastTime;
			Time.timeScale -= 2.0f * diff;
			lastTime = Time.realtimeSinceStartup;
			
			yield return 0;
		}
		
		Time.timeScale = 0.0f;
	}
	
	
	void SelectNewItems()
	{
		List<ShopSellableEntry> selectableItems = new List<ShopSellableEntry>();
		// One roll is shared by all entries, so eligible sets are nested: with rarities 0.2 and
		// 0.8 and a roll of 0.5, only the 0.8 entry qualifies.
		float sellchance = Random.Range(0.0f, 1.0f);
		for(int i = 0; i < shopSellableItems.Length; i++)
		{
			if( sellchance < shopSellableItems[i].rarity )
			{
				selectableItems.Add(shopSellableItems[i]);
			}
		}
		
		if( selectableItems.Count > 0 )
		{
			// Fills slots from the last index down, drawing without repeats; when fewer entries
			// qualify than there are slots, the lower slots keep their earlier contents.
			for(int i = itemTexts.Length; i > 0 && selectableItems.Count > 0; i--)
			{
				int index = Random.Range(0, selectableItems.Count);
				ShopSellableEntry selectedEntry = selectableItems[index];
				itemTexts[i-1].text = selectedEntry.itemText;
				priceTexts[i-1].text = selectedEntry.basePrice.ToString();
				
				currentEntries[i-1] = selectedEntry;
				
				selectableItems.RemoveAt(index);
			}
		}
		else
		{
			ExitShop();
		}
	}
	
	
	bool  AttemptPurchaseOfItemAtIndex(int index)
	{
		bool wasItemPurchased = false;
		ShopSellableEntry entry = currentEntries[index];
		
		int coins = BlackBoard.Read<int>("Player", "Coins");
		// Price must be strictly below the coin count, so 10 coins cannot buy a 10-coin item.
		// Coins are not changed here; the Player side receives the price.
		if( entry != null && entry.basePrice < coins )
		{
			this.SendMessage("Player", "DidBuyItem", entry.basePrice, entry.type, entry.collectionPrefab.name);
			wasItemPurchased = true;
		}
		
		return wasItemPurchased;
	}
	
	
	void TouchInput(Subscription sub)
	{
		// Touches count only once time has fully stopped, so the slow-down must finish first.
		if( shopActive && Time.timeScale == 0.0f )
		{
			Vector3 screenPos = sub.data[0].Read<Vector2>();
			bool didHitText = false;
			bool didPurchase = false;
		
			for (int i = 0;i < itemTexts.Length;++i)
			{
				GUIText textElement = itemTexts[i];
				if(textElement.HitTest(screenPos))
				{
					didPurchase = AttemptPurchaseOfItemAtIndex(i);
					didHitText = true;
				}
			}
			
			// A touch on an item that cannot be bought leaves the shop open; any other touch
			// closes it.
			if( !didHitText || didPurchase )
			{
				ExitShop();
			}
		}
	}
	
	
	void ActivateShop (Subscription sub)
	{
		if( !shopActive && canEnterShop )
		{
			StartCoroutine("SlowDownTime");
			
			touchSubscription = Subscribe("Input", "TouchDidStart", TouchInput);
			
			shopActive = true;
			
			iTween.MoveTo(gameObject, iTween.Hash("y", 0.0f, "time", 1, "easetype", "easeoutbounce", "ignoretimescale", true));
			
			// Last, so that with nothing to sell ExitShop finds the shop active and leaves at once.
			SelectNewItems();
		}
	}
	
	void ExitShop()
	{
		if( shopActive )
		{
			// Leaving before time has stopped ends the slow-down where it is.
			StopCoroutine("SlowDownTime");
			StartCoroutine("RestartTime");
			shopActive = false;
	
			iTween.MoveTo(gameObject, iTween.Hash("y", 0.7f, "time", 1, "easetype", "easeoutbounce", "ignoretimescale", true));
			
			Unsubscribe(touchSubscription);
			touchSubscription = null;
			this.SendMessage("Player", "PlayerDidExitShop");
			
			// Re-entry stays blocked until AllowShopEntry runs on the next checkpoint.
			canEnterShop = false;
		}
	}


	void AllowShopEntry()
	{
		canEnterShop = true;
	}
}
