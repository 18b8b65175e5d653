using System.Reflection;
using UnityEngine;
using Xunit;

public class MessagingTests : SceneTest {
	
	// A click at the screen's centre, then time for the button's 0.1 s timer.
	static void Press(){
		Input.SetMousePosition(new Vector3(320, 480));
		Input.SetMouseButton(0, true);
		Engine.Step();
		Input.SetMouseButton(0, false);
		Engine.Run(0.2f);
	}
	
	[Fact]
	public void Messaging_PausedButtonFiresByTimerWaitsForInputAndFollowsItsEnabledState(){
		Time.timeScale = 0;
		GuiInput();
		GameObject button = Make("ResumeButton", typeof(SphereCollider), typeof(GUISendMessageButton));
		button.layer = LayerMask.NameToLayer("GUI");
		GUISendMessageButton script = button.GetComponent<GUISendMessageButton>();
		script.domain = "Game";
		script.message = "ReturnToGame";
		var resumed = Listen("Game", "ReturnToGame");
		var disabled = Listen("ResumeButton", "Disabled");
		Engine.Step();
		// As GUILoadLevelButton sends it: input waits for the level to load.
		Dispatcher.SendMessage("GUIInput", "DisableUntilMessage", "UI", "LevelLoadingDidFinish");
		var loaded = Listen("UI", "LevelLoadingDidFinish");
		Press();
		Assert.Empty(resumed);
		// GUIInput's waiter unsubscribes itself in delivery; the subscriber after it still hears.
		Dispatcher.SendMessage("UI", "LevelLoadingDidFinish");
		Dispatcher.SendMessage("UI", "LevelLoadingDidFinish");
		Assert.Equal(2, loaded.Count);
		Press();
		Assert.Single(resumed);
		script.enabled = false;
		Assert.Single(disabled);
		Press();
		Assert.Single(resumed);
		script.enabled = true;
		Press();
		Assert.Equal(2, resumed.Count);
	}
	
	[Fact]
	public void Timers_DelaySetInCallbackPausePublisherAndSceneUnload(){
		int fired = 0;
		Timer timer = null;
		timer = Timer.Add(0.1f, () => { fired++; timer.delay = 0.5f; }, true);
		Timer.Add(0f, new Publisher("Game", "Tick", 7));
		var ticks = Listen("Game", "Tick");
		Engine.Step();
		Assert.Equal(7, ticks[0][0].Read<int>());
		Engine.Run(0.2f);
		Assert.Equal(1, fired);
		Engine.Run(0.45f);
		Assert.Equal(2, fired);
		timer.Pause();
		Engine.Run(1f);
		timer.Play();
		Assert.Equal(2, fired);
		Engine.Run(0.55f);
		Assert.Equal(3, fired);
		Engine.Reset();
		Timer.Add(1f, () => {});
		Engine.Run(2f);
		Assert.Equal(3, fired);
		Assert.Single(ticks);
	}
	
	[Fact]
	public void Board_ConvertsLikeMessagesAndGoesWithItsObject(){
		// Collectable sends its enum, PlayerStats reads an int; GUIInput sends a Vector2, TouchablePlatform reads a Vector3.
		var bonus = Listen("Player", "SetAttributeModifier");
		var touch = Listen("GUI", "TouchDidStart");
		Dispatcher.SendMessage("Player", "SetAttributeModifier", "shieldState", PlayerStats.AttributeModifierType.Assign, 1f, 2f);
		Dispatcher.SendMessage("GUI", "TouchDidStart", new Vector2(1, 2), "");
		Assert.Equal(4, bonus[0][1].Read<int>());
		Assert.Equal(new Vector3(1, 2, 0), touch[0][0].Read<Vector3>());
		// RopeController calls .Length on a target only TargetIndicator writes.
		Assert.Equal("", BlackBoard.Read<string>("Player", "TargetIndicatorTarget"));
		// BlackboardTesting (internal) shows the boards in the inspector.
		GameObject enemy = Make("Enemy", new Vector3(1, 2, 0), typeof(PlayfieldObject), typeof(BlackboardTesting));
		enemy.GetComponent<PlayfieldObject>().isLethal = true;
		Engine.Step();
		Assert.Equal(new[] { "Enemy" }, BlackBoard.GetAllBoardsContaining("IsLethal"));
		Assert.Equal(new Vector2(1, 2), BlackBoard.Read<Vector2>("Enemy", "Position"));
		BlackboardTesting.Board shown = enemy.GetComponent<BlackboardTesting>().Boards[0];
		Assert.Equal("Enemy", shown.name);
		Assert.Contains("IsRopable", shown.fields);
		Object.Destroy(enemy);
		Engine.Step();
		Assert.DoesNotContain("Enemy", BlackBoard.GetAllBoardNames());
		Dispatcher.SendMessage("Enemy", "SetLethality", true);
		Assert.Empty(BlackBoard.GetAllBoardsContaining("IsLethal"));
		// The documentation attributes scripts carry, several on one method.
		Assert.Equal(2, typeof(TrickController).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance).GetCustomAttributes(typeof(SubscriptionDocumentation), false).Length);
		Assert.Equal("DidExecuteTrick", typeof(TrickController).GetMethod("CommitPartial", BindingFlags.NonPublic | BindingFlags.Instance).GetCustomAttribute<MessageDocumentation>().message);
	}
}
