/*
 * Checks the music and effects controllers: which clip plays, and at what volume, as levels,
 * screens and chapters change. It also checks how settings silence both and persist between runs,
 * and how effects share a fixed set of channels. Effect clips are only created by name and never
 * handed to a controller, yet the tests expect them to be played.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SoundTests : SceneTest {
	
	static AudioClip Clip(string name, float length = 0.3f){
		return new AudioClip { name = name, length = length };
	}
	
	// The sound effects object as its prefab holds it: one child with an AudioSource per channel.
	static AudioSource[] Effects(int channels){
		GameObject effects = Make("SoundFX", typeof(SoundFXController));
		AudioSource[] sources = new AudioSource[channels];
		for (int i = 0; i < channels; i++){
			GameObject channel = Make("Channel" + i, typeof(AudioSource));
			channel.transform.parent = effects.transform;
			sources[i] = channel.GetComponent<AudioSource>();
		}
		return sources;
	}
	
	[Fact]
	public void Sound_MusicFollowsLevelAndScreensAndAButtonPressPlaysButtonDown(){
		// Chapter 2 picks ingameMusic[1] but musicVolume[2], 0.6, while the menu plays at
		// musicVolume[0], 1.
		AudioClip menu = Clip("Menu", 60), chapter2 = Clip("Chapter2", 60), down = Clip("Button_down");
		MusicController music = Make("Music", typeof(AudioSource), typeof(MusicController)).GetComponent<MusicController>();
		music.menuMusic = menu;
		music.ingameMusic = new[] { Clip("Chapter1", 60), chapter2 };
		music.musicVolume = new[] { 1f, 0.8f, 0.6f };
		AudioSource musicSource = music.GetComponent<AudioSource>();
		musicSource.loop = true;
		AudioSource[] effects = Effects(3);
		GuiInput();
		GameObject button = Make("PlayButton");
		button.layer = LayerMask.NameToLayer("GUI");
		button.AddComponent<SphereCollider>().radius = 1;
		button.AddComponent<GUIButton>();
		BlackBoard.Write("Game", "Chapter", 2);
		Engine.Step();
		Assert.True(musicSource.isPlaying && musicSource.clip == menu);
		
		Dispatcher.SendMessage("Player", "PlayerDidSpawn");
		Assert.True(musicSource.isPlaying && musicSource.clip == chapter2);
		Assert.Equal(0.6f, musicSource.volume);
		
		// (320, 480) is the centre of the 640 by 960 screen, where the GUI camera sees the button,
		// and the press plays Button_down on channel 0.
		Input.SetMousePosition(new Vector3(320, 480));
		Input.SetMouseButton(0, true);
		Engine.Step();
		Assert.True(effects[0].isPlaying && effects[0].clip == down);
		
		Dispatcher.SendMessage("UI", "ShowScreen", "LevelSelect");
		Assert.True(musicSource.isPlaying && musicSource.clip == menu);
		Assert.Equal(1f, musicSource.volume);
	}
	
	[Fact]
	public void SoundSettings_TurnedOffSilenceAndStayOffOnTheNextRun(){
		for (int run = 0; run < 2; run++){
			// Engine.Reset clears the scene but not the PlayerPrefs file set in the constructor,
			// so the second run starts from the settings saved in the first.
			Engine.Reset();
			AudioClip menu = Clip("Menu", 60);
			// Made only so that a Button_down clip exists.
			Clip("Button_down");
			MusicController music = Make("Music", typeof(AudioSource), typeof(MusicController)).GetComponent<MusicController>();
			music.menuMusic = menu;
			AudioSource[] effects = Effects(1);
			Engine.Step();
			if (run == 0){
				Assert.True(music.GetComponent<AudioSource>().isPlaying);
				Dispatcher.SendMessage("Settings", "SetMusic", false);
				Dispatcher.SendMessage("Settings", "SetSoundFX", false);
			}
			Dispatcher.SendMessage("InputSFX", "ButtonDown");
			Assert.False(music.GetComponent<AudioSource>().isPlaying || effects[0].isPlaying);
			Assert.False(BlackBoard.Read<bool>("Settings", "MusicOn") || BlackBoard.Read<bool>("Settings", "SFXOn"));
		}
	}
	
	[Fact]
	public void SoundFX_NumberedClipsPlayInTurnAndStartOverOnLevelLoad(){
		for (int i = 5; i <= 10; i++){
			Clip("Cake_fanfar_1.0" + i);
		}
		AudioSource[] effects = Effects(2);
		Engine.Step();
		List<string> played = new List<string>();
		for (int i = 0; i < 8; i++){
			if (i == 7){
				Dispatcher.SendMessage("UI", "LevelLoadingDidFinish");
			}
			Dispatcher.SendMessage("Player", "DidCollectNormalBonus");
			// Substring(15) drops the 15-character prefix "Cake_fanfar_1.0" and leaves the number.
			// Channel 1 is the one read.
			played.Add(effects[1].clip.name.Substring(15));
		}
		// Six bonuses play 5 to 10 and the seventh wraps to 5. The level load before the eighth
		// starts the turn over, so it plays 5 again.
		Assert.Equal("5 6 7 8 9 10 5 5", string.Join(" ", played));
	}
	
	[Fact]
	public void SoundFX_UnfixedEffectTakesTheFirstIdleChannelOrNone(){
		AudioClip down = Clip("Button_down"), concrete = Clip("ropeconnectconcrete1.0");
		Clip("ropeconnectHook1.0");
		AudioSource[] effects = Effects(2);
		Engine.Step();
		Dispatcher.SendMessage("InputSFX", "ButtonDown");
		// ButtonDown holds channel 0, so the concrete clip takes channel 1. With both still
		// playing, the hook clip finds no idle channel and replaces neither.
		Dispatcher.SendMessage("Rope", "RopeMaterialConcrete");
		Assert.True(effects[0].clip == down && effects[1].clip == concrete && effects[1].isPlaying);
		Dispatcher.SendMessage("Rope", "RopeMaterialHook");
		Assert.True(effects[0].clip == down && effects[1].clip == concrete);
	}
}
