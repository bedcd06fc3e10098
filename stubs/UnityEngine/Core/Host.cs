// Stand-in for the Unity engine: the host API (scenes, frames, prefabs, resources, logs) and the player loop in simulated time.
// DEVICES hooks: CORE calls UnityEngine.DeviceHooks.BeginFrame/EndFrame/GuiBegin/GuiEnd/Reset (static Action fields), assigned by Devices.Install(), called from Host's static constructor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal static class DeviceHooks { internal static Action BeginFrame, EndFrame, GuiBegin, GuiEnd, Reset; }

	public static partial class Host
	{
		static Host() { Devices.Install(); }
		public static List<string> Logs { get { return Engine.logs; } }
		public static List<Exception> Errors { get { return Engine.errors; } }
		public static bool Quiet { get; set; }

		public static void Reset()
		{
			foreach (GameObject g in Engine.objects) { g.destroyed = true; foreach (Component c in g.components) c.destroyed = true; }
			Engine.objects.Clear(); Engine.comps.Clear(); Engine.behaviours.Clear(); Engine.bodies.Clear(); Engine.colliders.Clear(); Engine.cameras.Clear();
			Engine.coroutines.Clear(); Engine.timers.Clear(); Engine.destroyQueue.Clear();
			Engine.logs.Clear(); Engine.errors.Clear();
			SceneManager.scenes.Clear(); SceneManager.active = new Scene { n = "", idx = -1 }; SceneManager.pending = -1;
			PlayerPrefs.DeleteAll(); Resources.overrides.Clear(); LayerMask.names.Clear();
			// The random generator gets the same fixed seed on every reset, so runs repeat,
			// whereas Unity seeds it differently on each start.
			Time.Reset(); Physics.Reset(); Screen.Reset(); Random.InitState(12345);
			Application.targetFrameRate = -1; Cursor.visible = true; Cursor.lockState = CursorLockMode.None; AudioListener.volume = 1;
			DeviceHooks.Reset?.Invoke();
		}

		public static void RegisterScene(string name, Action build) { SceneManager.scenes.Add(new KeyValuePair<string, Action>(name, build)); }
		public static void LoadScene(string name)
		{
			int i = SceneManager.scenes.FindIndex(s => s.Key == name);
			if (i < 0) throw new ArgumentException("No scene registered as '" + name + "'");
			Engine.Load(i);
		}
		public static GameObject CreatePrefab(string name) { return new GameObject(name) { isAsset = true }; }
		public static void SetResource(string path, Object asset) { Resources.overrides[path] = asset; }

		public static void Frame() { Engine.Frame(); }
		public static void RunFrames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }
		public static void RunSeconds(float s) { RunFrames((int)Math.Round(s * 60)); }
		public static bool RunUntil(Func<bool> condition, float maxSeconds)
		{
			int max = (int)Math.Ceiling(maxSeconds * 60);
			for (int i = 0; i < max; i++) { if (condition()) return true; Engine.Frame(); }
			return condition();
		}
	}

	internal static class Engine
	{
		internal static int nextId;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> comps = new List<Component>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
		internal static readonly List<Collider> colliders = new List<Collider>();
		internal static readonly List<Camera> cameras = new List<Camera>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Timer> timers = new List<Timer>();
		internal static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
		internal static readonly List<string> logs = new List<string>();
		internal static readonly List<Exception> errors = new List<Exception>();
		internal static bool inFrame;
		internal class Timer { public MonoBehaviour owner; public string name; public double at; public float rate; }

		internal static void Register(Component c)
		{
			comps.Add(c);
			if (c is MonoBehaviour mb) behaviours.Add(mb);
			else if (c is Rigidbody rb) bodies.Add(rb);
			else if (c is Collider col) colliders.Add(col);
			else if (c is Camera cam) cameras.Add(cam);
		}

		internal static void Log(object message, int level)
		{
			string s = message == null ? "Null" : message.ToString();
			logs.Add(s);
			if (!Host.Quiet) (level == 2 ? Console.Error : Console.Out).WriteLine(level == 2 ? "Error: " + s : level == 1 ? "Warning: " + s : s);
		}
		internal static void Error(Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			errors.Add(e);
			logs.Add(e.GetType().Name + ": " + e.Message);
			if (!Host.Quiet) Console.Error.WriteLine(e);
		}

		// ---- reflection: magic methods and messages
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		internal static MethodInfo FindMethod(Type type, string name, object value)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo best = null;
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					var ps = m.GetParameters();
					if (ps.Length > 1) continue;
					if (ps.Length == 1 && value != null && ps[0].ParameterType.IsInstanceOfType(value)) return m;
					if (best == null || ps.Length == 0) best = m;
				}
				if (best != null) return best;
			}
			return null;
		}
		static MethodInfo Magic(Type type, string name)
		{
			if (!cache.TryGetValue(type, out var d)) cache[type] = d = new Dictionary<string, MethodInfo>();
			if (!d.TryGetValue(name, out MethodInfo m)) d[name] = m = FindMethod(type, name, null);
			return m;
		}
		internal static void Call(MonoBehaviour mb, string name) { MethodInfo m = Magic(mb.GetType(), name); if (m != null) Invoke(mb, m, null, false); }
		internal static void Invoke(MonoBehaviour mb, MethodInfo m, object value, bool hasValue)
		{
			var ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1) args = new[] { hasValue || value != null ? value : (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			// Any magic method that returns an IEnumerator is started as a coroutine here, Update
			// included, whereas Unity does this only for Start and certain event messages.
			try { if (m.Invoke(mb, args) is IEnumerator e && !mb.destroyed) mb.StartCoroutine(e); }
			catch (Exception e) { Error(e); }
		}
		internal static void Message(GameObject g, string name, object arg)
		{
			foreach (Component c in g.components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed) { MethodInfo m = Magic(mb.GetType(), name); if (m != null) Invoke(mb, m, arg, true); }
		}

		// ---- queries
		internal static IEnumerable<GameObject> LiveObjects() { foreach (GameObject g in objects.ToArray()) if (!g.destroyed && g.live) yield return g; }
		internal static List<Object> FindAll(Type type)
		{
			var l = new List<Object>();
			if (typeof(GameObject).IsAssignableFrom(type)) { foreach (GameObject g in LiveObjects()) l.Add(g); return l; }
			foreach (Component c in comps) if (!c.destroyed && type.IsInstanceOfType(c) && c.go.live) l.Add(c);
			return l;
		}

		// ---- player loop
		internal static void Frame()
		{
			if (inFrame) throw new InvalidOperationException("Host.Frame called from inside a frame");
			inFrame = true;
			try
			{
				DeviceHooks.BeginFrame?.Invoke();
				foreach (MonoBehaviour mb in behaviours.ToArray()) EnsureStarted(mb);
				// FixedUpdate and one physics step of 1/60 s run exactly once per frame, whereas
				// Unity runs them zero or more times per frame on its own fixed timestep, 0.02 s
				// by default.
				Each("FixedUpdate");
				Physics.Step(Time.step);
				Each("Update");
				RunTimers();
				Resume(false);
				Each("LateUpdate");
				DeviceHooks.GuiBegin?.Invoke();
				// OnGUI is called once per frame, whereas Unity calls it several times per frame,
				// for layout, repaint and each input event.
				Each("OnGUI");
				DeviceHooks.GuiEnd?.Invoke();
				Resume(true);
				RunDestroys();
				if (SceneManager.pending >= 0) { int p = SceneManager.pending; SceneManager.pending = -1; Load(p); }
				DeviceHooks.EndFrame?.Invoke();
				Purge();
			}
			finally { inFrame = false; Time.frames++; }
		}
		static void EnsureStarted(MonoBehaviour mb)
		{
			if (mb.started || !mb.isLive || mb.destroyed) return;
			mb.started = true; Call(mb, "Start");
		}
		static void Each(string name)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (!mb.isLive || mb.destroyed) continue;
				MethodInfo m = Magic(mb.GetType(), name); if (m == null) continue;
				EnsureStarted(mb);
				if (mb.isLive && !mb.destroyed) Invoke(mb, m, null, false);
			}
		}
		static void RunTimers()
		{
			foreach (Timer t in timers.ToArray())
			{
				if (t.owner == null || t.owner.destroyed) { t.owner = null; continue; }
				if (t.at > Time.now + 1e-6) continue;
				MonoBehaviour o = t.owner;
				if (t.rate > 0) t.at += t.rate; else t.owner = null;
				MethodInfo m = FindMethod(o.GetType(), t.name, null);
				if (m == null) Debug.LogError("Trying to Invoke method: " + o.GetType().Name + "." + t.name + " couldn't be called.");
				else Invoke(o, m, null, false);
			}
			timers.RemoveAll(t => t.owner == null);
		}
		static void Resume(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (co.owner == null || co.owner.destroyed) { co.done = true; continue; }
				object w = co.wait;
				bool ready;
				if (w is WaitForEndOfFrame) ready = endOfFrame;
				else if (endOfFrame) ready = false;
				else if (w is WaitForSeconds) ready = Time.now >= co.until - 1e-6;
				else if (w is Coroutine c) ready = c.done;
				else ready = Time.frames > co.frame;
				if (ready) Step(co);
			}
			coroutines.RemoveAll(c => c.done);
		}
		internal static void Step(Coroutine co)
		{
			while (!co.done)
			{
				if (co.stack.Count == 0) { co.done = true; return; }
				IEnumerator e = co.stack.Peek();
				bool moved;
				try { moved = e.MoveNext(); }
				catch (Exception ex) { Error(ex); co.done = true; return; }
				if (co.done) return;
				if (!moved) { co.stack.Pop(); continue; }
				object y = e.Current;
				if (y is IEnumerator inner) { co.stack.Push(inner); continue; }
				co.wait = y; co.frame = Time.frames;
				if (y is WaitForSeconds ws) co.until = Time.now + ws.seconds;
				return;
			}
		}
		static void RunDestroys()
		{
			for (int guard = 0; guard < 10 && destroyQueue.Count > 0; guard++)
			{
				var due = destroyQueue.FindAll(d => d.Value <= Time.now + 1e-6);
				if (due.Count == 0) break;
				destroyQueue.RemoveAll(d => d.Value <= Time.now + 1e-6);
				foreach (var d in due) DestroyNow(d.Key);
			}
		}
		static void Purge()
		{
			objects.RemoveAll(o => o.destroyed); comps.RemoveAll(c => c.destroyed); behaviours.RemoveAll(c => c.destroyed);
			bodies.RemoveAll(c => c.destroyed); colliders.RemoveAll(c => c.destroyed); cameras.RemoveAll(c => c.destroyed);
		}

		internal static void Load(int index)
		{
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && g.tr.par is null && !g.isAsset) DestroyNow(g);
			destroyQueue.RemoveAll(d => d.Key.destroyed);
			Purge();
			var s = SceneManager.scenes[index];
			SceneManager.active = new Scene { n = s.Key, idx = index };
			Time.levelFrame = Time.frames;
			s.Value?.Invoke();
		}

		// ---- destroy
		internal static void DestroyNow(Object o)
		{
			if (Object.IsNull(o)) return;
			if (o is Transform t && t.go != null) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
			if (o is GameObject g)
			{
				var all = new List<GameObject>(); g.Collect(all);
				foreach (GameObject x in all)
					foreach (Component c in x.components.ToArray())
						if (c is MonoBehaviour mb && mb.isLive) { mb.isLive = false; Call(mb, "OnDisable"); }
				foreach (GameObject x in all)
					foreach (Component c in x.components.ToArray())
						if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
				if (!(g.tr.par is null)) g.tr.par.kids.Remove(g.tr);
				g.tr.par = null;
				foreach (GameObject x in all) { x.destroyed = true; foreach (Component c in x.components) Kill(c); }
				return;
			}
			if (o is Component comp)
			{
				if (comp is MonoBehaviour mb)
				{
					if (mb.isLive) { mb.isLive = false; Call(mb, "OnDisable"); }
					if (mb.awoken) Call(mb, "OnDestroy");
				}
				Kill(comp);
				comp.go?.components.Remove(comp);
				return;
			}
			o.destroyed = true;
		}
		static void Kill(Component c)
		{
			c.destroyed = true;
			if (c is MonoBehaviour mb) { mb.isLive = false; foreach (Coroutine co in coroutines) if (co.owner == (object)mb) co.done = true; foreach (Timer t in timers) if (t.owner == (object)mb) t.owner = null; }
		}

		// ---- instantiate
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		static FieldInfo[] Fields(Type type)
		{
			if (fieldCache.TryGetValue(type, out var fs)) return fs;
			var l = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					l.Add(f);
			return fieldCache[type] = l.ToArray();
		}
		static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static bool Serializable(Type t)
		{
			if (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsPrimitive && t != typeof(string) && !typeof(Delegate).IsAssignableFrom(t) && t.Namespace != "System" && (t.Namespace == null || !t.Namespace.StartsWith("System."))) return true;
			for (Type b = t; b != null; b = b.BaseType) if (b.Name == "UnityEventBase") return true;
			return false;
		}
		static object Remap(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object r) ? r : v;
			Type t = v.GetType();
			if (t.IsValueType || v is string || v is Delegate) return v;
			if (v is Array arr)
			{
				var a = (Array)arr.Clone();
				if (!t.GetElementType().IsValueType) for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map, depth + 1), i);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var l = (IList)Activator.CreateInstance(t);
				foreach (object x in (IList)v) l.Add(Remap(x, map, depth + 1));
				return l;
			}
			// A class without [Serializable], or one nested deeper than four levels, is shared by
			// reference with the original, whereas Unity leaves a field it does not serialize at
			// its constructor value and deep-copies serializable classes further.
			if (depth < 4 && Serializable(t))
			{
				object c = memberwise.Invoke(v, null);
				foreach (FieldInfo f in Fields(t)) f.SetValue(c, Remap(f.GetValue(c), map, depth + 1));
				return c;
			}
			return v;
		}
		internal static Object Clone(Object original, Transform parent, bool pose, Vector3 pos, Quaternion rot, bool worldStays = false)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.go;
			if (src == null)
			{
				var copy = (Object)memberwise.Invoke(original, null);
				copy.id = ++nextId; copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(src, map, pairs, null);
			root.name = src.name + "(Clone)";
			foreach (var p in pairs)
			{
				// Every instance field is copied, private and non-serialized ones included, with
				// references into the cloned tree remapped, whereas Unity's Instantiate copies
				// only serialized fields.
				foreach (FieldInfo f in Fields(p.Key.GetType())) f.SetValue(p.Value, Remap(f.GetValue(p.Key), map, 0));
				if (p.Key is Behaviour b) ((Behaviour)p.Value).isEnabled = b.isEnabled;
				p.Value.OnCloned();
			}
			Transform rt = root.tr;
			if (!(parent is null))
			{
				if (worldStays) { Vector3 wp = src.tr.position; Quaternion wr = src.tr.rotation; rt.par = parent; parent.kids.Add(rt); rt.position = wp; rt.rotation = wr; }
				else { rt.par = parent; parent.kids.Add(rt); }
			}
			if (pose) { rt.position = pos; rt.rotation = rot; }
			root.RefreshTree();
			return original is GameObject ? root : map[original];
		}
		static GameObject CloneTree(GameObject s, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs, Transform parent)
		{
			var g = new GameObject(s.name, s.tr is RectTransform) { tag = s.tag, layer = s.layer, active = s.active };
			map[s] = g; map[s.tr] = g.tr;
			g.tr.lp = s.tr.lp; g.tr.lr = s.tr.lr; g.tr.ls = s.tr.ls;
			if (s.tr is RectTransform sr) ((RectTransform)g.tr).rect = sr.rect;
			if (!(parent is null)) { g.tr.par = parent; parent.kids.Add(g.tr); }
			foreach (Component c in s.components)
			{
				if (c is Transform || c.destroyed) continue;
				var d = (Component)Activator.CreateInstance(c.GetType(), true);
				g.Attach(d); map[c] = d; pairs.Add(new KeyValuePair<Component, Component>(c, d));
			}
			foreach (Transform k in s.tr.kids) if (!k.destroyed) CloneTree(k.go, map, pairs, g.tr);
			return g;
		}
	}
}
