/*
 * Runs the checkpoint shop through player messages and simulated taps. Entering slides it from y
 * 0.7 to 0 and stops time; tapping an affordable item buys it and leaves; leaving slides it back
 * and restarts time. Shop builds the input, the coin counter and the controller, steps once so
 * they start, then collects five coins. Tap clicks at a screen pixel.
 */
using UnityEngine;
using Xunit;

public class ShopTests : SceneTest {
	
	/// <summary>
	/// The level's input object, a coin counter holding five collected coins, and the shop (a
	/// type the game keeps internal) with one item slot at viewport (0.1, 0.5) once slid in,
	/// selling one item as its inspector would list it; with a spare, a first slot above it whose
	/// item text still reads as the inspector left it.
	/// </summary>
	static GameObject Shop(int price, float rarity = 1f, string spare = null){
		// The input object gets no d-pad scheme before GeneralInput is added beside it.
		Make("Input", typeof(DpadProperties)).GetComponent<DpadProperties>().dpadControlScheme = DpadProperties.DpadControlScheme.None;
		GameObject.Find("Input").AddComponent<GeneralInput>();
		Make("CoinRenderer", typeof(GUICoinIndicator));
		CheckpointShopController controller = Make("CheckpointShop").AddComponent<CheckpointShopController>();
		// A rarity of 0 leaves nothing to sell, as Shop_WithNothingToSellLeavesAtOnceAndTimeRunsOn
		// shows.
		CheckpointShopController.ShopSellableEntry entry = new CheckpointShopController.ShopSellableEntry { itemText = "Magnet", rarity = rarity, basePrice = price, collectionPrefab = Prefab("MagnetBonus") };
		GUIText item = Make("Item", new Vector3(0.1f, 0.5f, 0), typeof(GUIText)).GetComponent<GUIText>();
		GUIText cost = Make("Price", new Vector3(0.5f, 0.5f, 0), typeof(GUIText)).GetComponent<GUIText>();
		item.transform.parent = cost.transform.parent = controller.transform;
		controller.shopSellableItems = new[] { entry };
		controller.itemTexts = new[] { item };
		controller.priceTexts = new[] { cost };
		if (spare != null){
			GUIText s = Make("Spare", new Vector3(0.1f, 0.7f, 0), typeof(GUIText)).GetComponent<GUIText>();
			s.text = spare;
			s.transform.parent = controller.transform;
			controller.itemTexts = new[] { s, item };
			controller.priceTexts = new[] { Make("SparePrice", typeof(GUIText)).GetComponent<GUIText>(), cost };
		}
		Engine.Step();
		// Coins are collected after the step, so the counter is already listening. The third
		// argument marks each as a coin.
		for (int i = 0; i < 5; i++) Dispatcher.SendMessage("Player", "DidCollect", "Coin_" + i, "", "Coin");
		return controller.gameObject;
	}
	
	static void Tap(float x, float y){
		// On the 640 by 960 screen, viewport (0.1, 0.5) is pixel (64, 480), so a tap at (70, 475)
		// lands on the item slot. A tap at (70, 665) lands on the spare at viewport y 0.7, pixel
		// 672.
		Input.SetMousePosition(new Vector3(x, y, 0));
		Click();
	}
	
	[Fact]
	public void Shop_EnteringStopsTimeBuyingTappedItemLeavesAndNextCheckpointReopens(){
		GameObject shop = Shop(3);
		var bought = Listen("Player", "DidBuyItem");
		var coins = Listen("CoinRenderer", "NumberValueDidChange");
		var left = Listen("Player", "PlayerDidExitShop");
		Assert.Equal(0.7f, shop.transform.position.y);
		Dispatcher.SendMessage("Player", "PlayerDidEnterShop");
		Engine.Run(1.2f);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(0f, shop.transform.position.y, 3);
		Assert.Equal("Magnet", shop.transform.Find("Item").GetComponent<GUIText>().text);
		Assert.Equal("3", shop.transform.Find("Price").GetComponent<GUIText>().text);
		
		Tap(70, 475);
		// DidBuyItem carries the price 3, the slot index 0 and the prefab's name, and the counter
		// drops from 5 to 2.
		Assert.Equal(new object[] { 3, 0, "MagnetBonus" }, new object[] { bought[0][0].Read<int>(), bought[0][1].Read<int>(), bought[0][2].Read<string>() });
		Assert.Equal(2, coins[coins.Count - 1][0].Read<int>());
		Assert.Single(left);
		Engine.Run(1.2f);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(0.7f, shop.transform.position.y, 3);
		
		// A second entry at the same checkpoint leaves time running. After PlayerReachedCheckpoint
		// the shop opens again and time slows.
		Dispatcher.SendMessage("Player", "PlayerDidEnterShop");
		Engine.Run(0.2f);
		Assert.Equal(1f, Time.timeScale);
		Dispatcher.SendMessage("Player", "PlayerReachedCheckpoint", 100);
		Dispatcher.SendMessage("Player", "PlayerDidEnterShop");
		Engine.Run(0.2f);
		Assert.True(Time.timeScale < 1f);
	}
	
	[Theory]
	[InlineData(5, 70, 475)]
	[InlineData(3, 600, 100)]
	public void Shop_TapOutsideLeavesAndPriceEqualToCoinsIsNotBought(int price, float x, float y){
		Shop(price);
		var bought = Listen("Player", "DidBuyItem");
		var left = Listen("Player", "PlayerDidExitShop");
		Dispatcher.SendMessage("Player", "PlayerDidEnterShop");
		Engine.Run(1.2f);
		Tap(x, y);
		Assert.Empty(bought);
		// At price 5, equal to the five coins, tapping the item neither buys nor leaves. At price
		// 3, a tap far from the slot leaves without buying.
		Assert.Equal(price == 5 ? 0 : 1, left.Count);
	}
	
	[Fact]
	public void Shop_WithNothingToSellLeavesAtOnceAndTimeRunsOn(){
		GameObject shop = Shop(3, 0f);
		var left = Listen("Player", "PlayerDidExitShop");
		Dispatcher.SendMessage("Player", "PlayerDidEnterShop");
		Engine.Run(1.2f);
		Assert.Single(left);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(0.7f, shop.transform.position.y, 3);
	}
	
	[Fact]
	public void Shop_TappingASlotLeftEmptyBuysNothingAndStaysOpen(){
		Shop(3, 1f, "Item");
		var bought = Listen("Player", "DidBuyItem");
		var left = Listen("Player", "PlayerDidExitShop");
		Dispatcher.SendMessage("Player", "PlayerDidEnterShop");
		Engine.Run(1.2f);
		Tap(70, 665);
		Assert.Empty(bought);
		Assert.Empty(left);
	}
}
