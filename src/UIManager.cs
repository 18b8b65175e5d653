/*
 * Routes UI/ShowScreen requests to child screens: ToggleActive enables the child with the given
 * name, disables the rest and points GUIInput at that child's GUICamera. Pause stops time, and
 * Ingame restores the time scale saved in Start. LoadLevel blocks screen changes until
 * LevelLoadingDidFinish shows Ingame. A Game Reset returns to LevelSelect unless RestartLevel or
 * NextLevel has just cleared isReturningToLevelSelect for that one reset.
 */
using UnityEngine;

public class UIManager : GameScript {
	float originalTimeScale;
	
	int currentWorld;
	int currentLevel;
	
	bool isUIEnabled = true;
	
	bool isLevelLoaded = false;

	bool isReturningToLevelSelect = true;
	
	bool canPause = true;
	
	string lastScreenShown = "";
	
	static int worldCount = 2;
	
	void Start () {
		base.Start();
		
		originalTimeScale = Time.timeScale;
		currentWorld = 1;

		Subscribe("UI", "ShowScreen", ShowScreen);
		Subscribe("UI", "LoadLevel", LoadLevel);
		Subscribe("UI", "LevelLoadingDidFinish", LevelLoadingDidFinish);
		Subscribe("UI", "LevelLoadingDidFinish", EnablePausing);
		// Pausing is refused from the first Fire/EmitDidStart until the next level finishes
		// loading.
		Subscribe("Fire", "EmitDidStart", DisablePausing);
		Subscribe("Game", "Reset", Reset);
		
		EnablePausing();
	}
	
	void EnablePausing () {
		canPause = true;
	}
	
	void DisablePausing () {
		canPause = false;
	}
	
	void ToggleActive(string screenName) {
		foreach (Transform screen in transform) {
			screen.gameObject.SetActiveRecursively(screen.name == screenName);
			if (screen.name == screenName) {
				// The chosen screen needs a child named GUICamera.
				GetComponent<GUIInput>().camera = screen.Find("GUICamera").camera;
			}
		}
	}
	
	void Pause () {
		Time.timeScale = 0;
		ToggleActive("Pause");
		SendMessage("Game", "DisableControls");
	}
	
	void Ingame () {
		Time.timeScale = originalTimeScale;
		ToggleActive("Ingame");
		SendMessage("Game", "EnableControls");
	}
	
	void RestartLevel () {
		isReturningToLevelSelect = false;
		SendMessage("Game", "Reset");
		SendMessage("Game", "RestartLevel");
	}
	
	void NextLevel () {
		isReturningToLevelSelect = false;
		SendMessage("Game", "Reset");
		// LoadNextLevel is sent from a zero-delay timer, after the Reset has been sent.
		Timer.Add(0, TimedNextLevel);
	}
	
	void ShowLevelSelect () {
		Time.timeScale = originalTimeScale;
		// With a level loaded, the Game Reset broadcast reaches Reset below, which shows
		// LevelSelect.
		if (isLevelLoaded) {
			isLevelLoaded = false;
			SendMessage("Game", "Reset");
		} else {
			ToggleActive("LevelSelect");
		}
		SendMessage("GUI", "LevelSelectRefresh");
	}
	
	void Reset () {
		if (isReturningToLevelSelect) {
			ToggleActive("LevelSelect");
		}
		// The flag stays cleared for one reset only.
		isReturningToLevelSelect = true;
	}
	
	void PreviousWorld () {
		SendMessage("GUISwipeScreen", "PreviousScreen");
		SendMessage("GUI", "RefreshState");
	}
	
	void NextWorld () {
		SendMessage("GUISwipeScreen", "NextScreen");
		SendMessage("GUI", "RefreshState");
	}

	void Result () {
		SendMessage("Game", "DisableControls");
		ToggleActive("Result");
		SendMessage("GUI", "DidShowResultScreen");
		SendMessage("GUI", "RefreshState");
	}
	
	void ShowScreen (Subscription subscription) {
		if (!isUIEnabled) {
			return;
		}
		string screen = subscription.data[0].Read<string>();
		
		// Repeating the last request is ignored. A refused Pause is still recorded, so a second
		// Pause is ignored until a different screen is requested.
		if (screen == lastScreenShown) {
			return;
		}
		
		switch (screen) {
		case "":
			break;
		case "MainScreen":
			ToggleActive("MainScreen");
			break;
		case "Settings":
			break;
		case "Credits":
			break;
		case "LevelSelect":
			ShowLevelSelect();
			break;
		case "PreviousWorld":
			PreviousWorld();
			break;
		case "NextWorld":
			NextWorld();
			break;
		case "Pause":
			if (canPause) {
				Pause();
			}
			break;
		case "Ingame":
			Ingame();
			break;
		case "Result":
			Result();
			break;
		case "RestartLevel":
			RestartLevel();
			break;
		case "NextLevel":
			NextLevel();
			break;
		}
		
		lastScreenShown = screen;
	}
	
	void LoadLevel (Subscription subscription) {
		int world = subscription.data[0].Read<int>();
		int level = subscription.data[1].Read<int>();
		
		isUIEnabled = false;
		SendMessage("Game", "LoadLevel", world, level);
		
		// Cleared so any screen, including the last one shown, can be requested after the load.
		lastScreenShown = "";
	}
	
	void LevelLoadingDidFinish () {
		isLevelLoaded = true;
		
		isUIEnabled = true;
		Ingame();
		// Recorded so a later Ingame request is ignored.
		lastScreenShown = "Ingame";
	}
	
	void TimedRestartLevel () {
		SendMessage("UI", "LoadLevel", "10,11");
	}
	
	void TimedNextLevel () {
		SendMessage("Game", "LoadNextLevel");
	}
	
	void TimedTouchEnd () {
		SendMessage("GUI", "TouchDidEnd");
	}
}
