// Stand-in for the iTween plug-in (tweening by hashtable of named arguments): the calls the scripts make,
// written from their callers. A tween is an iTween component on its target that runs from the target's
// current value over "time" seconds (default 1) with the named easing, in scaled time or, with
// "ignoretimescale", in real time, then calls "oncomplete" on the target and, as this project's own copy
// did, sends the Dispatcher message named by "domain" and "message". Keys match in any case.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour {

	// The names the scripts pass; "bounce" is the plug-in's older name for easeOutBounce, and easeOutExpo
	// is what a tween without "easetype" uses.
	public enum EaseType { linear, easeOutSine, easeInOutSine, easeOutExpo, easeInBounce, easeOutBounce, bounce }

	enum Kind { MoveTo, MoveBy, ScaleTo, PunchScale, ValueTo, CameraFade }

	static readonly List<iTween> running = new List<iTween>();
	static GameObject cameraFade;

	Kind kind;
	Hashtable args;
	EaseType easeType;
	float time, elapsed, lastRealtime, movedBy;
	bool realTime, loop, islocal, started, stopped;
	Vector3 from, to;

	public static Hashtable Hash (params object[] args) {
		Hashtable hash = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) {
			hash[args[i]] = args[i + 1];
		}
		return hash;
	}

	public static void MoveTo (GameObject target, Hashtable args) { Launch(target, Kind.MoveTo, args); }
	public static void MoveBy (GameObject target, Hashtable args) { Launch(target, Kind.MoveBy, args); }
	public static void ScaleTo (GameObject target, Hashtable args) { Launch(target, Kind.ScaleTo, args); }
	public static void ValueTo (GameObject target, Hashtable args) { Launch(target, Kind.ValueTo, args); }

	/// <summary>
	/// Shakes the scale by "amount", decaying back to the scale it had when the punch began.
	/// </summary>
	public static void PunchScale (GameObject target, Hashtable args) { Launch(target, Kind.PunchScale, args); }

	/// <summary>
	/// The full-screen fade overlay: made on the first call (and again once a level load has destroyed it),
	/// the same object on every other call. Nothing is drawn: its renderer's material colour is black and
	/// its alpha is the fade's opacity, clear at first.
	/// </summary>
	public static GameObject CameraFadeAdd () {
		if (cameraFade == null) {
			cameraFade = new GameObject("iTween Camera Fade");
			Material material = new Material();
			material.name = "iTween Camera Fade";
			material.color = new Color(0f, 0f, 0f, 0f);
			cameraFade.AddComponent<MeshRenderer>().material = material;
		}
		return cameraFade;
	}

	/// <summary>
	/// Fades the overlay's opacity (its material's alpha) to "amount".
	/// </summary>
	public static void CameraFadeTo (Hashtable args) { Launch(CameraFadeAdd(), Kind.CameraFade, args); }

	/// <summary>
	/// Ends every tween on the target where it stands; a punch puts back the scale it started from.
	/// </summary>
	public static void Stop (GameObject target) {
		running.RemoveAll(tween => tween == null);
		foreach (iTween tween in running.ToArray()) {
			if (tween.gameObject == target) tween.End();
		}
	}

	static void Launch (GameObject target, Kind kind, Hashtable hash) {
		Hashtable args = new Hashtable();
		foreach (DictionaryEntry entry in hash) {
			args[entry.Key.ToString().ToLowerInvariant()] = entry.Value;
		}
		// A new tween replaces the one driving the same property of the same object.
		running.RemoveAll(tween => tween == null);
		foreach (iTween old in running.ToArray()) {
			if (old.gameObject == target && Drives(old.kind) == Drives(kind)) old.End();
		}
		iTween added = target.AddComponent<iTween>();
		added.kind = kind;
		added.args = args;
		added.time = args.Contains("time") ? Convert.ToSingle(args["time"]) : 1f;
		added.easeType = EaseOf(args["easetype"]);
		added.realTime = args.Contains("ignoretimescale") && Convert.ToBoolean(args["ignoretimescale"]);
		added.loop = string.Equals(Convert.ToString(args["looptype"]), "loop", StringComparison.OrdinalIgnoreCase);
		added.islocal = args.Contains("islocal") && Convert.ToBoolean(args["islocal"]);
		added.lastRealtime = Time.realtimeSinceStartup;
		running.Add(added);
	}

	static int Drives (Kind kind) {
		switch (kind) {
		case Kind.MoveBy: return (int)Kind.MoveTo;
		case Kind.PunchScale: return (int)Kind.ScaleTo;
		default: return (int)kind;
		}
	}

	static EaseType EaseOf (object value) {
		if (value is EaseType) return (EaseType)value;
		EaseType easeType;
		if (value != null && Enum.TryParse(value.ToString(), true, out easeType)) return easeType;
		return EaseType.easeOutExpo;
	}

	/// <summary>
	/// The values are taken when the tween starts, on the frame after it was made.
	/// </summary>
	void Start () {
		if (stopped) return;
		started = true;
		switch (kind) {
		case Kind.MoveTo:
			from = islocal ? transform.localPosition : transform.position;
			to = args.Contains("position") ? (Vector3)args["position"] : from;
			if (args.Contains("x")) to.x = Convert.ToSingle(args["x"]);
			if (args.Contains("y")) to.y = Convert.ToSingle(args["y"]);
			if (args.Contains("z")) to.z = Convert.ToSingle(args["z"]);
			break;
		case Kind.MoveBy:
			to = (Vector3)args["amount"];
			break;
		case Kind.ScaleTo:
			from = transform.localScale;
			to = (Vector3)args["scale"];
			break;
		case Kind.PunchScale:
			from = transform.localScale;
			to = (Vector3)args["amount"];
			break;
		case Kind.ValueTo:
			from = new Vector3(Convert.ToSingle(args["from"]), 0f, 0f);
			to = new Vector3(Convert.ToSingle(args["to"]), 0f, 0f);
			break;
		case Kind.CameraFade:
			from = new Vector3(GetComponent<Renderer>().material.color.a, 0f, 0f);
			to = new Vector3(Convert.ToSingle(args["amount"]), 0f, 0f);
			break;
		}
	}

	void Update () {
		if (stopped || !started) return;
		float now = Time.realtimeSinceStartup;
		elapsed += realTime ? Mathf.Max(0f, now - lastRealtime) : Time.deltaTime;
		lastRealtime = now;
		float t = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
		Apply(t);
		if (t < 1f) return;
		if (loop) {
			elapsed = time > 0f ? elapsed % time : 0f;
			movedBy = 0f;
			return;
		}
		End();
		string method = Convert.ToString(args["oncomplete"]);
		if (method.Length > 0) Call(gameObject, method, null);
		if (args.Contains("domain") && args.Contains("message")) {
			Dispatcher.SendMessage(Convert.ToString(args["domain"]), Convert.ToString(args["message"]));
		}
	}

	void Apply (float t) {
		float eased = Ease(easeType, t);
		switch (kind) {
		case Kind.MoveTo:
			if (islocal) transform.localPosition = Vector3.Lerp(from, to, eased);
			else transform.position = Vector3.Lerp(from, to, eased);
			break;
		case Kind.MoveBy:
			// Moves by the share of "amount" gained since the last step, along the object's own axes.
			transform.position += transform.rotation * (to * (eased - movedBy));
			movedBy = eased;
			break;
		case Kind.ScaleTo:
			transform.localScale = Vector3.Lerp(from, to, eased);
			break;
		case Kind.PunchScale:
			// Two swings out and in, shrinking to nothing at the end; the easing is not used.
			transform.localScale = from + to * (Mathf.Sin(t * Mathf.PI * 4f) * (1f - t));
			break;
		case Kind.ValueTo:
			Call(gameObject, Convert.ToString(args["onupdate"]), Mathf.Lerp(from.x, to.x, eased));
			break;
		case Kind.CameraFade:
			Material fade = GetComponent<Renderer>().material;
			Color color = fade.color;
			color.a = Mathf.Lerp(from.x, to.x, eased);
			fade.color = color;
			break;
		}
	}

	void End () {
		stopped = true;
		running.Remove(this);
		if (kind == Kind.PunchScale && started) transform.localScale = from;
		Destroy(this);
	}

	static void Call (GameObject target, string method, object value) {
		if (string.IsNullOrEmpty(method)) return;
		target.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
	}

	static float Ease (EaseType easeType, float t) {
		switch (easeType) {
		case EaseType.linear: return t;
		case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
		case EaseType.easeInOutSine: return (1f - Mathf.Cos(t * Mathf.PI)) / 2f;
		case EaseType.easeInBounce: return 1f - Bounce(1f - t);
		case EaseType.easeOutBounce: case EaseType.bounce: return Bounce(t);
		default: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
		}
	}

	/// <summary>
	/// A fall onto the end value in the first 4/11 of the time, then three hops, each half as long and a
	/// quarter as high as the one before.
	/// </summary>
	static float Bounce (float t) {
		if (t >= 1f) return 1f;
		float centre = 0f, halfWidth = 4f / 11f, height = 1f;
		while (t > centre + halfWidth && halfWidth > 0.02f) {
			centre += halfWidth * 1.5f;
			halfWidth /= 2f;
			height /= 4f;
		}
		float d = (t - centre) / halfWidth;
		return 1f - height + height * d * d;
	}
}
