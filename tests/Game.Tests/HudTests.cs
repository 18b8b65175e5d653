/*
 * Scene tests for the HUD: number displays that roll digit objects in and out; score, coin and FPS
 * counters; and icon indicators whose children sit at y 0 or 1000. They also cover reward icons
 * filled against level reward limits, the checkpoint counter and bar, and the comment bar.
 * Displays get ten digit prefabs, and Shown reads the number back from which digits are active and
 * rolling in. Tests write blackboard entries and send messages, then advance time and compare
 * digits, recorded counter values and positions.
 */
using System;
using UnityEngine;
using Xunit;

public class HudTests : SceneTest {
	
	/// <summary>
	/// A number display as the HUD scene holds one: named after its message domain, ten digit
	/// prefabs each with "rollin"/"rollout" clips, and any scripts beside it.
	/// </summary>
	static GameObject Display(string name, int digits, Type renderer, params Type[] more){
		GameObject display = Make(name, renderer);
		GameObject[] prefabs = new GameObject[10];
		for (int i = 0; i < 10; i++){
			// The 9 s clips outlast every wait in these tests, so a digit rolled in is still
			// playing "rollin" when Shown reads it.
			Animation a = Prefab(i.ToString(), typeof(Animation)).animation;
			a.AddClip(new AnimationClip { name = "rollin", length = 9f }, "rollin");
			a.AddClip(new AnimationClip { name = "rollout", length = 9f }, "rollout");
			prefabs[i] = a.gameObject;
		}
		// Reflection lets either renderer type be passed in; each must declare public digitPrefabs
		// and digitCount fields, or GetField returns null and SetValue throws.
		renderer.GetField("digitPrefabs").SetValue(display.GetComponent(renderer), prefabs);
		renderer.GetField("digitCount").SetValue(display.GetComponent(renderer), digits);
		foreach (Type t in more) display.AddComponent(t);
		return display;
	}
	
	/// <summary>
	/// The digits a display shows: per slot the digit object that is active and rolled in last.
	/// </summary>
	static string Shown(GameObject display){
		string shown = "";
		foreach (Transform slot in display.transform){
			foreach (Transform digit in slot){
				// Copies are named like "4(Clone)", so the first character is the digit; slots are
				// read in child order, giving the leftmost digit first.
				if (digit.gameObject.active && digit.animation.IsPlaying("rollin")) shown += digit.name[0];
			}
		}
		return shown;
	}
	
	static GameObject Icons(string name, Type indicator, params string[] children){
		GameObject icons = Make(name, indicator);
		foreach (string child in children) new GameObject(child).transform.parent = icons.transform;
		return icons;
	}
	
	static float Y(GameObject icons, string child){
		// The indicators place each named child at a local y of 0 or 1000, and the asserts compare
		// these values.
		return icons.transform.Find(child).localPosition.y;
	}
	
	static void Send(string domain, string message, params object[] args){
		Dispatcher.SendMessage(domain, message, args);
	}
	
	[Fact]
	public void Hud_ScoreCoinsIconsRewardsAndFpsFollowThePlayer(){
		Make("FollowCamera", typeof(Camera)).tag = "MainCamera";
		Make("GUICamera", typeof(Camera));
		// Reward limits of 100, 200 and 300; a score of 150 passes only the first, hence one
		// GainedReward_1, one reward and fills of 1, 0, 0.
		for (int i = 1; i <= 3; i++) BlackBoard.Write("Game", "LevelRewardLimit_" + i, 100 * i);
		GameObject score = Display("ScoreRenderer", 6, typeof(NumberRenderer), typeof(GUIScoreIndicator));
		Display("CoinRenderer", 3, typeof(NumberRenderer), typeof(GUICoinIndicator));
		Make("FPS", typeof(HUDFPS));
		GameObject harpoons = Icons("Harpoons", typeof(GUIHarpoonIndicator), "h_active_0", "h_inactive_0", "h_active_1", "h_inactive_1");
		GameObject shield = Icons("Shield", typeof(GUIShieldIndicator), "s_active", "s_inactive");
		GameObject antigravity = Icons("Antigravity", typeof(GUIAntigravityIndicator), "a_active", "a_inactive");
		Renderer[] rewardIcons = new Renderer[3];
		for (int i = 0; i < 3; i++){
			rewardIcons[i] = Make("Liquorice" + i, new Vector3(i, 0, 0), typeof(MeshRenderer)).renderer;
			rewardIcons[i].material = new Material();
		}
		Make("collectflash_GUI", typeof(Animation)).animation.AddClip(new AnimationClip { name = "flash", length = 1f }, "flash");
		Make("Rewards", typeof(GUISaltyLiquoriceAnimator)).GetComponent<GUISaltyLiquoriceAnimator>().saltyLiquorices = rewardIcons;
		var coins = Listen("CoinRenderer", "NumberValueDidChange");
		var fps = Listen("FPS", "NumberValueDidChange");
		var gained = Listen("Game", "GainedReward_1");
		Engine.Step(2);
		Assert.Equal("0", Shown(score));
		
		BlackBoard.Write("Player", "HarpoonCount", 1);
		BlackBoard.Write("Player", "ShieldActive", true);
		BlackBoard.Write("Player", "Score", 150);
		Send("Player", "ScoreDidChange", 150);
		Send("Player", "DidCollect", "Coin_1", "", "Coin");
		Send("Player", "DidCollect", "Coin_2", "", "Coin");
		// A collect of type "Bonus" is not a coin, so the count stays at 2.
		Send("Player", "DidCollect", "Gem", "", "Bonus");
		Engine.Run(1f);
		Assert.Equal("150", Shown(score));
		Assert.Equal(2, coins[coins.Count - 1][0].Read<int>());
		Assert.Equal(2, BlackBoard.Read<int>("Player", "Coins"));
		// With HarpoonCount 1, the first harpoon's active child and the second's inactive child
		// sit at 0, and the other two at 1000; the shield reads true, and antigravity, never
		// written, shows its inactive child.
		Assert.Equal(new[] { 0f, 1000f, 1000f, 0f }, new[] { Y(harpoons, "h_active_0"), Y(harpoons, "h_inactive_0"), Y(harpoons, "h_active_1"), Y(harpoons, "h_inactive_1") });
		Assert.Equal(new[] { 0f, 1000f }, new[] { Y(shield, "s_active"), Y(shield, "s_inactive") });
		Assert.Equal(new[] { 1000f, 0f }, new[] { Y(antigravity, "a_active"), Y(antigravity, "a_inactive") });
		Assert.Single(gained);
		Assert.Equal(1, BlackBoard.Read<int>("Game", "NumberOfRewards"));
		Assert.Equal(new[] { 1f, 0f, 0f }, Array.ConvertAll(rewardIcons, r => r.material.GetFloat("_FillAmount")));
		Assert.InRange(fps[fps.Count - 1][0].Read<int>(), 59, 60);
		
		// Buying for 5 with 2 coins takes the counter to 0, not below.
		Send("Player", "DidBuyItem", 5);
		Assert.Equal(0, coins[coins.Count - 1][0].Read<int>());
	}
	
	[Fact]
	public void Numbers_OneDigitPerTickLeadingSlotsHideOverflowShowsNinesResetHides(){
		GameObject d = Display("Timer", 4, typeof(NumberRenderer));
		Engine.Step();
		// One digit appears per tick: right after 1234 only the "4" shows, and all four show after
		// a second.
		Send("Timer", "NumberValueDidChange", 1234);
		Assert.Equal("4", Shown(d));
		Engine.Run(1f);
		Assert.Equal("1234", Shown(d));
		// A shorter value hides the leading slots, so 7 shows as "7".
		Send("Timer", "NumberValueDidChange", 7);
		Engine.Run(1f);
		Assert.Equal("7", Shown(d));
		// 123456 does not fit in four digits and shows as "9999"; Reset then deactivates the
		// display.
		Send("Timer", "NumberValueDidChange", 123456);
		Engine.Run(1f);
		Assert.Equal("9999", Shown(d));
		Send("Game", "Reset");
		Assert.False(d.active);
	}
	
	[Fact]
	public void RollingNumbers_EachSlotStepsUpWrappingToItsDigit(){
		GameObject d = Display("Odometer", 2, typeof(NumberRendererRolling));
		Engine.Step();
		// Each slot steps up from 0 towards its digit, so 12 first shows "00" and then "12" after
		// a second.
		Send("Odometer", "NumberValueDidChange", 12);
		Assert.Equal("00", Shown(d));
		Engine.Run(1f);
		Assert.Equal("12", Shown(d));
		// From 12 the units slot wraps round to reach 0, so "10" is not yet shown at 0.5 s but is
		// by 2 s.
		Send("Odometer", "NumberValueDidChange", 10);
		Engine.Run(0.5f);
		Assert.NotEqual("10", Shown(d));
		Engine.Run(1.5f);
		Assert.Equal("10", Shown(d));
		// After 345, which has more digits than the two slots, the display still reads "10" a
		// second later.
		Send("Odometer", "NumberValueDidChange", 345);
		Engine.Run(1f);
		Assert.Equal("10", Shown(d));
		Send("Odometer", "NumberValueDidChange", 7);
		Engine.Run(1.5f);
		Assert.Equal("7", Shown(d)); // the leading 1 rolled out
	}
	
	[Fact]
	public void Checkpoints_MetersToGoBarScrollsAndPassingSlidesTextInAndOut(){
		Make("GUICamera", typeof(Camera));
		Make("CheckpointRenderer", typeof(CheckpointIndicator));
		GameObject bar = Make("ProgressBar", typeof(MeshRenderer), typeof(GUIProgressionBar));
		bar.renderer.material = new Material();
		GameObject text = Make("CheckpointText", new Vector3(-0.5f, 0.5f, 0), typeof(CheckpointAnimation));
		var meters = Listen("CheckpointRenderer", "NumberValueDidChange");
		var reached = Listen("Player", "PlayerReachedCheckpoint");
		BlackBoard.Write("Player", "Position", new Vector3(0, 30, 0));
		Engine.Step(2);
		// With the player at y = 30 the counter reports 70 meters to go, and the bar's UV offset x
		// is -0.15.
		Assert.Equal(70, meters[0][0].Read<int>());
		Assert.Equal(-0.15f, bar.renderer.material.GetVector("_UVOffset").x, 4);
		// The checkpoint is moved to 50 while the player is at 60, so it is passed:
		// PlayerReachedCheckpoint reports 60 exactly once, and the counter then shows 40.
		Send("Game", "CheckpointWasRecalculated", 50f);
		BlackBoard.Write("Player", "Position", new Vector3(0, 60, 0));
		Engine.Step();
		Send("Game", "CheckpointWasRecalculated", 200f);
		Engine.Step();
		Assert.Equal(60, reached[0][0].Read<int>());
		Assert.Single(reached);
		Assert.Equal(40, meters[1][0].Read<int>());
		// The text slides from x = -0.5 to about 0.5 by 0.95 s and is back at its starting point
		// by 2.15 s.
		Engine.Run(0.95f);
		Assert.Equal(0.5f, text.transform.position.x, 1);
		Engine.Run(1.2f);
		Assert.Equal(new Vector3(-0.5f, 0.5f, 0), text.transform.position);
		// At y = 100 the checkpoint is reached again with 100 and the counter shows 0.
		BlackBoard.Write("Player", "Position", new Vector3(0, 100, 0));
		Engine.Step();
		Assert.Equal(100, reached[1][0].Read<int>());
		Assert.Equal(0, meters[2][0].Read<int>());
	}
	
	[Fact]
	public void CommentBar_SlidesInRealTimeAndIgnoresRepeatedRequests(){
		Transform bar = Make("GUICommentBar", new Vector3(0, 1, 0), typeof(GUICommentBar)).transform;
		Engine.Step();
		// With time scale at 0, any movement the bar makes runs on real time.
		Time.timeScale = 0f;
		// Hide leaves the bar at y = 1; Show places it at y = 3 and slides it to 0 within 0.6 s.
		Send("GUICommentBar", "Hide");
		Engine.Run(0.7f);
		Assert.Equal(1f, bar.position.y);
		Send("GUICommentBar", "Show");
		Assert.Equal(3f, bar.position.y);
		Engine.Run(0.6f);
		Assert.Equal(0f, bar.position.y, 3);
		// A second Show while the bar is at 0 does not restart the slide from y = 3.
		Send("GUICommentBar", "Show");
		Engine.Step();
		Assert.Equal(0f, bar.position.y, 3);
	}
}
