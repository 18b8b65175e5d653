// Stand-in for Unity's Application, RuntimePlatform, Debug, PlayerPrefs (a text file) and LayerMask.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5, IPhonePlayer = 8, Android = 11,
	}

	public static class Application
	{
		/// <summary>
		/// Always false here, and isPlaying always true, whereas Unity reports the editor and play
		/// state.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// Settable here; Unity's platform is read-only.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
		/// <summary>
		/// Only prints the URL; Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}

	// Kept in a text file at path (one "type<TAB>key<TAB>value" line per key), read on first use
	// and written on every set. Setting path reads the new file on next use; so does an engine reset.
	public static class PlayerPrefs
	{
		static string m_Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-standin-playerprefs.txt");
		static Dictionary<string, object> prefs;

		static PlayerPrefs() { Engine.OnReset += () => prefs = null; }

		public static string path { get { return m_Path; } set { m_Path = value; prefs = null; } }

		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is float f ? f : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is string s ? s : defaultValue; }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }

		static void Set(string key, object value) { Prefs[key] = value; Write(); }

		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs != null) return prefs;
				prefs = new Dictionary<string, object>();
				if (!File.Exists(m_Path)) return prefs;
				foreach (string line in File.ReadAllLines(m_Path))
				{
					string[] part = line.Split('\t');
					if (part.Length != 3) continue;
					string key = Unescape(part[1]), text = Unescape(part[2]);
					if (part[0] == "int") prefs[key] = int.Parse(text, CultureInfo.InvariantCulture);
					else if (part[0] == "float") prefs[key] = float.Parse(text, CultureInfo.InvariantCulture);
					else if (part[0] == "string") prefs[key] = text;
				}
				return prefs;
			}
		}

		static void Write()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in prefs)
			{
				string type = kv.Value is int ? "int" : kv.Value is float ? "float" : "string";
				string text = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(text)).Append('\n');
			}
			string dir = System.IO.Path.GetDirectoryName(m_Path);
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(m_Path, sb.ToString());
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}
	}

	// A bit mask of layers. Layer names: Unity's built-in ones at their indexes; any other
	// name is given the next free index from 8 on first use.
	public struct LayerMask
	{
		int m_Mask;
		public int value { get { return m_Mask; } set { m_Mask = value; } }
		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int mask) { LayerMask m = new LayerMask(); m.m_Mask = mask; return m; }

		static readonly string[] names = new string[32];
		static LayerMask()
		{
			names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
		}

		// -1 once all 32 layers are named.
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			int i = Array.IndexOf(names, layerName);
			if (i >= 0) return i;
			// An unknown name is given an index here, where Unity returns -1 for a layer not
			// defined in its settings.
			for (i = 8; i < 32; i++)
				if (names[i] == null) { names[i] = layerName; return i; }
			return -1;
		}
		public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? names[layer] ?? "" : ""; }
	}
}
