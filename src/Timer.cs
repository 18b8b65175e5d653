using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Calls back or sends a message after a delay, once or repeatedly. Counts real frame time, so
/// timers run while the game is paused at timeScale 0. A timer starts counting on the frame after
/// it is added: a delay of 0 or less fires on the next frame, a repeating one every frame.
/// </summary>
public class Timer {
	
	/// <summary>
	/// Seconds to wait; may be changed at any time, also from inside the callback.
	/// </summary>
	public float delay;
	
	Callback callback;
	Publisher publisher;
	bool repeat;
	bool paused;
	bool removed;
	bool running;
	float elapsed;
	int addedFrame;
	
	/// <summary>
	/// Frame times summed in floats fall a hair short of round delays; this much short counts as due.
	/// </summary>
	const float Tolerance = 0.0001f;
	
	static List<Timer> timers = new List<Timer>();
	static Ticker ticker;
	
	/// <summary>
	/// The share of the delay elapsed, 1 when due.
	/// </summary>
	public float span {
		get {
			if (delay <= 0f){
				return elapsed > 0f ? 1f : 0f;
			}
			return Mathf.Clamp01(elapsed / delay);
		}
	}
	
	public static Timer Add(float delay, Callback callback, bool repeat = false){
		Timer timer = new Timer();
		timer.delay = delay;
		timer.callback = callback;
		timer.repeat = repeat;
		timer.Start();
		return timer;
	}
	
	/// <summary>
	/// Sends the publisher's message once when due.
	/// </summary>
	public static Timer Add(float delay, Publisher publisher){
		Timer timer = new Timer();
		timer.delay = delay;
		timer.publisher = publisher;
		timer.Start();
		return timer;
	}
	
	/// <summary>
	/// Stops the timer for good.
	/// </summary>
	public void Remove(){
		removed = true;
		running = false;
		timers.Remove(this);
	}
	
	/// <summary>
	/// Counts the delay again from the next frame, re-arming a one-shot that has already fired.
	/// </summary>
	public void Reset(){
		elapsed = 0f;
		addedFrame = Time.frameCount;
		if (!removed && !running){
			Start();
		}
	}
	
	public void Pause(){
		paused = true;
	}
	
	public void Play(){
		paused = false;
	}
	
	void Start(){
		// The ticker is a hidden object of the scene: when it goes, so do the timers.
		if (ticker == null){
			DropAll();
			GameObject tickerObject = new GameObject("(Timers)");
			ticker = tickerObject.AddComponent<Ticker>();
			ticker.lastRealtime = Time.realtimeSinceStartup;
		}
		addedFrame = Time.frameCount;
		running = true;
		timers.Add(this);
	}
	
	static void DropAll(){
		foreach (Timer timer in timers){
			timer.running = false;
		}
		timers.Clear();
	}
	
	static void Tick(float deltaTime){
		int frame = Time.frameCount;
		Timer[] current = timers.ToArray();
		for (int i = 0; i < current.Length; i++){
			Timer timer = current[i];
			if (timer.paused || timer.addedFrame == frame || !timer.running){
				continue;
			}
			
			timer.elapsed += deltaTime;
			if (timer.elapsed < timer.delay - Tolerance){
				continue;
			}
			
			if (timer.repeat){
				// Keeps the remainder so the rhythm does not drift, but never fires twice at once.
				timer.elapsed = Mathf.Max(0f, timer.elapsed - timer.delay);
				if (timer.elapsed >= timer.delay){
					timer.elapsed = 0f;
				}
			} else {
				timer.elapsed = Mathf.Max(timer.elapsed, timer.delay);
				timer.running = false;
				timers.Remove(timer);
			}
			
			if (timer.callback != null){
				timer.callback();
			}
			if (timer.publisher != null){
				Dispatcher.SendMessage(timer.publisher);
			}
		}
	}
	
	/// <summary>
	/// Ticks the timers once a frame with the real time that passed since the last frame.
	/// </summary>
	class Ticker : MonoBehaviour {
		
		internal float lastRealtime;
		
		void Update(){
			float now = Time.realtimeSinceStartup;
			Tick(now - lastRealtime);
			lastRealtime = now;
		}
		
		void OnDestroy(){
			if (ReferenceEquals(ticker, this)){
				DropAll();
				ticker = null;
			}
		}
	}
}
