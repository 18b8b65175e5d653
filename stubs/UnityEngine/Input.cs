// Stand-in for Unity's input devices (Input, Touch, TouchPhase, KeyCode) and Screen: the host sets the state.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public float deltaTime;
		public int tapCount;
		public TouchPhase phase;

		public Touch(int fingerId, Vector2 position, Vector2 deltaPosition, TouchPhase phase, int tapCount = 1)
		{
			this.fingerId = fingerId;
			this.position = position;
			this.deltaPosition = deltaPosition;
			this.phase = phase;
			this.tapCount = tapCount;
			// deltaTime is always 0 in this stub, and EndFrame leaves it at 0; in Unity it holds
			// the seconds since the touch last changed.
			deltaTime = 0f;
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		Menu = 319, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
	}

	// The host sets the device state between frames (Set... methods); Get...Down/Up are true
	// for the one frame after a change.
	public static class Input
	{
		static Vector3 mouse;
		static readonly bool[] buttons = new bool[3], buttonsDown = new bool[3], buttonsUp = new bool[3];
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Touch[] touchList = new Touch[0];

		static Input() { Engine.OnReset += Clear; }

		static void Clear()
		{
			mouse = Vector3.zero;
			for (int i = 0; i < 3; i++) buttons[i] = buttonsDown[i] = buttonsUp[i] = false;
			keys.Clear(); keysDown.Clear(); keysUp.Clear();
			axes.Clear();
			touchList = new Touch[0];
			acceleration = Vector3.zero;
		}

		// Host side.
		public static void SetMousePosition(Vector3 position) { mouse = position; }
		public static void SetMouseButton(int button, bool down)
		{
			if (buttons[button] == down) return;
			buttons[button] = down;
			if (down) buttonsDown[button] = true; else buttonsUp[button] = true;
		}
		public static void SetKey(KeyCode key, bool down)
		{
			if (keys.Contains(key) == down) return;
			if (down) { keys.Add(key); keysDown.Add(key); }
			else { keys.Remove(key); keysUp.Add(key); }
		}
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
		// The touches of the next frame. After each frame a Began or Moved touch becomes
		// Stationary (deltaPosition zero) and an Ended or Canceled one is lifted, so the host
		// only sets touches when they change.
		public static void SetTouches(params Touch[] touches) { touchList = (Touch[])touches.Clone(); }

		internal static void EndFrame()
		{
			for (int i = 0; i < 3; i++) buttonsDown[i] = buttonsUp[i] = false;
			keysDown.Clear(); keysUp.Clear();
			List<Touch> still = new List<Touch>();
			foreach (Touch t in touchList)
			{
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
				Touch n = t;
				n.phase = TouchPhase.Stationary;
				n.deltaPosition = Vector2.zero;
				still.Add(n);
			}
			touchList = still.ToArray();
		}

		// Game side.
		public static Vector3 mousePosition { get { return mouse; } }
		public static bool GetMouseButton(int button) { return buttons[button]; }
		public static bool GetMouseButtonDown(int button) { return buttonsDown[button]; }
		public static bool GetMouseButtonUp(int button) { return buttonsUp[button]; }
		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }
		public static bool GetKeyDown(string name) { return GetKeyDown(KeyNamed(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(KeyNamed(name)); }

		// Unity's key names: "a".."z", "0".."9", "space", "escape", "return", "tab", "backspace", "up", "down", "left", "right".
		static KeyCode KeyNamed(string name)
		{
			if (name.Length == 1 && name[0] >= 'a' && name[0] <= 'z') return KeyCode.A + (name[0] - 'a');
			if (name.Length == 1 && name[0] >= '0' && name[0] <= '9') return KeyCode.Alpha0 + (name[0] - '0');
			switch (name)
			{
				case "space": return KeyCode.Space;
				case "escape": return KeyCode.Escape;
				case "return": return KeyCode.Return;
				case "tab": return KeyCode.Tab;
				case "backspace": return KeyCode.Backspace;
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
			}
			throw new System.ArgumentException("Input Key named: " + name + " is unknown");
		}
		// An axis the host never set reads 0.
		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
		/// <summary>
		/// The host can set acceleration here; in Unity it is read-only and comes from the device's
		/// accelerometer.
		/// </summary>
		public static Vector3 acceleration { get; set; }
		public static int touchCount { get { return touchList.Length; } }
		public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
		public static Touch GetTouch(int index) { return touchList[index]; }
	}

	public static class Screen
	{
		/// <summary>
		/// width and height start at 640 by 960 and the host sets them; in Unity, Screen.width and
		/// Screen.height are read-only and report the real screen or window size.
		/// </summary>
		public static int width { get; set; } = 640;
		public static int height { get; set; } = 960;
	}
}
