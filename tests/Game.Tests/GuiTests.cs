/*
 * Scene tests for the touch GUI: buttons pressed through simulated mouse or touch input, the
 * toggle, shop, pause and send-message buttons, the input's disable-until-message gate and the key
 * binding. Each test sets up GUI input with a SwipeInput and makes buttons through Button so their
 * fields are set before they wake. After one step lets them start, it presses at screen point
 * (320, 480) and checks the messages recorded by Listen.
 */
using UnityEngine;
using Xunit;

public class GuiTests : SceneTest {
	
	// A button at the screen's centre with its collider on the "GUI" layer, built inactive so its
	// inspector values are in place before it wakes.
	static T Button<T>(string name, System.Action<T> inspector = null) where T : GUIButton {
		GameObject button = new GameObject(name);
		button.active = false;
		button.layer = LayerMask.NameToLayer("GUI");
		// The radius 1 collider at the origin is what the press at (320, 480) hits.
		button.AddComponent<SphereCollider>().radius = 1;
		T script = button.AddComponent<T>();
		if (inspector != null) inspector(script);
		button.active = true;
		return script;
	}
	
	// Press at the centre, move dx pixels, release, and wait out the button's 0.1 s delay.
	static void Press(float dx = 0){
		Input.SetMousePosition(new Vector3(320, 480));
		Input.SetMouseButton(0, true);
		// The press and the move happen on separate frames, so the down position is seen before
		// any movement.
		Engine.Step();
		Input.SetMousePosition(new Vector3(320 + dx, 480));
		Engine.Step();
		Input.SetMouseButton(0, false);
		// The wait runs until after the button is released, so the delayed action has fired before
		// the asserts.
		Engine.Run(0.2f);
	}
	
	[Theory]
	[InlineData(0, 1)]
	[InlineData(20, 1)]
	[InlineData(-35, 0)]
	public void Buttons_TapFiresActionAndSwipeOver30PixelsCancelsIt(float dx, int fired){
		GuiInput(typeof(SwipeInput));
		Button<GUIRestartLevelButton>("RestartButton");
		Button<GUIButton>("HelpButton").transform.position = new Vector3(2, 3, 0);
		var restart = Listen("Game", "RestartLevel");
		var ups = Listen("InputSFX", "ButtonUp");
		Engine.Step();
		Press(dx);
		// A tap yields one ButtonUp and a cancelled swipe two, as 2 - fired gives.
		Assert.Equal(fired, restart.Count);
		// Only the pressed button is let up, the help button nobody pressed stays silent.
		Assert.Equal(2 - fired, ups.Count);
	}
	
	[Fact]
	public void ToggleButton_ShowsStoredStateAndSendsTheNewOne(){
		GuiInput(typeof(SwipeInput));
		Transform on = Make("On").transform, off = Make("Off").transform;
		// The stored MusicOn of true makes the toggle show On and hide Off at start; one press
		// sends false and swaps the two.
		BlackBoard.Write("Settings", "MusicOn", true);
		Button<GUIToggleButton>("MusicToggle", b => {
			b.domain = "Settings"; b.message = "SetMusic";
			b.stateBooleanBoard = "Settings"; b.stateBooleanEntry = "MusicOn";
			b.activeTransform = on; b.inactiveTransform = off;
		});
		var setMusic = Listen("Settings", "SetMusic");
		Engine.Step();
		Assert.True(on.gameObject.active && !off.gameObject.active);
		Press();
		Assert.False(setMusic[0][0].Read<bool>());
		Assert.True(off.gameObject.active && !on.gameObject.active);
	}
	
	[Theory]
	[InlineData(4, 1)]
	[InlineData(5, 5)]
	public void ShopBuyItemButton_BuysBelowThePlayersCoinsWhichTheCounterTakesOff(int price, int left){
		GuiInput(typeof(SwipeInput));
		Make("CoinRenderer", typeof(GUICoinIndicator));
		Button<GUIShopBuyItemButton>("BuyMagnet", b => { b.price = price; b.purchaseTargetPrefab = Prefab("MagnetBonus"); });
		var coins = Listen("CoinRenderer", "NumberValueDidChange");
		Engine.Step(2); // the counter shows its 0 a frame after Start
		// Each coin gets its own name, so all five are counted.
		for (int i = 0; i < 5; i++) Dispatcher.SendMessage("Player", "DidCollect", "Coin_" + i, "", "Coin");
		Press();
		Assert.Equal(left, coins[coins.Count - 1][0].Read<int>());
		Assert.Equal(left, BlackBoard.Read<int>("Player", "Coins"));
	}
	
	[Fact]
	public void PauseButton_AlternatesPauseAndReturnToGame(){
		GuiInput(typeof(SwipeInput));
		Button<GUIPauseButton>("PauseButton");
		var pause = Listen("Game", "Pause");
		var resume = Listen("Game", "ReturnToGame");
		Engine.Step();
		// Presses alternate: the first sends Pause only, the second ReturnToGame only.
		Press();
		Assert.Single(pause);
		Assert.Empty(resume);
		Press();
		Assert.Single(pause);
		Assert.Single(resume);
	}
	
	[Fact]
	public void GUIInput_IgnoresTouchesUntilTheAwaitedMessage(){
		GuiInput(typeof(SwipeInput));
		Button<GUISendMessageButton>("PlayButton", b => { b.domain = "UI"; b.message = "ShowScreen"; b.stringArgument = "LevelSelect"; });
		var show = Listen("UI", "ShowScreen");
		Engine.Step();
		// Until UI sends LevelLoadingDidFinish, presses are ignored; afterwards the same press
		// sends ShowScreen with "LevelSelect".
		Dispatcher.SendMessage("GUIInput", "DisableUntilMessage", "UI", "LevelLoadingDidFinish");
		Press();
		Assert.Empty(show);
		Dispatcher.SendMessage("UI", "LevelLoadingDidFinish");
		Press();
		Assert.Equal("LevelSelect", show[0][0].Read<string>());
	}
	
	[Fact]
	public void GUIInput_PhoneTouchesPressButtons(){
		// On Android the input reads touches rather than the mouse.
		Application.platform = RuntimePlatform.Android;
		GuiInput(typeof(SwipeInput));
		Button<GUINextLevelButton>("NextButton");
		var next = Listen("Game", "LoadNextLevel");
		Engine.Step();
		Input.SetTouches(new Touch(0, new Vector2(320, 480), Vector2.zero, TouchPhase.Began));
		Engine.Step(2);
		// The touch ends 2 pixels from where it began, well under the swipe limit, so it counts as
		// a tap.
		Input.SetTouches(new Touch(0, new Vector2(322, 480), Vector2.zero, TouchPhase.Ended));
		Engine.Run(0.2f);
		Assert.Single(next);
	}
	
	[Fact]
	public void BindKeyToMessage_SendsOncePerPress(){
		BindKeyToMessage bind = Make("Keys", typeof(BindKeyToMessage)).GetComponent<BindKeyToMessage>();
		bind.key = KeyCode.Escape; bind.domain = "UI"; bind.message = "ShowScreen"; bind.argument = "Pause";
		var show = Listen("UI", "ShowScreen");
		// The key is held down over three frames, yet only one ShowScreen is sent.
		Input.SetKey(KeyCode.Escape, true);
		Engine.Step(3);
		Assert.Equal("Pause", show[0][0].Read<string>());
		Assert.Single(show);
	}
}
