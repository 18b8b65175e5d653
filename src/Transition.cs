/*
 * Maps game events to screen fades using iTween's camera fade overlay. Start subscribes each
 * handler to a domain and message. Each handler sets the overlay's layer, then fades to a target
 * amount over a duration. Delayed handlers store amount and time in fields and schedule
 * TimedFadeTo through Timer, which reads them when it fires.
 */
using UnityEngine;

public enum Brightness {
	Fog,
	None
}

public enum Visibility {
	Dynamic,
	Static,
	Always,
	None
}

public enum LineMaterial {
	Chain,
	Rail,
	Wire,
	Rope
}

public enum Joins {
	Fill,
	Weld,
	None
}

public enum LineType {
	Continuous,
	Discrete
}

public class Transition : GameScript {
	
	/// <summary>
	/// Overlay from CameraFadeAdd, reassigned after each level load so layer changes apply to the
	/// current one.
	/// </summary>
	private GameObject fade;
	/// <summary>
	/// Pending amount, paired with time, that TimedFadeTo reads; a second delayed handler before
	/// the timer fires overwrites both.
	/// </summary>
	private float amount;
	private float time;
	
	private void Awake () {
		iTween.CameraFadeAdd();
	}
	
	private void Start () {
		base.Start();
		Subscribe("Transition", "FadeTo", FadeTo);
		Subscribe("Transition", "FadeToLevelSelectMenu", FadeToLevelSelectMenu);
		Subscribe("LevelGenerator", "LevelLoadingDidFinish", FadeToLoadedLevel);
		Subscribe("Game", "LevelCleared", FadeToHighScore);
		Subscribe("Player", "HitEnemy", DelayedFadeToBlack);
		Subscribe("Game", "LoadLevel", FadeToBlack);
		Subscribe("Game", "LoadLevelSelectMenu", FadeToBlack);
		Subscribe("Game", "Pause", FadeToPause);
		Subscribe("Game", "ReturnToGame", FadeToLevel);
		Subscribe("Game", "PlayerDidEnterShop", FadeToPause);
		fade = iTween.CameraFadeAdd();
	}
	
	private void OnLevelWasLoaded (int level) {
		fade = iTween.CameraFadeAdd();
	}
	
	private void FadeTo (float amount, float time) {
		// Duration is multiplied by timeScale, so 0.5s at timeScale 2 becomes 1.0s.
		iTween.CameraFadeTo(iTween.Hash("amount", amount, "time", time * Time.timeScale, "easetype", "easeInOutSine", "ignoretimescale", false, "oncomplete", string.Empty, "domain", "Transition", "message", "TransitionDidFinish"));
	}
	
	private void IgnoreTimescaleFadeTo (float amount, float time) {
		// Duration is divided by timeScale while timescale is ignored, so 0.15s at timeScale 0.5
		// becomes 0.3s.
		iTween.CameraFadeTo(iTween.Hash("amount", amount, "time", time / Time.timeScale, "easetype", "easeInOutSine", "ignoretimescale", true, "oncomplete", string.Empty, "domain", "Transition", "message", "TransitionDidFinish"));
	}
	
	private void TimedFadeTo () {
		FadeTo(amount, time);
	}
	
	private void FadeTo (Subscription subscription) {
		float amount = subscription.data[0].Read<float>();
		float time = subscription.data[1].Read<float>();
		FadeTo(amount, time);
	}
	
	private void FadeToLevelSelectMenu () {
		fade.layer = LayerMask.NameToLayer("Fade");
		FadeTo(0.5f, 0.5f);
	}
	
	private void FadeToLevelEnd () {
		SendMessage("Game", "LevelInFadeToComplete");
	}
	
	private void FadeToLevel () {
		fade.layer = LayerMask.NameToLayer("Fade");
		amount = 0.0f;
		time = 0.5f;
		Timer.Add(1.0f, TimedFadeTo);
	}
	
	private void FadeToLoadedLevel () {
		fade.layer = LayerMask.NameToLayer("Fade");
		amount = 0.0f;
		time = 0.5f;
		Timer.Add(1.0f, TimedFadeTo);
		
		// 1.6s is 0.1s after the 1.0s delay plus the 0.5s fade, so the level-end message comes
		// after the fade.
		Timer.Add(1.6f, FadeToLevelEnd);
	}
	
	private void FadeToPause () {
		// Pause and high-score fades use the Default layer, unlike the Fade layer used elsewhere.
		fade.layer = LayerMask.NameToLayer("Default");
		IgnoreTimescaleFadeTo(0.425f, 0.15f);
	}
	
	private void FadeToHighScore () {
		fade.layer = LayerMask.NameToLayer("Default");
		FadeTo(0.425f, 1.5f);
	}
	
	private void FadeToBlack (Subscription subscription) {
		fade.layer = LayerMask.NameToLayer("Fade");
		FadeTo(0.5f, 0.2f);
	}
	
	private void DelayedFadeToBlack () {
		fade.layer = LayerMask.NameToLayer("Fade");
		amount = 0.5f;
		time = 0.2f;
		Timer.Add(2.5f, TimedFadeTo);
	}
	
	private void FadeToBlackInstant () {
		fade.layer = LayerMask.NameToLayer("Fade");
		FadeTo(0.5f, 0.0f);
	}
}
