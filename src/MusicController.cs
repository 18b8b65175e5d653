/*
 * Plays menu music or a per-chapter in-game track on one AudioSource, gated by a music-on setting
 * that is loaded from preferences in Awake, published on the blackboard and updated by SetMusic
 * messages. The volume array uses index 0 for the menu and the chapter number for chapter tracks.
 */
using UnityEngine;

public class MusicController : GameScript
{
	
	private AudioSource audioSource;
	public bool musicOn;
	
	public float[] musicVolume;
	
	public AudioClip[] ingameMusic;
	
	public AudioClip menuMusic;
	
	
	void Awake()
	{
		// Awake runs before any Start, so the blackboard holds the setting before other scripts
		// start.
		int musicEnabledVal = PlayerPrefsUtils.GetInt("Settings_MusicOn", 1);
		musicOn = (musicEnabledVal == 1) ? true : false;
		BlackBoard.Write("Settings", "MusicOn", musicOn);
	}
	// Use this for initialization
	void Start ()
	{
		base.Start();
		
		audioSource = GetComponent<AudioSource>();
		
		Subscribe("Player", "PlayerDidSpawn", StartIngameMusic);
		Subscribe("UI", "ShowScreen", StartMenuMusicConditionally);
		Subscribe("Settings", "SetMusic", MusicToggle);
		
		audioSource.clip = menuMusic;
		
		// The menu clip here plays at the source's own volume; musicVolume[0] is applied only when
		// StartMenuMusicConditionally switches back.
		if( musicOn ) audioSource.Play();
	}
	
	private void MusicToggle(Subscription subscription)
	{
		musicOn = subscription.data[0].Read<bool>();
		PlayerPrefs.SetInt("Settings_MusicOn", musicOn ? 1 : 0);
		BlackBoard.Write("Settings", "MusicOn", musicOn);
		
		if(!musicOn) {
			StopMusic();
		} else {
			audioSource.Play();
		}
	}
	
	private void StopMusic()
	{
		audioSource.Stop();
	}
	
	private void StartMenuMusicConditionally(Subscription subscription)
	{
		string nextScreen = subscription.data[0].Read<string>();
		
		if(nextScreen == "MainScreen" || nextScreen == "LevelSelect")
		{
			// No restart when the menu clip is already loaded, so moving between the two menu
			// screens keeps it playing.
			if(audioSource.clip != menuMusic && musicOn)
			{
				audioSource.Stop();
				audioSource.clip = menuMusic;
				audioSource.volume = musicVolume[0];
				audioSource.Play();
			}
		}
	}
	
	private void StartIngameMusic()
	{
		// Chapter is 1-based on the blackboard: chapter 2 picks ingameMusic[1] and musicVolume[2];
		// chapter 0 or less changes nothing.
		int chapter = BlackBoard.Read<int>("Game", "Chapter") - 1;
		if( chapter >= 0 )
		{
			AudioClip clipToPlay = ingameMusic[chapter];
			audioSource.clip = clipToPlay;
			audioSource.volume = musicVolume[chapter + 1];
			
			if( musicOn && !audioSource.isPlaying )
			{
				audioSource.Play();
			}
		}
	}
}
