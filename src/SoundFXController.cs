/*
 * Plays one-shot sound effects in response to messages. Start builds a name-to-clip table from
 * every loaded AudioClip, collects the AudioSource on each child, and registers a fixed list of
 * bindings keyed by domain:message, subscribing one shared callback to each. The callback finds
 * its binding from the subscription, picks the binding's fixed source or the first idle one, and
 * plays the clip named by the binding, whose name may carry a numbered suffix from a range.
 * Playback is gated by an SFX-on setting, and range counters return to their start when a level
 * finishes loading.
 */
using UnityEngine;
using System.Collections;

public class SoundFXController : GameScript
{
#region member declarations

	[System.Serializable]
	public class SoundEffectBinding
	{
		public string messageDomain;
		public string messageName;
		private string _sfxName;
		public int priority;
		public Subscription sub;
		public AudioClip 	clip;
		/// <summary>
		/// -1, the constructor default, means any idle source; other values index sources, which
		/// follow child order.
		/// </summary>
		public int constantSourceIndex;	// Used to select the source
		
		// Used for multiple sound clip selection bindings
		private int sfxMin = -1;
		private int sfxMax = -1;
		public bool incrementIndex;		// Should the same clips be in sequential order (true), or random (false)
		/// <summary>
		/// Next suffix in sequential mode; starts at sfxMin.
		/// </summary>
		public int currentIndex;
		
		public SoundEffectBinding(string domain, string msg, string sfx, int prio)
		{
			messageName = msg;
			messageDomain = domain;
			sfxName = sfx;
			priority = prio;
			sub = null;
			clip = null;
			constantSourceIndex = -1;
		}
		
		public SoundEffectBinding(string domain, string msg, string sfx, int prio, int min, int max) : this(domain, msg, sfx, prio)
		{
			sfxMin = min;
			sfxMax = max;
			
			currentIndex = sfxMin;
		}
		
		/// <summary>
		/// Reading this in sequential mode uses up one suffix per get. With base N and range 1 to
		/// 3, successive reads give N1, N2, N3, N1.
		/// </summary>
		public string sfxName
		{
			get
			{
				// If we have a range set, decide which sound we should play
				if( sfxMin != -1 && sfxMax != -1 )
				{
					if( incrementIndex )
					{
						// Select the clip based on current index
						string ret = _sfxName + (currentIndex++);
						
						if( currentIndex > sfxMax )
						{
							currentIndex = sfxMin;
						}
						
						return ret;
					}
					else
					{
						// Randomize the clip
						return _sfxName + Random.Range(sfxMin, sfxMax + 1);
					}
				}
				
				// Default name behavior.
				return _sfxName;
			}
			set
			{
				_sfxName = value;
			}
		}
		
		public string hash()
		{
			return messageDomain + ":" + messageName;
		}
		
		public void ResetIndex()
		{
			currentIndex = sfxMin;
		}
	}
	
	public Hashtable soundBindings;
	public Hashtable soundClips;
	public AudioSource source;
	public AudioClip[] soundArray;
	
	public AudioSource[] sources;
	public bool soundFXOn;
#endregion

	void Awake()
	{
		// Awake runs before any Start, so the blackboard holds the setting before other scripts
		// start.
		int effectsEnabledVal = PlayerPrefsUtils.GetInt("Settings_SFXOn", 1);
		soundFXOn = (effectsEnabledVal == 1) ? true : false;
		BlackBoard.Write("Settings", "SFXOn", soundFXOn);
	}
	// Use this for initialization
	void Start ()
	{
		base.Start();
		// Clip names must be unique, since Hashtable.Add throws on a repeat; bindings refer to
		// clips by these names.
		Object[] clips = Resources.FindObjectsOfTypeAll(typeof(AudioClip));
		soundClips = new Hashtable();
		
		for (int i = 0;i < clips.Length;++i)
		{
			soundClips.Add(clips[i].name, clips[i]);
		}
		
		// Sources follow child order, so constantSourceIndex n means the n-th child; a child
		// without an AudioSource leaves a null entry.
		sources = new AudioSource[this.transform.childCount];
		int c = 0;
		
		foreach(Transform ts in this.transform)
		{
        	AudioSource sound = ts.GetComponent<AudioSource>();
			sources[c] = sound;
			++c;
		}
							  
		soundBindings = new Hashtable();
		
		// Each binding here except the two rope material ones pins a source, so bindings sharing
		// an index cut off each other's sounds.
		SoundEffectBinding s = new SoundEffectBinding("InputSFX", "ButtonDown", "Button_down", 1);
		s.constantSourceIndex = 0;
		soundBindings.Add(s.hash(), s);
		
		s = new SoundEffectBinding("InputSFX", "ButtonUp", "Button_release", 1);
		s.constantSourceIndex = 0;
		soundBindings.Add(s.hash(), s);
		
		s = new SoundEffectBinding("Rope", "RopeConnectedShort", "Rope_new_1", 1);
		s.constantSourceIndex = 0;
		soundBindings.Add(s.hash(), s);
		
		s = new SoundEffectBinding("Rope", "RopeConnectedMedium", "Rope_new_4", 1);
		s.constantSourceIndex = 0;
		soundBindings.Add(s.hash(), s);
		
		s = new SoundEffectBinding("Rope", "RopeConnectedLong", "Rope_new_3", 1);
		s.constantSourceIndex = 0;
		soundBindings.Add(s.hash(), s);
		
		s = new SoundEffectBinding("Player", "RopeDidRelease", "Rope_detach_klic", 1);
		s.constantSourceIndex = 0;
		soundBindings.Add(s.hash(), s);
		
		s = new SoundEffectBinding("Rope", "RopeMaterialConcrete", "ropeconnectconcrete1.0", 1);
		soundBindings.Add(s.hash(), s);
		
		s = new SoundEffectBinding("Rope", "RopeMaterialHook", "ropeconnectHook1.0", 1);
		soundBindings.Add(s.hash(), s);
		
		s = new SoundEffectBinding("Player", "DirectionChangeLeft", "rope_hanging_left", 1);
		s.constantSourceIndex = 0;
		soundBindings.Add(s.hash(), s);
		
		s = new SoundEffectBinding("Player", "DirectionChangeRight", "rope_hanging_right", 1);
		s.constantSourceIndex = 0;
		soundBindings.Add(s.hash(), s);
		
		s = new SoundEffectBinding("Player", "HitEnemy", "Pig_punch", 1);
		s.constantSourceIndex = 0;
		soundBindings.Add(s.hash(), s);
		
		// Sequential range: suffixes run 5, 6 up to 10 and then back to 5, and ResetIndices
		// returns them to 5.
		s = new SoundEffectBinding("Player", "DidCollectNormalBonus", "Cake_fanfar_1.0", 1, 5, 10);
		s.constantSourceIndex = 1;
		s.incrementIndex = true;
		soundBindings.Add(s.hash(), s);

		s = new SoundEffectBinding("Player", "DidCollectEOLBonus", "Cake_fanfar_1.0", 1, 0, 10);
		s.constantSourceIndex = 1;
		s.incrementIndex = true;
		soundBindings.Add(s.hash(), s);
	
		s = new SoundEffectBinding("Fire", "EmitDidStart", "kuolema_UUSI", 1);
		s.constantSourceIndex = 1;
		soundBindings.Add(s.hash(), s);
		
		s = new SoundEffectBinding("Player", "DidThrowInitialRope", "possu_out_from_box", 1);
		s.constantSourceIndex = 1;
		soundBindings.Add(s.hash(), s);
		
		// Without incrementIndex, a range binding picks a random suffix, here 1 or 2.
		s = new SoundEffectBinding("Player", "BoxAnimationStart", "box_jump", 1,1,2);
		s.constantSourceIndex = 1;
		soundBindings.Add(s.hash(), s);
		
		s = new SoundEffectBinding("Game", "PlayerEnteredGoalZone", "Result_fanfar_1", 1);
		s.constantSourceIndex = 1;
		soundBindings.Add(s.hash(), s);

		s = new SoundEffectBinding("Player", "DidExitStartingBox", "Pig6", 1);
		s.constantSourceIndex = 2;
		soundBindings.Add(s.hash(), s);
		
		s = new SoundEffectBinding("Fire", "EmitDidStart2", "PossuKuoleeUusi_", 1,1,5);
		s.constantSourceIndex = 2;
		soundBindings.Add(s.hash(), s);
						
		s = new SoundEffectBinding("Game", "FlairAnimationStarted", "PossuMaalissa_", 1,1,6);
		s.constantSourceIndex = 2;
		soundBindings.Add(s.hash(), s);
		
		s = new SoundEffectBinding("Game", "BouncePlatformTriggered", "Trampoliini_", 1,1,7);
		s.constantSourceIndex = 2;
		soundBindings.Add(s.hash(), s);
		
		s = new SoundEffectBinding("Game", "BalloonEnemyAnimationRestarted", "Lepakko_lyhyt", 2);
		s.constantSourceIndex = 2;
		soundBindings.Add(s.hash(), s);
		
		s = new SoundEffectBinding("Game", "HitlerDetectedPlayer", "Hitler_9", 2);
		s.constantSourceIndex = 2;
		soundBindings.Add(s.hash(), s);

		// Subscriptions come from the table, so a repeated domain:message would have thrown at Add
		// rather than subscribing twice.
		foreach(SoundEffectBinding binding in soundBindings.Values)
		{
			Subscribe(binding.messageDomain, binding.messageName, SoundEffectEventCallback);
		}
		
		Subscribe("Settings", "SetSoundFX", SFXToggle);
		Subscribe("UI", "LevelLoadingDidFinish", ResetIndices);
	}
	
	// Reset all incremented sound indexes back to their starting points
	private void ResetIndices()
	{
		// Bindings without a range reset to -1, which their getter never reads.
		foreach(string key in soundBindings.Keys)
		{
			// Look into the sound binding
			SoundEffectBinding binding = (SoundEffectBinding)soundBindings[key];
			binding.ResetIndex();
		}
	}
	
	private void SFXToggle (Subscription subscription)
	{
		soundFXOn = subscription.data[0].Read<bool>();
		// Only gates new effects; sounds already playing are not stopped.
		PlayerPrefs.SetInt("Settings_SFXOn", soundFXOn ? 1 : 0);
		BlackBoard.Write("Settings", "SFXOn", soundFXOn);
	}
	
	/// <summary>
	/// Returns the first source, in child order, that is not playing, or null when all are busy;
	/// the priority argument does not change the choice.
	/// </summary>
	private AudioSource SelectAudioSourceForPriority(int priority)
	{
		for (int i = 0;i < sources.Length;++i)
		{
			if(!sources[i].isPlaying)
			{
				return sources[i];
			}
		}
		
		return null;
	}
	
	private string HashForSubscription(Subscription sub)
	{
		return(sub.domain + ":" + sub.message);
	}
	
	private void SoundEffectEventCallback(Subscription sub)
	{	
		if(!soundFXOn)
		{
			return;	
		}
		
		AudioSource source;
		
		// The subscription's domain and message rebuild the key used at registration.
		SoundEffectBinding binding = (SoundEffectBinding)soundBindings[HashForSubscription(sub)];
		
		if( binding.constantSourceIndex != -1 )
		{
			source = sources[binding.constantSourceIndex];
		}
		else
		{
			source = SelectAudioSourceForPriority(binding.priority);
		}
		
		// With no free source the effect is dropped.
		if(source != null)
		{
			// Reading sfxName here is what advances a sequential range; a name missing from
			// soundClips gives a null clip, as Hashtable returns null for absent keys.
			source.clip = ((AudioClip)soundClips[binding.sfxName]);
			source.Play();
		}
	}
}	
