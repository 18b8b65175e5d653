/*
 * Checks how UIManager switches its screens in answer to UI and Game messages, stops and restarts
 * time, and moves GUIInput onto the shown screen's camera. It also covers the pause screen, the
 * GUI camera and the Android-only hider. Screens builds the UI object with five child screens,
 * each holding its own GUICamera, and Shown reports which of them are visible.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ScreenTests : SceneTest {
	
	// The "UI" object: UIManager and GUIInput over its screens, each with its own GUI camera.
	static Transform Screens(){
		GameObject ui = Make("UI", typeof(UIManager), typeof(GUIInput));
		foreach (string name in new[] { "MainScreen", "LevelSelect", "Ingame", "Pause", "Result" }){
			Transform camera = Make("GUICamera", new Vector3(0, 0, -10), typeof(Camera)).transform;
			camera.parent = Make(name).transform;
			camera.parent.parent = ui.transform;
			// The ?? keeps the first camera assigned, so GUIInput starts on MainScreen's camera.
			ui.GetComponent<GUIInput>().camera = ui.GetComponent<GUIInput>().camera ?? camera.camera;
		}
		// One step runs Start before any message is sent.
		Engine.Step();
		return ui.transform;
	}
	
	static void Show(string screen){
		Dispatcher.SendMessage("UI", "ShowScreen", screen);
	}
	
	static void LoadLevel(){
		Dispatcher.SendMessage("UI", "LoadLevel", 1, 3);
		Dispatcher.SendMessage("UI", "LevelLoadingDidFinish");
	}
	
	static string Shown(Transform ui){
		// A screen counts as shown only when both it and its GUICamera are active. Names are
		// joined with commas, so a single name means exactly one screen is up.
		return string.Join(",", ui.Cast<Transform>().Where(s => s.gameObject.active && s.Find("GUICamera").gameObject.active).Select(s => s.name));
	}
	
	[Fact]
	public void Screens_SwitchLoadPauseAndBackToLevelSelect(){
		Transform ui = Screens();
		var load = Listen("Game", "LoadLevel");
		var controls = Listen("Game", "EnableControls");
		var refresh = Listen("GUI", "LevelSelectRefresh");
		Show("LevelSelect");
		Assert.Equal("LevelSelect", Shown(ui));
		// Index 1 of the Game LoadLevel delivery carries the second argument, 3.
		Dispatcher.SendMessage("UI", "LoadLevel", 1, 3);
		Assert.Equal(3, load[0][1].Read<int>());
		// Pause is ignored while the level is still loading.
		Show("Pause");
		Assert.Equal("LevelSelect", Shown(ui));
		Dispatcher.SendMessage("UI", "LevelLoadingDidFinish");
		Assert.Equal("Ingame", Shown(ui));
		Assert.Single(controls);
		// Pausing stops time and points GUIInput at the Pause camera. LevelSelect restores time
		// scale 1, and the refresh message comes once for each of its two showings.
		Show("Pause");
		Assert.Equal("Pause", Shown(ui));
		Assert.Equal(0f, Time.timeScale);
		Assert.Same(ui.Find("Pause/GUICamera").camera, ui.GetComponent<GUIInput>().camera);
		Show("LevelSelect");
		Assert.Equal("LevelSelect", Shown(ui));
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(2, refresh.Count);
	}
	
	[Fact]
	public void Pause_RefusedOnceFireStartsUntilTheNextLevelLoads(){
		Transform ui = Screens();
		LoadLevel();
		// Once fire has started, Pause is refused until another level load finishes.
		Dispatcher.SendMessage("Fire", "EmitDidStart");
		Show("Pause");
		Assert.Equal("Ingame", Shown(ui));
		LoadLevel();
		Show("Pause");
		Assert.Equal("Pause", Shown(ui));
	}
	
	[Theory]
	[InlineData("RestartLevel", "RestartLevel")]
	[InlineData("NextLevel", "LoadNextLevel")]
	public void RestartAndNextLevel_ResetWithoutShowingLevelSelect(string screen, string then){
		Transform ui = Screens();
		LoadLevel();
		var reset = Listen("Game", "Reset");
		var follow = Listen("Game", then);
		// RestartLevel and NextLevel are sent as screen names. After a step they give one Reset
		// and one follow-up message while Ingame stays up; a Reset sent on its own then shows
		// LevelSelect.
		Show(screen);
		Engine.Step();
		Assert.Single(reset);
		Assert.Single(follow);
		Assert.Equal("Ingame", Shown(ui));
		Dispatcher.SendMessage("Game", "Reset");
		Assert.Equal("LevelSelect", Shown(ui));
	}
	
	[Fact]
	public void PauseScreen_SpinsWhilePausedAndNamesTheWorld(){
		GUIPauseScreen screen = Make("Pause", typeof(GUIPauseScreen)).GetComponent<GUIPauseScreen>();
		screen.bgTransform = Make("Background").transform;
		screen.worldNameText = Make("WorldName", typeof(GUIText)).GetComponent<GUIText>();
		BlackBoard.Write("Game", "Chapter", 2);
		// With time stopped, the background still turns during the second, and chapter 2 sets the
		// world's name.
		Time.timeScale = 0;
		Engine.Run(1);
		Assert.True(Quaternion.Angle(Quaternion.identity, screen.bgTransform.rotation) > 5);
		Assert.Equal("forbidden forest", screen.worldNameText.text);
	}
	
	[Fact]
	public void GUICamera_LayerOnForPauseAndResultsAndReturnResumesGame(){
		GameObject results = Make("Results");
		results.active = false;
		GameObject camera = Make("GUICamera", typeof(Camera), typeof(GUILayer), typeof(GUICamera));
		camera.GetComponent<GUICamera>().resultsScreen = results;
		var resume = Listen("Game", "ReturnToGame");
		Engine.Step();
		GUILayer layer = camera.GetComponent<GUILayer>();
		// The layer starts off and turns on when pause is pressed.
		Assert.False(layer.enabled);
		Dispatcher.SendMessage("GUI", "PauseButtonPressed");
		Assert.True(layer.enabled);
		Dispatcher.SendMessage("GUI", "ReturnButtonPressed");
		Assert.Single(resume);
		Dispatcher.SendMessage("GUI", "ShowResultsScreen");
		Assert.True(results.active);
	}
	
	[Theory]
	[InlineData(RuntimePlatform.Android, false)]
	[InlineData(RuntimePlatform.IPhonePlayer, true)]
	public void DisableOnAndroid_HidesOnlyOnAndroid(RuntimePlatform platform, bool shown){
		// The platform is set before the object is made, so its Start sees it.
		Application.platform = platform;
		GameObject button = Make("RateButton", typeof(GUIDisableOnAndroid));
		Engine.Step();
		Assert.Equal(shown, button.active);
	}
}
