// Stand-in for Unity's legacy Animation (Animation, AnimationState, AnimationClip, WrapMode), sound
// (AudioClip, AudioSource) and legacy particles (ParticleEmitter, Particle). Nothing moves on
// screen and nothing is heard: clocks run in EngineTick and particles are counted and aged.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	// A clip asset; the host makes one with `new AnimationClip { name = "walk", length = 1f }`.
	public class AnimationClip : Object
	{
		public float length { get; set; }
		public float frameRate { get; set; } = 60f;
		public WrapMode wrapMode { get; set; } = WrapMode.Default;
	}

	public class AnimationState
	{
		public string name { get; set; }
		public AnimationClip clip { get; internal set; }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		// True while the state plays.
		public bool enabled { get; set; }
		public float length { get { return clip != null ? clip.length : 0f; } }
		public float normalizedTime {
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		internal AnimationState(AnimationClip clip, string name, WrapMode fallback)
		{
			this.clip = clip;
			this.name = name;
			wrapMode = clip.wrapMode != WrapMode.Default ? clip.wrapMode : fallback;
		}

		// Loop and PingPong let time run on past the length (the pose wraps, normalizedTime grows
		// past 1); Once (and Default) stops and rewinds to 0 at the end; ClampForever holds at the end.
		internal void Advance(float deltaTime)
		{
			time += speed * deltaTime;
			float len = length;
			switch (wrapMode) {
			case WrapMode.Loop:
			case WrapMode.PingPong:
				break;
			case WrapMode.ClampForever:
				if (time > len) time = len;
				if (time < 0f) time = 0f;
				break;
			default:
				if ((speed > 0f && time >= len) || (speed < 0f && time <= 0f)) { enabled = false; time = 0f; }
				break;
			}
		}

		internal AnimationState Copy() { return (AnimationState)MemberwiseClone(); }
	}

	// Named states, one per clip added. Play(name) stops the others (rewinding them) and starts
	// the named one without rewinding it if it already plays; Stop rewinds.
	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> states = new List<AnimationState>();
		WrapMode defaultWrap = WrapMode.Default;
		bool touched;

		// As in Unity, the default clip plays by itself when nothing else was played or stopped
		// before the component's first tick.
		public bool playAutomatically { get; set; } = true;

		AnimationClip defaultClip;
		// The default clip. Setting it adds a state named after it when there is none yet.
		public AnimationClip clip {
			get { return defaultClip; }
			set { defaultClip = value; if (value != null && this[value.name] == null) AddClip(value, value.name); }
		}

		// Also sets the state's wrap mode on every state (clips with their own wrap mode keep it
		// for states added later).
		public WrapMode wrapMode {
			get { return defaultWrap; }
			set { defaultWrap = value; foreach (AnimationState s in states) s.wrapMode = value; }
		}

		// The first clip added becomes the default clip when there is none, as in the editor.
		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState old = this[newName];
			if (old != null) states.Remove(old);
			states.Add(new AnimationState(clip, newName, defaultWrap));
			if (defaultClip == null) defaultClip = clip;
		}

		public AnimationState this[string name] {
			get {
				foreach (AnimationState s in states) if (s.name == name) return s;
				return null;
			}
		}

		public bool isPlaying { get { foreach (AnimationState s in states) if (s.enabled) return true; return false; } }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

		public bool Play() { return defaultClip != null && Play(defaultClip.name); }
		public bool Play(string name)
		{
			touched = true;
			AnimationState state = this[name];
			if (state == null) {
				Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!");
				return false;
			}
			foreach (AnimationState s in states)
				if (s != state && s.enabled) { s.enabled = false; s.time = 0f; }
			state.enabled = true;
			return true;
		}

		public void Stop() { touched = true; foreach (AnimationState s in states) { s.enabled = false; s.time = 0f; } }
		public void Stop(string name)
		{
			touched = true;
			AnimationState s = this[name];
			if (s != null) { s.enabled = false; s.time = 0f; }
		}

		public IEnumerator GetEnumerator() { return new List<AnimationState>(states).GetEnumerator(); }

		internal override void EngineTick(float deltaTime)
		{
			if (!enabled) return;
			if (!touched) {
				touched = true;
				if (playAutomatically && defaultClip != null) Play();
			}
			foreach (AnimationState s in states.ToArray()) if (s.enabled) s.Advance(deltaTime);
		}

		// A copy starts fresh as in Unity (states stopped and rewound, then the default clip plays
		// by itself if playAutomatically).
		internal override void AfterClone()
		{
			List<AnimationState> copies = new List<AnimationState>();
			foreach (AnimationState s in states) { AnimationState c = s.Copy(); c.enabled = false; c.time = 0f; copies.Add(c); }
			states = copies;
			touched = false;
		}
	}

	// A sound asset; the host makes one with `new AudioClip { name = "jump", length = 0.5f }`.
	public class AudioClip : Object
	{
		public float length { get; set; }
	}

	// isPlaying runs from Play until Stop, or until the started clip's length has passed in real
	// time (sound ignores Time.timeScale), unless loop is set. Setting clip does not stop a sound.
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		float played, playingLength;

		public void Play()
		{
			isPlaying = clip != null;
			played = 0f;
			playingLength = clip != null ? clip.length : 0f;
		}

		public void Stop() { isPlaying = false; played = 0f; }

		// A copy is silent until played, as in Unity.
		internal override void AfterClone() { Stop(); }

		internal override void EngineTick(float deltaTime)
		{
			if (!isPlaying) return;
			played += Time.unscaledDeltaTime;
			if (played >= playingLength) {
				if (loop && playingLength > 0f) played %= playingLength;
				else Stop();
			}
		}
	}

	public struct Particle
	{
		public Vector3 position;
		public Vector3 velocity;
		public float energy;
		public float startEnergy;
		public float size;
		public Color color;
	}

	// Particles live in world space, move by their velocity and age by scaled time; one is removed
	// when its energy runs out. While emit is on, minEmission..maxEmission particles a second are
	// made (a rate drawn each frame). Emit() makes minEmission..maxEmission at once. Randomness
	// comes from a generator of the emitter's own, as in Unity, so UnityEngine.Random is untouched.
	// Defaults are Unity's inspector defaults.
	public class ParticleEmitter : Behaviour
	{
		static System.Random random = new System.Random(1);
		static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }

		List<Particle> alive = new List<Particle>();
		float pending;

		public bool emit { get; set; } = true;
		public float minSize { get; set; } = 0.1f;
		public float maxSize { get; set; } = 0.1f;
		public float minEnergy { get; set; } = 3f;
		public float maxEnergy { get; set; } = 3f;
		public float minEmission { get; set; } = 50f;
		public float maxEmission { get; set; } = 50f;
		public Vector3 worldVelocity { get; set; }

		public int particleCount { get { return alive.Count; } }
		public Particle[] particles {
			get { return alive.ToArray(); }
			set { alive = new List<Particle>(value ?? new Particle[0]); }
		}

		public void Emit() { Emit((int)System.Math.Round(Range(minEmission, maxEmission))); }
		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
				Emit(transform.position, worldVelocity, Range(minSize, maxSize), Range(minEnergy, maxEnergy), new Color(1f, 1f, 1f, 1f));
		}
		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color)
		{
			Particle p = new Particle();
			p.position = pos;
			p.velocity = velocity;
			p.size = size;
			p.energy = p.startEnergy = energy;
			p.color = color;
			alive.Add(p);
		}

		public void ClearParticles() { alive.Clear(); }

		internal override void EngineTick(float deltaTime)
		{
			for (int i = alive.Count - 1; i >= 0; i--) {
				Particle p = alive[i];
				p.energy -= deltaTime;
				p.position += p.velocity * deltaTime;
				if (p.energy <= 0f) alive.RemoveAt(i); else alive[i] = p;
			}
			if (emit && enabled) {
				pending += Range(minEmission, maxEmission) * deltaTime;
				int n = (int)pending;
				pending -= n;
				Emit(n);
			} else pending = 0f;
		}

		// A copy starts with no particles, as in Unity (live particles are not copied).
		internal override void AfterClone() { alive = new List<Particle>(); pending = 0f; }

		static ParticleEmitter() { Engine.OnReset += () => random = new System.Random(1); }
	}
}
