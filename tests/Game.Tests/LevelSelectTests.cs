/*
 * Exercises the level select screen through simulated mouse input. It covers the swipe strip of
 * world pages, the screen that publishes the chosen world and shows its total reward and rank, the
 * swipe menu controller, the background crossfade and bottom anchors, and the level buttons.
 * Worlds builds the strip and Drag presses, moves over two frames, holds and releases. The tests
 * then read messages caught by Listen, the BlackBoard and transforms. The last test checks the
 * PlayerPrefs helpers and that stored values outlast Engine.Reset.
 */
using UnityEngine;
using Xunit;

public class LevelSelectTests : SceneTest {
	
	// The level select: GUI camera, GUIInput with SwipeInput, and the "Worlds" strip of three pages.
	static Transform Worlds(){
		GuiInput(typeof(SwipeInput));
		Transform worlds = Make("Worlds", typeof(GUISwipeScreen)).transform;
		// Three Position_ children make three pages, indices 0 to 2.
		for (int i = 0; i < 3; i++){
			Make("Position_" + i).transform.parent = worlds;
		}
		return worlds;
	}
	
	// A mouse drag of dx pixels over two frames, held still for some seconds, released, then settled.
	static void Drag(float dx, float hold = 0){
		// Starts at the screen centre (320, 480); a dx of 0 makes a plain tap.
		Input.SetMousePosition(new Vector3(320, 480));
		Input.SetMouseButton(0, true);
		Engine.Step();
		Input.SetMousePosition(new Vector3(320 + dx / 2, 480));
		Engine.Step();
		Input.SetMousePosition(new Vector3(320 + dx, 480));
		Engine.Step();
		Engine.Run(hold);
		Input.SetMouseButton(0, false);
		// The three seconds after release give the strip time to settle on a page.
		Engine.Run(3);
	}
	
	static GameObject LevelButton(string name){
		GameObject button = Make(name);
		// The button is built while inactive and switched on at the end, so it comes up with its
		// six state children, the GUI layer and its collider already in place.
		button.active = false;
		foreach (string state in new[] { "level_played_0", "level_played_1", "level_played_2", "level_played_3", "inactive", "current" }){
			Make(state).transform.parent = button.transform;
		}
		button.layer = LayerMask.NameToLayer("GUI");
		button.AddComponent<SphereCollider>();
		button.AddComponent<GUILoadLevelButton>();
		button.active = true;
		return button;
	}
	
	[Fact]
	public void LevelSelect_SwipeTurnsToTheNextWorldAndShowsItsRank(){
		// Level 1 of world 2 is stored with completion 3, which the test expects as the total
		// reward and as reaching the PRO limit.
		PlayerPrefs.SetInt("Ch-2-Lv-1-Completion", 3);
		Transform worlds = Worlds();
		LevelButton("Level_2_x_1").transform.parent = worlds.Find("Position_1");
		GUILevelSelectScreen screen = Make("LevelSelect", typeof(GUILevelSelectScreen)).GetComponent<GUILevelSelectScreen>();
		screen.totalRewardText = Make("Total", typeof(GUIText)).GetComponent<GUIText>();
		screen.rankText = Make("Rank", typeof(GUIText)).GetComponent<GUIText>();
		screen.levelTransforms = new[] { worlds.Find("Position_0"), worlds.Find("Position_1"), worlds.Find("Position_2") };
		// ROOKIE starts at 1 and PRO at 3, so a total of 3 is expected to show PRO.
		screen.ranksTable = new[] { new GUILevelSelectScreen.Rank { limit = 1, rank = "ROOKIE" }, new GUILevelSelectScreen.Rank { limit = 3, rank = "PRO" } };
		var changed = Listen("UI", "SwipeScreenDidChange");
		Engine.Step();
		Drag(-40);
		Assert.Equal(1, changed[0][0].Read<int>());
		Assert.Equal(1, BlackBoard.Read<int>("Game", "SelectedWorldIndex"));
		// One page is the camera's 6.67-unit width, so page 1 sits at -20 / 3.
		Assert.Equal(-20f / 3, worlds.localPosition.x, 0.05f);
		Assert.Equal("^ 3", screen.totalRewardText.text);
		Assert.Equal("PRO", screen.rankText.text);
	}
	
	// On the second page a finger held still after a swipe keeps that page (the mended Touch check).
	[Theory]
	[InlineData(0, 2)]
	[InlineData(0.5f, 1)]
	public void SwipeScreen_FingerHeldAfterSwipeOnSecondPageKeepsIt(float hold, int world){
		Transform worlds = Worlds();
		Engine.Step();
		Drag(-40);
		// The second swipe reaches page 2 unless the finger is held 0.5 s before release, in which
		// case page 1 stays; either way the strip sits at -20 / 3 per page.
		Drag(-40, hold);
		Assert.Equal(world, BlackBoard.Read<int>("Game", "SelectedWorldIndex"));
		Assert.Equal(-20f / 3 * world, worlds.localPosition.x, 0.05f);
	}
	
	[Fact]
	public void SwipeMenuController_PagesOnASwipe(){
		Worlds();
		Make("Input", typeof(GeneralInput));
		GameObject menu = Make("MenuCamera", typeof(SwipeMenuController));
		Engine.Step();
		Drag(-40);
		Assert.Equal(-1f, menu.transform.position.x, 0.02f);
	}
	
	[Fact]
	public void Decor_FollowsTheStripToTheLastWorld(){
		Worlds();
		GameObject background = Make("Background", typeof(MeshRenderer), typeof(GUILevelSelectBackgroundCrossfade));
		background.renderer.sharedMaterial = new Material();
		Texture[] textures = { new Texture(), new Texture(), new Texture() };
		background.GetComponent<GUILevelSelectBackgroundCrossfade>().backgroundTextures = textures;
		Transform anchors = Make("Anchors", typeof(GUILevelSelectBottomAnimatedAnchors)).transform;
		Transform[] childs = { Make("Anchor_0").transform, Make("Anchor_1").transform, Make("Anchor_2").transform };
		foreach (Transform child in childs) child.parent = anchors;
		anchors.GetComponent<GUILevelSelectBottomAnimatedAnchors>().childs = childs;
		Engine.Step();
		// Two NextScreen messages turn to the third page. The background's second texture becomes
		// textures[2] with the crossfade complete, anchor 2 is raised to y 0 and anchor 0 sits at
		// -6.
		Dispatcher.SendMessage("GUISwipeScreen", "NextScreen");
		Dispatcher.SendMessage("GUISwipeScreen", "NextScreen");
		Engine.Run(4);
		Material material = background.renderer.material;
		Assert.Same(textures[2], material.GetTexture("_MainTex2"));
		Assert.Equal(1f, material.GetFloat("_Crossfade"), 0.02f);
		Assert.Equal(0f, childs[2].localPosition.y, 0.05f);
		Assert.Equal(-6f, childs[0].localPosition.y, 0.05f);
	}
	
	[Theory]
	[InlineData("Level_1_x_2", 2, "level_played_2")]
	[InlineData("Level_1_x_3", -1, "inactive current")]
	[InlineData("Level_2_x_3", -1, "inactive")]
	public void LevelButton_ShowsItsStateAndLoadsItsLevel(string name, int completion, string shown){
		PlayerPrefs.SetInt("Ch-1-MaxLevel", 3);
		PlayerPrefs.SetInt("Ch-2-MaxLevel", 3);
		if (completion >= 0) PlayerPrefs.SetInt("Ch-1-Lv-2-Completion", completion);
		Worlds();
		GameObject button = LevelButton(name);
		var load = Listen("UI", "LoadLevel");
		var touches = Listen("GUI", "TouchDidStart");
		Engine.Step();
		foreach (Transform child in button.transform){
			// Contains is a substring test on the expected list, so each child must be active
			// exactly when its name appears there.
			Assert.Equal(shown.Contains(child.name), child.gameObject.active);
		}
		// Two taps load the level once and start only one touch, since the second tap goes
		// unheard; after LevelLoadingDidFinish a third tap is heard again.
		Drag(0);
		Drag(0);
		Assert.Single(load);
		// In names of the form Level_W_x_L, name[10] is the level digit, so Level_1_x_2 gives 2.
		Assert.Equal(name[10] - '0', load[0][1].Read<int>());
		Assert.Single(touches);
		Dispatcher.SendMessage("UI", "LevelLoadingDidFinish");
		Drag(0);
		Assert.Equal(2, touches.Count);
	}
	
	[Fact]
	public void Prefs_DefaultStoredOldValueHandedBackAndKeptAcrossRuns(){
		Assert.Equal(-1, PlayerPrefsUtils.GetInt("Ch-1-Lv-1-Completion", -1));
		int completion = 2;
		// SetInt stores 2, returns true and hands the previous value back through the ref; with no
		// stored key that comes out as -1.
		Assert.True(PlayerPrefsUtils.SetInt("Ch-1-Lv-1-Completion", ref completion));
		Assert.Equal(-1, completion);
		// The value stored before Engine.Reset is still read back afterwards.
		Engine.Reset();
		Assert.Equal(2, PersistentStorage.Read<int>("Ch-1-Lv-1-Completion"));
		Assert.Equal("", PersistentStorage.Read<string>("Level_1_x_1_Progression"));
	}
}
