// Stand-in for the Unity engine: Time, Application, Screen, Cursor, PlayerPrefs (in memory), Resources, JsonUtility, SceneManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Time
	{
		internal const float step = 1f / 60f;
		internal static int frames, levelFrame;
		internal static double now { get { return frames / 60.0; } }
		public static float time { get { return (float)now; } }
		/// <summary>
		/// Every frame lasts exactly 1/60 s of simulated time, so deltaTime never varies, unlike
		/// Unity, where it follows the real frame time.
		/// </summary>
		public static float deltaTime { get { return step; } }
		// the simulated clock, creeping forward on each read within a frame, so a script's busy-wait on it ends
		static int creepFrame; static double creep;
		public static float realtimeSinceStartup { get { if (creepFrame != frames) { creepFrame = frames; creep = 0; } creep += 0.002; return (float)(now + creep); } }
		public static float timeSinceLevelLoad { get { return (frames - levelFrame) / 60f; } }
		public static int frameCount { get { return frames; } }
		internal static void Reset() { frames = levelFrame = 0; }
	}

	public static class Application
	{
		public static bool isEditor { get { return false; } }
		public static int loadedLevel { get { return SceneManagement.SceneManager.active.buildIndex; } }
		public static int targetFrameRate { get; set; } = -1;
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static class Screen
	{
		internal static int w = 1280, h = 720;
		public static int width { get { return w; } }
		public static int height { get { return h; } }
		public static bool lockCursor { get; set; }
		public static Resolution[] resolutions
		{
			// A fixed list of four 60 Hz modes is returned whatever the display, whereas Unity
			// reports the display's own modes.
			get { return new[] { R(800, 600), R(1280, 720), R(1600, 900), R(1920, 1080) }; }
		}
		static Resolution R(int x, int y) { return new Resolution { width = x, height = y, refreshRate = 60 }; }
		/// <summary>
		/// The fullscreen flag is ignored.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { w = width; h = height; }
		internal static void Reset() { w = 1280; h = 720; lockCursor = false; }
	}

	public enum CursorMode { Auto = 0, ForceSoftware = 1 }
	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}

	public static class PlayerPrefs
	{
		internal static readonly Dictionary<string, object> data = new Dictionary<string, object>();
		public static int GetInt(string key, int defaultValue = 0) { return data.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return data.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static void SetInt(string key, int value) { data[key] = value; }
		public static void SetFloat(string key, float value) { data[key] = value; }
		public static void SetString(string key, string value) { data[key] = value ?? ""; }
		public static void DeleteAll() { data.Clear(); }
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> overrides = new Dictionary<string, Object>();
		public static Object Load(string path)
		{
			if (overrides.TryGetValue(path, out Object o)) return o;
			// Only a .txt file under a Resources folder beside the executable can load, always as
			// a TextAsset, unless an override was set; Unity loads any kind of asset built into
			// Resources.
			string f = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			if (!File.Exists(f)) return null;
			return new TextAsset(File.ReadAllText(f)) { name = Path.GetFileName(path) };
		}
	}

	public static class JsonUtility
	{
		static readonly JsonSerializerOptions opts = new JsonSerializerOptions { IncludeFields = true };
		public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, opts); }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal string n; internal int idx;
		public string name { get { return n ?? ""; } }
		public int buildIndex { get { return idx; } }
	}

	public static class SceneManager
	{
		internal static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		internal static Scene active = new Scene { n = "", idx = -1 };
		internal static int pending = -1;
		public static Scene GetActiveScene() { return active; }
		public static void LoadScene(string sceneName) { LoadScene(scenes.FindIndex(s => s.Key == sceneName), sceneName); }
		static void LoadScene(int index, string label)
		{
			if (index < 0 || index >= scenes.Count) { Debug.LogError("Scene '" + label + "' couldn't be loaded because it has not been added to the build settings"); return; }
			pending = index;
		}
	}
}
