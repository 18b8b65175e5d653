// Stand-in for Unity's Resources: Load reads a prefab by name from a text file in the "Resources"
// folder beside the program (src/Resources/<name>.txt, copied to the output). Each line of the file
// names a component type, then optional field=value pairs, e.g. "Rigidbody isKinematic=true";
// blank lines and lines starting with '#' are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine {

public static class Resources {
	static Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();

	/// <summary>The prefab of that name (the same one on every call), or null when there is no such file.</summary>
	public static Object Load(string path) {
		GameObject prefab;
		if (loaded.TryGetValue(path, out prefab) && prefab) return prefab;
		string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
		if (!File.Exists(file)) return null;
		prefab = Engine.Prefab(new GameObject(Path.GetFileName(path)));
		foreach (string raw in File.ReadAllLines(file)) {
			string line = raw.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			Type type = FindType(parts[0]);
			if (type == null) throw new InvalidDataException(file + ": unknown component type " + parts[0]);
			Component component = prefab.GetComponent(type);
			if (component == null) component = prefab.AddComponent(type);
			for (int i = 1; i < parts.Length; i++) {
				int eq = parts[i].IndexOf('=');
				if (eq < 0) throw new InvalidDataException(file + ": expected field=value, got " + parts[i]);
				Set(component, parts[i].Substring(0, eq), parts[i].Substring(eq + 1));
			}
		}
		loaded[path] = prefab;
		return prefab;
	}

	/// <summary>Every Object of that type not destroyed (inactive ones and prefabs too).</summary>
	public static Object[] FindObjectsOfTypeAll(Type type) {
		List<Object> found = new List<Object>();
		foreach (Object o in Object.registry) {
			if (type.IsInstanceOfType(o) && !o.destroyed) found.Add(o);
		}
		return found.ToArray();
	}

	static Type FindType(string name) {
		Type type = typeof(Object).Assembly.GetType("UnityEngine." + name);
		if (type != null) return type;
		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
			type = assembly.GetType(name);
			if (type != null && typeof(Component).IsAssignableFrom(type)) return type;
		}
		return null;
	}

	static void Set(Component component, string member, string text) {
		Type type = component.GetType();
		PropertyInfo property = type.GetProperty(member, BindingFlags.Public | BindingFlags.Instance);
		if (property != null && property.CanWrite) {
			property.SetValue(component, Parse(text, property.PropertyType));
			return;
		}
		FieldInfo field = type.GetField(member, BindingFlags.Public | BindingFlags.Instance);
		if (field == null) throw new InvalidDataException(type.Name + " has no settable member " + member);
		field.SetValue(component, Parse(text, field.FieldType));
	}

	static object Parse(string text, Type type) {
		if (type.IsEnum) return Enum.Parse(type, text, true);
		return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}
}

}
