// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour (lifecycle by reflection), coroutine types, attributes, Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public class Object
	{
		internal int id = ++Engine.nextId;
		internal bool destroyed;
		string objName = "";
		public virtual string name { get { return objName; } set { objName = value; } }
		public override string ToString() { return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }
		internal static bool IsNull(Object o) { return o is null || o.destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o == null ? IsNull(this) : ReferenceEquals(this, o); }
		public override int GetHashCode() { return id; }

		public static void Destroy(Object obj) { Destroy(obj, 0); }
		public static void Destroy(Object obj, float t) { if (!(obj is null)) Engine.destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.now + t)); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, false, default, default); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Engine.Clone(original, null, true, position, rotation); }

		public static Object FindObjectOfType(Type type) { foreach (Object o in Engine.FindAll(type)) return o; return null; }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { return Engine.FindAll(typeof(T)).ConvertAll(o => (T)o).ToArray(); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform tr;
		internal bool active = true, isAsset;
		string tagName = "Untagged";
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag here, whereas Unity rejects a tag that is not defined in
		/// the tag manager.
		/// </summary>
		public string tag { get { return tagName; } set { tagName = value ?? "Untagged"; } }
		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components ?? new Type[0], typeof(RectTransform)) >= 0)
		{
			if (components != null) foreach (Type t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
		}
		internal GameObject(string name, bool rect)
		{
			this.name = name;
			tr = rect ? new RectTransform() : new Transform();
			Attach(tr);
			Engine.objects.Add(this);
		}
		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return tr; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (tr.par is null || tr.par.go.activeInHierarchy); } }
		internal bool inScene { get { return !destroyed && !tr.root.go.isAsset; } }
		internal bool live { get { return inScene && activeInHierarchy; } }
		public bool CompareTag(string t) { return tagName == t; }
		public void SetActive(bool value) { if (active == value) return; active = value; RefreshTree(); }

		internal void Attach(Component c) { c.go = this; components.Add(c); Engine.Register(c); }
		internal void RefreshTree()
		{
			var all = new List<GameObject>(); Collect(all);
			foreach (GameObject g in all)
				foreach (Component c in g.components.ToArray()) if (c is MonoBehaviour mb) mb.Refresh();
		}
		internal void Collect(List<GameObject> all) { all.Add(this); foreach (Transform k in tr.kids.ToArray()) k.go.Collect(all); }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform)) return tr;
			if (type == typeof(RectTransform)) return tr as RectTransform ?? tr.ToRect();
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (rc.m_Type0 != null && GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			if (c is MonoBehaviour) Serialized(c);
			Attach(c);
			if (c is MonoBehaviour mb) mb.Refresh();
			return c;
		}
		// as the editor's serializer leaves a script: its serialized arrays, lists, strings and plain serializable objects are never null
		static void Serialized(object c)
		{
			for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsNotSerialized || f.GetValue(c) != null) continue;
					Type ft = f.FieldType;
					if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft == typeof(string)) f.SetValue(c, string.Empty);
					else if ((ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) || (ft.IsClass && !ft.IsGenericType && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null))
						f.SetValue(c, Activator.CreateInstance(ft));
				}
		}
		public Component GetComponent(Type type) { foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c; return null; }
		public T GetComponent<T>() { foreach (Component c in components) if (!c.destroyed && c is T t) return t; return default; }
		public Component GetComponent(string type) { foreach (Component c in components) if (!c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c; return null; }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { var l = GetComponentsInChildren<T>(includeInactive); return l.Length > 0 ? l[0] : default; }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); InChildren(l, includeInactive); return l.ToArray(); }
		void InChildren<T>(List<T> l, bool inactive)
		{
			if (!inactive && !activeInHierarchy) return;
			foreach (Component c in components) if (!c.destroyed && c is T t) l.Add(t);
			foreach (Transform k in tr.kids) k.go.InChildren(l, inactive);
		}
		public T GetComponentInParent<T>()
		{
			for (Transform t = tr; !(t is null); t = t.par) { T c = t.go.GetComponent<T>(); if (c != null) return c; }
			return default;
		}

		public static GameObject Find(string name)
		{
			if (name != null && name.Contains("/"))
			{
				string n = name.TrimStart('/'); int i = n.IndexOf('/');
				foreach (GameObject g in Engine.LiveObjects()) if (g.tr.par is null && g.name == n.Substring(0, i)) { Transform t = g.tr.Find(n.Substring(i + 1)); if (t != null && t.go.activeInHierarchy) return t.go; }
				return null;
			}
			foreach (GameObject g in Engine.LiveObjects()) if (g.name == name) return g;
			return null;
		}
		public static GameObject FindGameObjectWithTag(string tag) { foreach (GameObject g in Engine.LiveObjects()) if (g.tagName == tag) return g; return null; }
		public static GameObject[] FindGameObjectsWithTag(string tag) { var l = new List<GameObject>(); foreach (GameObject g in Engine.LiveObjects()) if (g.tagName == tag) l.Add(g); return l.ToArray(); }

		public void SendMessage(string methodName) { SendMessage(methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, true, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, false, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { SendMessage(methodName, value, true, options); }
		void SendMessage(string methodName, object value, bool hasValue, SendMessageOptions options)
		{
			if (!activeInHierarchy) return;
			bool found = false;
			foreach (Component c in components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
				MethodInfo m = Engine.FindMethod(c.GetType(), methodName, value);
				if (m == null) continue;
				found = true;
				Engine.Invoke(mb, m, value, hasValue);
			}
			if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go?.tr; } }
		public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
		public string tag { get { return go?.tag; } set { go.tag = value; } }
		public bool CompareTag(string t) { return go.CompareTag(t); }
		internal virtual void OnCloned() { }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(string type) { return go.GetComponent(type); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		public void SendMessage(string methodName) { go.SendMessage(methodName); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		internal bool isEnabled = true;
		public bool enabled { get { return isEnabled; } set { if (isEnabled == value) return; isEnabled = value; (this as MonoBehaviour)?.Refresh(); } }
		public bool isActiveAndEnabled { get { return isEnabled && go != null && go.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, isLive, started;
		internal void Refresh()
		{
			if (destroyed || go == null) return;
			if (!awoken && go.live) { awoken = true; Engine.Call(this, "Awake"); }
			bool act = go.live;
			bool l = act && isEnabled && awoken && !destroyed;
			if (l != isLive) { isLive = l; Engine.Call(this, l ? "OnEnable" : "OnDisable"); }
			if (!act) StopAllCoroutines();
		}
		public static void print(object message) { Debug.Log(message); }
		public void Invoke(string methodName, float time) { Engine.timers.Add(new Engine.Timer { owner = this, name = methodName, at = Time.now + time, rate = -1 }); }
		/// <summary>
		/// A repeat rate below 1e-4 is raised to 1e-4 here, whereas Unity rejects rates that are
		/// not above 0.00001.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.timers.Add(new Engine.Timer { owner = this, name = methodName, at = Time.now + time, rate = Math.Max(repeatRate, 1e-4f) }); }
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine { owner = this };
			// A null routine or an inactive object gives a Coroutine already marked done, whereas
			// Unity returns null for an inactive object.
			if (routine == null || go == null || !go.activeInHierarchy) { co.done = true; Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!"); return co; }
			co.stack.Push(routine);
			Engine.coroutines.Add(co);
			Engine.Step(co);
			return co;
		}
		public void StopAllCoroutines() { foreach (Coroutine c in Engine.coroutines) if (c.owner == (object)this) c.done = true; }
	}

	public class YieldInstruction { }
	public class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public class WaitForEndOfFrame : YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal double until;
		internal int frame;
		internal bool done;
	}
	/// <summary>
	/// This stub has none of Unity's members, such as isDone or progress.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
	}

	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	public abstract class PropertyAttribute : Attribute { }
	/// <summary>
	/// The height argument is dropped here, whereas Unity's attribute keeps it in a height field.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public static class Debug
	{
		public static void Log(object message) { Engine.Log(message, 0); }
		public static void LogWarning(object message) { Engine.Log(message, 1); }
		public static void LogError(object message) { Engine.Log(message, 2); }
	}
}
