/*
 * Counts collected coins, subtracts purchases (never going below zero), and publishes each new
 * total to the blackboard and to its own display.
 */
using UnityEngine;

public class GUICoinIndicator : GameScript {
	
	int coins= 0;
	
	void Start()
	{
		base.Start();
		Subscribe("Player", "DidCollect", DidCollect);
		Subscribe("Player", "DidBuyItem", BoughtItem);
		// Sends the initial 0 from a zero-delay timer rather than directly from Start.
		Timer.Add(0f, Initialize);
	}

	void Initialize()
	{
		SendMessage(name, "NumberValueDidChange", 0);
	}
	
	void DidCollect(Subscription subscription)
	{
		// The local name hides the component's name, hence this.name below; only items named
		// "Coin" count.
		string name = subscription.data[2].Read<string>();	
		if(name != "Coin")
			return;

		coins++;
		BlackBoard.Write("Player", "Coins", coins);
		SendMessage(this.name, "NumberValueDidChange", coins);
	}
	
	void BoughtItem(Subscription subscription)
	{
		int itemCost = subscription.data[0].Read<int>();
		coins -= itemCost;
		// The count never goes below zero, and is mirrored to the blackboard as on collection.
		if(coins < 0)
			coins = 0;
		BlackBoard.Write("Player", "Coins", coins);
		SendMessage(name, "NumberValueDidChange", coins);
	}
}
