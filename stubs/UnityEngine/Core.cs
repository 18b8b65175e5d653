// Stand-in for Unity's core object model: Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, coroutines, Time, the attributes the scripts carry, and the frame loop (Engine) that
// a host drives in place of the Unity player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

public class Object {
	internal static List<Object> registry = new List<Object>();	// every Object not destroyed, for FindObjectsOfTypeAll
	string objectName = "";
	internal bool destroyed;

	public Object() {
		registry.Add(this);
	}

	public virtual string name {
		get { return objectName; }
		set { objectName = value; }
	}

	// A destroyed Object compares equal to null and converts to false, as in Unity.
	static bool IsNull(Object o) {
		return (object)o == null || o.destroyed;
	}

	public static bool operator ==(Object a, Object b) {
		bool aNull = IsNull(a), bNull = IsNull(b);
		if (aNull || bNull) return aNull && bNull;
		return ReferenceEquals(a, b);
	}

	public static bool operator !=(Object a, Object b) {
		return !(a == b);
	}

	public static implicit operator bool(Object o) {
		return !IsNull(o);
	}

	public override bool Equals(object other) {
		return ReferenceEquals(this, other);
	}

	public override int GetHashCode() {
		return base.GetHashCode();
	}

	public override string ToString() {
		return name + " (" + GetType().Name + ")";
	}

	/// <summary>Called on every copy Instantiate makes, after its references were re-pointed.</summary>
	internal virtual void AfterClone() {}

	internal Object CloneRaw() {
		Object copy = (Object)MemberwiseClone();
		copy.destroyed = false;
		registry.Add(copy);
		return copy;
	}

	public static Object Instantiate(Object original) {
		return Clone(original, false, Vector3.zero, Quaternion.identity);
	}

	public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
		return Clone(original, true, position, rotation);
	}

	/// <summary>Takes effect at the end of the frame (after delay t of scaled time); called by the host
	/// outside Engine.Step without a delay, at once.</summary>
	public static void Destroy(Object obj) {
		Destroy(obj, 0f);
	}

	public static void Destroy(Object obj, float t) {
		if (IsNull(obj)) return;
		if (!Engine.inStep && t <= 0f) DestroyNow(obj);
		else Engine.pendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time.timeD + Math.Max(t, 0f)));
	}

	public static void DestroyImmediate(Object obj) {
		DestroyNow(obj);
	}

	/// <summary>Live components of T (object active, not a prefab, not destroyed) in creation order.</summary>
	internal static List<T> FindLive<T>() where T : Component {
		List<T> found = new List<T>();
		foreach (Component c in Component.all) {
			T t = c as T;
			if (t != null && !c.destroyed && c.go.isLive) found.Add(t);
		}
		return found;
	}

	internal static void DestroyNow(Object obj) {
		if (IsNull(obj)) return;
		GameObject go = obj as GameObject;
		Component component = obj as Component;
		if (go != null) {
			go.DestroyHierarchy();
		} else if (component != null) {
			if (component is Transform) return;	// Unity refuses to destroy a Transform
			MonoBehaviour mb = component as MonoBehaviour;
			if (mb != null && mb.awoken && !component.go.isPrefab) {
				if (mb.enabled && component.go.active) mb.Call("OnDisable");
				mb.Call("OnDestroy");
			}
			component.go.components.Remove(component);
			component.Forget();
		} else {
			obj.destroyed = true;
			registry.Remove(obj);
		}
	}

	// Instantiate: copies a whole hierarchy (or a plain asset such as a Mesh), re-pointing references
	// into the source hierarchy to the copies, then wakes the copy.
	static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation) {
		if (IsNull(original)) throw new ArgumentException("The thing you want to instantiate is null.");
		Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
		GameObject source = original as GameObject;
		if (source == null && original is Component) source = ((Component)original).go;
		if (source == null) {
			Object asset = original.CloneRaw();
			asset.name = original.name + "(Clone)";
			map[original] = asset;
			Repoint(asset, map);
			asset.AfterClone();
			return asset;
		}

		List<GameObject> sources = new List<GameObject>();
		source.Collect(sources);
		List<GameObject> copies = new List<GameObject>();
		List<Component> copiedComponents = new List<Component>();
		foreach (GameObject s in sources) {
			GameObject c = new GameObject(s.name, false);
			c.tag = s.tag;
			c.layer = s.layer;
			c.isActive = s.isActive;
			foreach (Component sc in s.components) {
				Component cc = (Component)sc.CloneRaw();
				cc.go = c;
				cc.ResetForClone();
				c.components.Add(cc);
				Component.all.Add(cc);
				copiedComponents.Add(cc);
				map[sc] = cc;
			}
			c.t = (Transform)map[s.t];
			map[s] = c;
			copies.Add(c);
		}
		foreach (Component cc in copiedComponents) Repoint(cc, map);

		GameObject root = copies[0];
		root.t.parentT = null;
		root.t.localPosition = place ? position : source.t.position;
		root.t.localRotation = place ? rotation : source.t.rotation;
		root.name = source.name + "(Clone)";
		foreach (Component cc in copiedComponents) cc.AfterClone();
		foreach (GameObject c in copies) {
			if (!c.isActive || c.destroyed) continue;
			foreach (MonoBehaviour mb in c.Scripts()) mb.Activate();
		}
		return original is GameObject ? (Object)root : (Object)map[original];
	}

	static Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
	static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

	// The fields of a type that can hold references worth re-pointing.
	static FieldInfo[] FieldsOf(Type type) {
		FieldInfo[] fields;
		if (fieldCache.TryGetValue(type, out fields)) return fields;
		List<FieldInfo> list = new List<FieldInfo>();
		for (Type k = type; k != null && k != typeof(object); k = k.BaseType) {
			foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				Type ft = f.FieldType;
				if (ft.IsValueType || ft == typeof(string) || typeof(Delegate).IsAssignableFrom(ft)) continue;
				list.Add(f);
			}
		}
		fields = list.ToArray();
		fieldCache[type] = fields;
		return fields;
	}

	static void Repoint(object target, Dictionary<object, object> map) {
		foreach (FieldInfo f in FieldsOf(target.GetType())) {
			object value = f.GetValue(target);
			object copy = CopyValue(value, map);
			if (!ReferenceEquals(copy, value)) f.SetValue(target, copy);
		}
	}

	// Objects of the copied hierarchy map to their copies; arrays, List<>s and [Serializable] classes
	// are copied (as Unity's serialization does) with their contents re-pointed; the rest is shared.
	static object CopyValue(object value, Dictionary<object, object> map) {
		if (value == null || value is string) return value;
		object mapped;
		if (map.TryGetValue(value, out mapped)) return mapped;
		if (value is Object) return value;
		Type type = value.GetType();
		if (type.IsArray) {
			Array array = (Array)((Array)value).Clone();
			map[value] = array;
			if (array.Rank == 1 && !type.GetElementType().IsValueType) {
				for (int i = 0; i < array.Length; i++) array.SetValue(CopyValue(array.GetValue(i), map), i);
			}
			return array;
		}
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
			IList list = (IList)Activator.CreateInstance(type, value);
			map[value] = list;
			if (!type.GetGenericArguments()[0].IsValueType) {
				for (int i = 0; i < list.Count; i++) list[i] = CopyValue(list[i], map);
			}
			return list;
		}
		if (!type.IsValueType && type.Assembly != typeof(object).Assembly && !(value is Delegate)
				&& type.IsDefined(typeof(SerializableAttribute), false)) {
			object copy = memberwiseClone.Invoke(value, null);
			map[value] = copy;
			Repoint(copy, map);
			return copy;
		}
		return value;
	}
}

public sealed class GameObject : Object {
	internal static List<GameObject> all = new List<GameObject>();
	internal List<Component> components = new List<Component>();
	internal Transform t;
	internal bool isActive = true;
	internal bool prefabMark, destroying;

	public string tag = "Untagged";
	public int layer;

	public GameObject() : this("New Game Object") {}

	public GameObject(string name) : this(name, true) {}

	internal GameObject(string name, bool withTransform) {
		this.name = name;
		all.Add(this);
		if (withTransform) {
			t = new Transform();
			t.go = this;
			components.Add(t);
			Component.all.Add(t);
		}
	}

	/// <summary>An asset (marked by Engine.Prefab, or under one): no callbacks, not found.</summary>
	internal bool isPrefab {
		get { return prefabMark || (t != null && (object)t.parentT != null && t.parentT.go.isPrefab); }
	}

	internal bool isLive {
		get { return isActive && !destroyed && !isPrefab; }
	}

	public Transform transform { get { return t; } }
	public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
	public Collider collider { get { return GetComponent<Collider>(); } }
	public Animation animation { get { return GetComponent<Animation>(); } }
	public Camera camera { get { return GetComponent<Camera>(); } }
	public Renderer renderer { get { return GetComponent<Renderer>(); } }

	/// <summary>Unity 3: per object. Activating wakes the scripts (Awake once, OnEnable); deactivating
	/// sends OnDisable and stops their coroutines.</summary>
	public bool active {
		get { return isActive; }
		set {
			if (isActive == value) return;
			isActive = value;
			if (isPrefab || destroyed) return;
			foreach (MonoBehaviour mb in Scripts()) {
				if (value) mb.Activate();
				else mb.Deactivate();
			}
		}
	}

	public void SetActiveRecursively(bool state) {
		active = state;
		foreach (Transform child in t.children.ToArray()) child.go.SetActiveRecursively(state);
	}

	public T AddComponent<T>() where T : Component {
		return (T)AddComponent(typeof(T));
	}

	/// <summary>Adds the [RequireComponent] types first; on an active object runs Awake then OnEnable at once.</summary>
	public Component AddComponent(Type type) {
		if (type == typeof(Transform)) return t;
		foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true)) {
			foreach (Type required in rc.types) {
				if (required != null && GetComponent(required) == null) AddComponent(required);
			}
		}
		Component c = (Component)Activator.CreateInstance(type, true);
		if (c is MonoBehaviour) FillSerialized(c, 0);
		c.go = this;
		components.Add(c);
		Component.all.Add(c);
		c.OnAddedInternal();
		MonoBehaviour mb = c as MonoBehaviour;
		if (mb != null && isLive) mb.Activate();
		return c;
	}

	/// <summary>
	/// As the inspector does for a script: serialized fields left null become an empty string,
	/// an empty array or list, or a new [Serializable] object, filled the same way.
	/// </summary>
	static void FillSerialized(object target, int depth) {
		for (Type type = target.GetType(); type != null && type.Assembly != typeof(Object).Assembly; type = type.BaseType) {
			foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				if (f.GetValue(target) != null || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
				Type ft = f.FieldType;
				if (ft == typeof(string)) f.SetValue(target, "");
				else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
				else if (depth < 7 && ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft)
					&& ft.GetConstructor(Type.EmptyTypes) != null) {
					object value = Activator.CreateInstance(ft);
					FillSerialized(value, depth + 1);
					f.SetValue(target, value);
				}
			}
		}
	}

	public T GetComponent<T>() where T : Component {
		return (T)GetComponent(typeof(T));
	}

	public Component GetComponent(Type type) {
		foreach (Component c in components) {
			if (type.IsInstanceOfType(c)) return c;
		}
		return null;
	}

	public T GetComponentInChildren<T>() where T : Component {
		return (T)GetComponentInChildren(typeof(T));
	}

	/// <summary>Depth first, this object included; only active objects count.</summary>
	public Component GetComponentInChildren(Type type) {
		if (isActive) {
			Component c = GetComponent(type);
			if (c != null) return c;
		}
		foreach (Transform child in t.children) {
			Component c = child.go.GetComponentInChildren(type);
			if (c != null) return c;
		}
		return null;
	}

	public bool CompareTag(string tag) {
		return this.tag == tag;
	}

	/// <summary>An active live object by name, or by a path "a/b" (a leading "/" asks for a root).</summary>
	public static GameObject Find(string name) {
		bool rootOnly = name.StartsWith("/");
		if (rootOnly) name = name.Substring(1);
		int slash = name.IndexOf('/');
		string first = slash < 0 ? name : name.Substring(0, slash);
		foreach (GameObject g in all) {
			if (!g.isLive || g.name != first) continue;
			if (rootOnly && (object)g.t.parentT != null) continue;
			if (slash < 0) return g;
			Transform found = g.t.Find(name.Substring(slash + 1));
			if (found != null && found.go.isLive) return found.go;
		}
		return null;
	}

	public static GameObject[] FindGameObjectsWithTag(string tag) {
		List<GameObject> found = new List<GameObject>();
		foreach (GameObject g in all) {
			if (g.isLive && g.tag == tag) found.Add(g);
		}
		return found.ToArray();
	}

	/// <summary>Calls a lifecycle-style method on every script of the object, enabled or not; arg is
	/// passed to a method that takes one parameter.</summary>
	internal void SendToScripts(string method, object arg) {
		foreach (MonoBehaviour mb in Scripts()) {
			if (!mb.destroyed) mb.Call(method, arg);
		}
	}

	/// <summary>Calls the method of that name on every script of the object (with value when it takes
	/// one parameter).</summary>
	public void SendMessage(string methodName, object value, SendMessageOptions options) {
		bool received = false;
		foreach (MonoBehaviour mb in Scripts()) {
			if (mb.destroyed || Engine.FindMethod(mb.GetType(), methodName) == null) continue;
			received = true;
			mb.Call(methodName, value);
		}
		if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
	}

	internal List<MonoBehaviour> Scripts() {
		List<MonoBehaviour> scripts = new List<MonoBehaviour>();
		foreach (Component c in components) {
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) scripts.Add(mb);
		}
		return scripts;
	}

	// This object and its descendants, depth first.
	internal void Collect(List<GameObject> into) {
		into.Add(this);
		foreach (Transform child in t.children) child.go.Collect(into);
	}

	internal void DestroyHierarchy() {
		if (destroying || destroyed) return;
		List<GameObject> hierarchy = new List<GameObject>();
		Collect(hierarchy);
		List<GameObject> withCallbacks = new List<GameObject>();
		foreach (GameObject g in hierarchy) {
			g.destroying = true;
			if (!g.isPrefab) withCallbacks.Add(g);
		}
		foreach (GameObject g in withCallbacks) {
			if (!g.isActive) continue;
			foreach (MonoBehaviour mb in g.Scripts()) {
				if (mb.awoken && mb.enabled && !mb.destroyed) mb.Call("OnDisable");
			}
		}
		foreach (GameObject g in withCallbacks) {
			foreach (MonoBehaviour mb in g.Scripts()) {
				if (mb.awoken && !mb.destroyed) mb.Call("OnDestroy");
			}
		}
		if ((object)t.parentT != null) t.parentT.children.Remove(t);
		foreach (GameObject g in hierarchy) {
			foreach (Component c in g.components) c.Forget();
			g.destroyed = true;
			all.Remove(g);
			registry.Remove(g);
		}
	}
}

public class Component : Object {
	internal static List<Component> all = new List<Component>();	// creation order
	internal GameObject go;

	public GameObject gameObject { get { return go; } }
	public Transform transform { get { return go.t; } }
	public Rigidbody rigidbody { get { return go.rigidbody; } }
	public Collider collider { get { return go.collider; } }
	public Animation animation { get { return go.animation; } }
	public Camera camera { get { return go.camera; } }
	public Renderer renderer { get { return go.renderer; } }

	public override string name {
		get { return go.name; }
		set { go.name = value; }
	}

	public string tag {
		get { return go.tag; }
		set { go.tag = value; }
	}

	/// <summary>Unity 3: the active state of the component's game object.</summary>
	public bool active {
		get { return go.active; }
		set { go.active = value; }
	}

	public T GetComponent<T>() where T : Component {
		return go.GetComponent<T>();
	}

	public Component GetComponent(Type type) {
		return go.GetComponent(type);
	}

	public T GetComponentInChildren<T>() where T : Component {
		return go.GetComponentInChildren<T>();
	}

	public bool CompareTag(string tag) {
		return go.CompareTag(tag);
	}

	/// <summary>Called once a frame for every live component, after the coroutines.</summary>
	internal virtual void EngineTick(float deltaTime) {}

	/// <summary>Called right after AddComponent attached the component, before Awake.</summary>
	internal virtual void OnAddedInternal() {}

	internal virtual void ResetForClone() {}

	internal void Forget() {
		destroyed = true;
		all.Remove(this);
		registry.Remove(this);
	}
}

public class Behaviour : Component {
	bool isEnabled = true;

	public bool enabled {
		get { return isEnabled; }
		set {
			if (isEnabled == value) return;
			isEnabled = value;
			EnabledChanged();
		}
	}

	internal virtual void EnabledChanged() {}
}

public class MonoBehaviour : Behaviour {
	internal bool awoken, started;

	public Coroutine StartCoroutine(IEnumerator routine) {
		Coroutine co = new Coroutine(this, routine);
		co.Advance();
		if (!co.done) Engine.coroutines.Add(co);
		return co;
	}

	public Coroutine StartCoroutine(string methodName) {
		MethodInfo m = Engine.FindMethod(GetType(), methodName);
		if (m == null) throw new ArgumentException("Coroutine '" + methodName + "' couldn't be started: no such method on " + GetType().Name);
		Coroutine co = StartCoroutine((IEnumerator)Engine.Invoke(m, this, null));
		co.methodName = methodName;
		return co;
	}

	/// <summary>Stops the coroutines this script started by that method name.</summary>
	public void StopCoroutine(string methodName) {
		foreach (Coroutine co in Engine.coroutines) {
			if (ReferenceEquals(co.owner, this) && co.methodName == methodName) co.done = true;
		}
	}

	internal override void EnabledChanged() {
		if (!awoken || destroyed || !go.isLive) return;
		Call(enabled ? "OnEnable" : "OnDisable");
	}

	internal override void ResetForClone() {
		awoken = false;
		started = false;
	}

	internal void Activate() {
		if (destroyed || !go.isLive) return;
		if (!awoken) {
			awoken = true;
			Call("Awake");
		}
		if (enabled && !destroyed && go.isLive) Call("OnEnable");
	}

	internal void Deactivate() {
		foreach (Coroutine co in Engine.coroutines) {
			if (ReferenceEquals(co.owner, this)) co.done = true;
		}
		if (awoken && enabled) Call("OnDisable");
	}

	internal void Call(string method) {
		Call(method, null);
	}

	/// <summary>Runs a lifecycle method if the script has one; one returning IEnumerator runs as a coroutine.</summary>
	internal void Call(string method, object arg) {
		MethodInfo m = Engine.FindMethod(GetType(), method);
		if (m == null) return;
		object result = Engine.Invoke(m, this, arg);
		IEnumerator routine = result as IEnumerator;
		if (routine != null) StartCoroutine(routine);
	}
}

public class Transform : Component, IEnumerable {
	internal Transform parentT;
	internal List<Transform> children = new List<Transform>();
	Vector3 localPos = Vector3.zero;
	Quaternion localRot = Quaternion.identity;
	Vector3 localScl = Vector3.one;

	internal Transform() {}

	public Vector3 localPosition {
		get { return localPos; }
		set { localPos = value; }
	}

	public Quaternion localRotation {
		get { return localRot; }
		set { localRot = value; }
	}

	public Vector3 localScale {
		get { return localScl; }
		set { localScl = value; }
	}

	/// <summary>Setting the parent keeps the world position, rotation and (as far as it can) scale.</summary>
	public Transform parent {
		get { return parentT; }
		set {
			if ((object)value != null && value.destroyed) value = null;
			if (ReferenceEquals(value, parentT)) return;
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			if ((object)parentT != null) parentT.children.Remove(this);
			parentT = value;
			if ((object)parentT != null) parentT.children.Add(this);
			position = worldPosition;
			rotation = worldRotation;
			localScl = (object)parentT == null ? worldScale : Divide(worldScale, parentT.lossyScale);
		}
	}

	public Vector3 position {
		get { return (object)parentT == null ? localPos : parentT.TransformPoint(localPos); }
		set { localPos = (object)parentT == null ? value : parentT.InverseTransformPoint(value); }
	}

	public Quaternion rotation {
		get { return (object)parentT == null ? localRot : parentT.rotation * localRot; }
		set { localRot = (object)parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
	}

	public Vector3 lossyScale {
		get { return (object)parentT == null ? localScl : Multiply(parentT.lossyScale, localScl); }
	}

	public Vector3 eulerAngles {
		get { return rotation.eulerAngles; }
		set { rotation = Quaternion.Euler(value); }
	}

	public Vector3 right { get { return rotation * Vector3.right; } }
	public Vector3 up { get { return rotation * Vector3.up; } }
	public Vector3 forward { get { return rotation * Vector3.forward; } }

	/// <summary>Rotates by angle degrees about axis in local space.</summary>
	public void Rotate(Vector3 axis, float angle) {
		localRot = localRot * Quaternion.AngleAxis(angle, axis);
	}

	public Vector3 TransformPoint(Vector3 point) {
		Vector3 inParent = localPos + localRot * Multiply(localScl, point);
		return (object)parentT == null ? inParent : parentT.TransformPoint(inParent);
	}

	public Vector3 InverseTransformPoint(Vector3 point) {
		if ((object)parentT != null) point = parentT.InverseTransformPoint(point);
		return Divide(Quaternion.Inverse(localRot) * (point - localPos), localScl);
	}

	public Vector3 TransformDirection(Vector3 direction) {
		return rotation * direction;
	}

	/// <summary>A child by name, or by a path "a/b"; inactive children too.</summary>
	public Transform Find(string name) {
		Transform current = this;
		foreach (string part in name.Split('/')) {
			Transform next = null;
			foreach (Transform child in current.children) {
				if (child.go.name == part) { next = child; break; }
			}
			if (next == null) return null;
			current = next;
		}
		return current;
	}

	public Transform GetChild(int index) {
		return children[index];
	}

	public int childCount { get { return children.Count; } }

	public int GetChildCount() {
		return children.Count;
	}

	public IEnumerator GetEnumerator() {
		return children.ToArray().GetEnumerator();
	}

	static Vector3 Multiply(Vector3 a, Vector3 b) {
		return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	}

	static Vector3 Divide(Vector3 a, Vector3 b) {
		return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
	}
}

public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

public class YieldInstruction {}

/// <summary>Waits the given seconds of scaled time (Time.time).</summary>
public sealed class WaitForSeconds : YieldInstruction {
	internal float seconds;

	public WaitForSeconds(float seconds) {
		this.seconds = seconds;
	}
}

public sealed class Coroutine : YieldInstruction {
	internal MonoBehaviour owner;
	internal bool done;
	internal string methodName;
	IEnumerator routine;
	int resumeFrame;
	double resumeTime;
	Coroutine waitFor;

	internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
		this.owner = owner;
		this.routine = routine;
	}

	internal bool due {
		get { return Time.frameCount >= resumeFrame && Time.timeD >= resumeTime && (waitFor == null || waitFor.done); }
	}

	// Runs to the next yield: null or any value waits a frame, WaitForSeconds scaled time, a Coroutine its end.
	internal void Advance() {
		done = true;	// stays so if the routine ends or throws
		if (!routine.MoveNext()) return;
		done = false;
		object yielded = routine.Current;
		resumeFrame = Time.frameCount + 1;
		resumeTime = 0;
		waitFor = yielded as Coroutine;
		WaitForSeconds wait = yielded as WaitForSeconds;
		if (wait != null) resumeTime = Time.timeD + wait.seconds;
	}
}

public static class Time {
	internal static double timeD, realD;
	static float scale = 1f;
	internal static float unscaledDeltaTime;	// the real frame time, for iTween's ignoretimescale and Timer

	public static float deltaTime { get; private set; }
	public static float smoothDeltaTime { get; private set; }
	public static int frameCount { get; private set; }
	public static float fixedDeltaTime = 0.02f;
	public static float time { get { return (float)timeD; } }
	public static float realtimeSinceStartup { get { return (float)realD; } }

	public static float timeScale {
		get { return scale; }
		set { scale = Math.Max(0f, value); }
	}

	internal static void Advance(float realDelta) {
		frameCount++;
		unscaledDeltaTime = realDelta;
		deltaTime = realDelta * scale;
		timeD += deltaTime;
		realD += realDelta;
		smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
	}

	internal static void Reset() {
		timeD = realD = 0;
		scale = 1f;
		unscaledDeltaTime = deltaTime = smoothDeltaTime = 0f;
		frameCount = 0;
		fixedDeltaTime = 0.02f;
	}
}

/// <summary>The host's frame loop: Unity's player loop, stepped by hand.</summary>
public static class Engine {
	/// <summary>Real seconds per frame.</summary>
	public static float frameTime = 1f / 60f;
	internal static bool inStep;
	internal static event Action OnReset;
	internal static List<Coroutine> coroutines = new List<Coroutine>();
	internal static List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
	static Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

	/// <summary>One frame: time, FixedUpdate and physics (one fixed step per frame, none while time
	/// stands still), Start, Update, coroutines, engine ticks, LateUpdate,
	/// OnRenderObject (once: the frame's one render), OnGUI, the destroys that fell due, then the
	/// input's one-frame flags are cleared.</summary>
	public static void Step() {
		if (inStep) throw new InvalidOperationException("Engine.Step called from inside a frame");
		inStep = true;
		try {
			Time.Advance(frameTime);
			if (Time.deltaTime > 0f) RunScripts("FixedUpdate");
			Physics.Step(Time.deltaTime);
			RunStarts();
			RunScripts("Update");
			RunCoroutines();
			foreach (Component c in Component.all.ToArray()) {
				if (!c.destroyed && c.go.isLive) c.EngineTick(Time.deltaTime);
			}
			RunScripts("LateUpdate");
			RunScripts("OnRenderObject");
			RunScripts("OnGUI");
			RunDestroys();
		} finally {
			inStep = false;
		}
		Input.EndFrame();
	}

	public static void Step(int frames) {
		for (int i = 0; i < frames; i++) Step();
	}

	/// <summary>Steps as many frames as the given real seconds hold.</summary>
	public static void Run(float seconds) {
		Step((int)Math.Ceiling(seconds / frameTime - 1e-4));
	}

	/// <summary>Destroys every object (prefabs too; OnDisable/OnDestroy run for live ones), forgets
	/// pending destroys, coroutines and other Objects, resets Time, then raises OnReset.</summary>
	public static void Reset() {
		pendingDestroys.Clear();
		coroutines.Clear();
		for (int pass = 0; pass < 100 && GameObject.all.Count > 0; pass++) {
			foreach (GameObject g in GameObject.all.ToArray()) {
				if (!g.destroyed && (object)g.t.parentT == null) Object.DestroyNow(g);
			}
		}
		foreach (GameObject g in GameObject.all) g.destroyed = true;
		foreach (Component c in Component.all) c.destroyed = true;
		GameObject.all.Clear();
		Component.all.Clear();
		Object.registry.Clear();
		pendingDestroys.Clear();
		coroutines.Clear();
		Time.Reset();
		if (OnReset != null) OnReset();
	}

	/// <summary>Marks a hierarchy as an asset: it gets no callbacks and is not found; Instantiate
	/// makes live copies. Mark it before adding scripts (objects added under it count as assets too).</summary>
	public static GameObject Prefab(GameObject go) {
		List<GameObject> hierarchy = new List<GameObject>();
		go.Collect(hierarchy);
		foreach (GameObject g in hierarchy) g.prefabMark = true;
		return go;
	}

	static void RunStarts() {
		// Objects made by a Start get theirs in the same frame, before any Update.
		for (int pass = 0; pass < 8; pass++) {
			bool any = false;
			foreach (Component c in Component.all.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.started || !mb.awoken || !mb.enabled || mb.destroyed || !mb.go.isLive) continue;
				mb.started = true;
				any = true;
				mb.Call("Start");
			}
			if (!any) break;
		}
	}

	static void RunScripts(string method) {
		foreach (Component c in Component.all.ToArray()) {
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && mb.started && mb.enabled && !mb.destroyed && mb.go.isLive) mb.Call(method);
		}
	}

	static void RunCoroutines() {
		foreach (Coroutine co in coroutines.ToArray()) {
			if (co.done) continue;
			if (co.owner.destroyed) { co.done = true; continue; }
			if (co.due) co.Advance();
		}
		coroutines.RemoveAll(co => co.done);
	}

	static void RunDestroys() {
		while (true) {
			List<Object> due = new List<Object>();
			for (int i = pendingDestroys.Count - 1; i >= 0; i--) {
				if (pendingDestroys[i].Value <= Time.timeD) {
					due.Insert(0, pendingDestroys[i].Key);
					pendingDestroys.RemoveAt(i);
				}
			}
			if (due.Count == 0) break;
			foreach (Object o in due) Object.DestroyNow(o);
		}
	}

	/// <summary>The most derived declaration of a method by name (any visibility, at most one parameter).</summary>
	internal static MethodInfo FindMethod(Type type, string name) {
		Dictionary<string, MethodInfo> methods;
		if (!methodCache.TryGetValue(type, out methods)) {
			methods = new Dictionary<string, MethodInfo>();
			methodCache[type] = methods;
		}
		MethodInfo found;
		if (methods.TryGetValue(name, out found)) return found;
		for (Type k = type; found == null && k != null && k != typeof(MonoBehaviour); k = k.BaseType) {
			foreach (MethodInfo m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) { found = m; break; }
			}
		}
		methods[name] = found;
		return found;
	}

	/// <summary>Invokes without wrapping: an exception in a script reaches the host as thrown.</summary>
	internal static object Invoke(MethodInfo m, object target, object arg) {
		object[] args = m.GetParameters().Length == 0 ? null : new object[] { arg };
		return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
	}
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class RequireComponent : Attribute {
	internal Type[] types;

	public RequireComponent(Type requiredComponent) {
		types = new Type[] { requiredComponent };
	}

	public RequireComponent(Type requiredComponent, Type requiredComponent2) {
		types = new Type[] { requiredComponent, requiredComponent2 };
	}

	public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) {
		types = new Type[] { requiredComponent, requiredComponent2, requiredComponent3 };
	}
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class AddComponentMenu : Attribute {
	public AddComponentMenu(string menuName) {}
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ExecuteInEditMode : Attribute {}

[AttributeUsage(AttributeTargets.Field)]
public sealed class HideInInspector : Attribute {}

public sealed class SerializeField : Attribute {}

}
