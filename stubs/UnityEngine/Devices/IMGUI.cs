// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUILayout, skins, styles, Event). Nothing is drawn; each OnGUI pass is recorded for the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }

	public class Event
	{
		internal static Event cur = new Event { type = EventType.Layout };
		/// <summary>
		/// Outside a GUI frame this returns a Layout event rather than null, which is what Unity
		/// gives outside OnGUI.
		/// </summary>
		public static Event current { get { return cur; } }
		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
	}

	public class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; }
		internal GUIStyleState Copy() { return new GUIStyleState { background = background, textColor = textColor }; }
	}

	public class GUIStyle
	{
		public string name { get; set; } = "";
		public TextAnchor alignment { get; set; }
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }
		public int fontSize { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public GUIStyleState hover { get; set; } = new GUIStyleState();
		public GUIStyleState onActive { get; set; } = new GUIStyleState();
		public GUIStyleState onFocused { get; set; } = new GUIStyleState();
		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			name = other.name; alignment = other.alignment; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
			fontSize = other.fontSize;
			normal = other.normal.Copy(); hover = other.hover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
		}
	}

	public class GUISkin : Object
	{
		public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
		public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
		public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
		public GUIStyle textArea { get; set; } = new GUIStyle { name = "textarea" };
		public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
		public GUIStyle verticalScrollbar { get; set; } = new GUIStyle { name = "verticalscrollbar" };
		public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];
		public GUIStyle GetStyle(string styleName)
		{
			foreach (var s in new[] { box, button, label, textArea, textField, verticalScrollbar })
				if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			if (customStyles != null)
				foreach (var s in customStyles)
					if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
			return new GUIStyle { name = styleName };
		}
	}

	public sealed class GUILayoutOption
	{
		internal readonly bool isWidth; internal readonly float value;
		internal GUILayoutOption(bool isWidth, float value) { this.isWidth = isWidth; this.value = value; }
	}

	internal class GuiItem
	{
		public string kind, text; public Rect rect; public bool layout;
		public override string ToString()
		{
			string t = (text ?? "").Trim().Replace("\r", "").Replace("\n", " / ");
			return kind == "Label" ? t : "[" + kind + "] " + t;
		}
	}

	public static class GUI
	{
		static GUISkin defaultSkin, current;
		internal static List<GuiItem> items = new List<GuiItem>(), lastItems = new List<GuiItem>();
		internal static readonly List<KeyValuePair<string, int>> pendingClicks = new List<KeyValuePair<string, int>>();
		internal static readonly List<Vector2> pendingPoints = new List<Vector2>();
		internal static readonly Dictionary<string, string> pendingTyped = new Dictionary<string, string>();
		internal static string lastTypedLabel;
		internal static bool returnQueued, returnNow;

		public static GUISkin skin
		{
			get { if (current == null) current = DefaultSkin; return current; }
			set { current = value; }
		}
		static GUISkin DefaultSkin { get { if (defaultSkin == null) defaultSkin = new GUISkin { name = "DefaultSkin" }; return defaultSkin; } }
		public static int depth { get; set; }
		public static bool changed { get; set; }
		public static bool enabled { get; set; } = true;

		/// <summary>
		/// Each frame carries a single event: KeyDown for Return or the first pressed non-mouse
		/// key, otherwise Repaint. Unity instead calls OnGUI once per event, with a Layout pass
		/// before each.
		/// </summary>
		internal static void BeginFrame()
		{
			items = new List<GuiItem>(); current = null; depth = 0; changed = false; enabled = true;
			GUILayout.ResetLayout();
			returnNow = returnQueued; returnQueued = false;
			KeyCode k = returnNow ? KeyCode.Return : Input.downOrder.Count > 0 && Input.downOrder[0] < KeyCode.Mouse0 ? Input.downOrder[0] : KeyCode.None;
			Event.cur = k != KeyCode.None ? new Event { type = EventType.KeyDown, keyCode = k } : new Event { type = EventType.Repaint };
		}
		internal static void EndFrame()
		{
			lastItems = items; pendingClicks.Clear(); pendingPoints.Clear(); returnNow = false;
			Event.cur = new Event { type = EventType.Layout };
		}
		internal static void Reset()
		{
			items = new List<GuiItem>(); lastItems = new List<GuiItem>(); pendingClicks.Clear(); pendingPoints.Clear(); pendingTyped.Clear();
			lastTypedLabel = null; returnQueued = returnNow = false; current = null; defaultSkin = null; changed = false; enabled = true;
			Event.cur = new Event { type = EventType.Layout };
		}

		internal static GuiItem Add(string kind, string text, Rect r, bool layout)
		{
			var it = new GuiItem { kind = kind, text = text, rect = r, layout = layout };
			items.Add(it);
			return it;
		}
		internal static bool DoButton(string text, Rect r, bool layout)
		{
			text = text ?? "";
			int n = 0;
			foreach (var it in items) if (it.kind == "Button" && it.text == text) n++;
			Add("Button", text, r, layout);
			// a click at a point hits the Rect button drawn there in this frame
			int p = layout || !enabled ? -1 : pendingPoints.FindIndex(v => v.x >= r.x && v.y >= r.y && v.x < r.x + r.width && v.y < r.y + r.height);
			if (p >= 0) { pendingPoints.RemoveAt(p); return true; }
			int i = pendingClicks.IndexOf(new KeyValuePair<string, int>(text, n));
			if (i < 0 || !enabled) return false;
			pendingClicks.RemoveAt(i);
			return true;
		}
		internal static string DoField(string kind, string text, int maxLength, Rect r, bool layout, char mask = '\0')
		{
			text = text ?? "";
			GuiItem prev = items.Count > 0 ? items[items.Count - 1] : null;
			string typed;
			bool got = prev != null && prev.kind == "Label" && prev.text != null && enabled && pendingTyped.TryGetValue(prev.text, out typed);
			if (got) { text = pendingTyped[prev.text]; pendingTyped.Remove(prev.text); }
			// A field that received no typed text sets changed back to false, so a later untouched
			// field clears a change made earlier in the same pass. In Unity, controls only ever
			// set GUI.changed to true.
			changed = got;
			if (maxLength >= 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
			Add(kind, mask != '\0' ? new string(mask, text.Length) : text, r, layout);
			return text;
		}

		public static bool Button(Rect position, string text) { return DoButton(text, position, false); }
		/// <summary>
		/// The style argument is ignored here and nothing is drawn; Unity renders the button with
		/// that style.
		/// </summary>
		public static bool Button(Rect position, string text, GUIStyle style) { return DoButton(text, position, false); }
		public static void Label(Rect position, string text) { Add("Label", text, position, false); }
		public static void Label(Rect position, string text, GUIStyle style) { Add("Label", text, position, false); }
		public static void Label(Rect position, Texture image) { Add("Image", image != null ? image.name : "", position, false); }
		public static void DrawTexture(Rect position, Texture image) { Add("Image", image != null ? image.name : "", position, false); }
	}

	public static class GUILayout
	{
		class Group { public float x, y, w, h, cx, cy, extent; public bool horiz; }
		static readonly List<Group> stack = new List<Group>();

		internal static void ResetLayout() { stack.Clear(); }
		static Group Top
		{
			get
			{
				if (stack.Count == 0) stack.Add(new Group { w = Screen.width, h = Screen.height });
				return stack[stack.Count - 1];
			}
		}
		static float Opt(GUILayoutOption[] o, bool width, float styleFixed, float dflt)
		{
			if (o != null) foreach (var x in o) if (x != null && x.isWidth == width) return x.value;
			return styleFixed > 0 ? styleFixed : dflt;
		}
		/// <summary>
		/// Sizes are guessed from the text: 8 pixels per character plus 12 in a horizontal group,
		/// and 18 pixels per line plus 4 in height. Unity measures with the style's font and
		/// padding instead.
		/// </summary>
		static Rect Place(string text, GUIStyle style, GUILayoutOption[] o, float minH = 22f)
		{
			Group g = Top;
			float dw = g.horiz ? Mathf.Max(20f, (text ?? "").Length * 8f + 12f) : Mathf.Max(0f, g.x + g.w - g.cx);
			int lines = (text ?? "").Split('\n').Length;
			float w = Opt(o, true, style != null ? style.fixedWidth : 0f, dw);
			float h = Opt(o, false, style != null ? style.fixedHeight : 0f, Mathf.Max(minH, lines * 18f + 4f));
			Rect r = new Rect(g.cx, g.cy, w, h);
			Advance(g, w, h);
			return r;
		}
		static void Advance(Group g, float w, float h)
		{
			if (g.horiz) { g.cx += w + 4f; g.extent = Mathf.Max(g.extent, h); }
			else { g.cy += h + 4f; g.extent = Mathf.Max(g.extent, w); }
		}
		static void Begin(bool horiz, GUILayoutOption[] o)
		{
			Group p = Top;
			float w = Opt(o, true, 0f, Mathf.Max(0f, p.x + p.w - p.cx)), h = Opt(o, false, 0f, Mathf.Max(0f, p.y + p.h - p.cy));
			stack.Add(new Group { x = p.cx, y = p.cy, w = w, h = h, cx = p.cx, cy = p.cy, horiz = horiz });
		}
		static void End()
		{
			if (stack.Count < 2) return;
			Group g = stack[stack.Count - 1];
			stack.RemoveAt(stack.Count - 1);
			float w = g.horiz ? g.cx - g.x : g.extent, h = g.horiz ? g.extent : g.cy - g.y;
			Advance(Top, w, h);
		}

		public static GUILayoutOption Width(float width) { return new GUILayoutOption(true, width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(false, height); }
		public static void BeginArea(Rect screenRect) { stack.Add(new Group { x = screenRect.x, y = screenRect.y, w = screenRect.width, h = screenRect.height, cx = screenRect.x, cy = screenRect.y }); }
		/// <summary>
		/// The style is ignored, so the area gets no background or padding as it would in Unity.
		/// </summary>
		public static void BeginArea(Rect screenRect, GUIStyle style) { BeginArea(screenRect); }
		public static void EndArea() { if (stack.Count > 0) stack.RemoveAt(stack.Count - 1); }
		public static void BeginHorizontal(params GUILayoutOption[] options) { Begin(true, options); }
		public static void EndHorizontal() { End(); }
		public static void BeginVertical(params GUILayoutOption[] options) { Begin(false, options); }
		public static void EndVertical() { End(); }
		public static void Space(float pixels) { Group g = Top; if (g.horiz) g.cx += pixels; else g.cy += pixels; }

		public static void Label(string text, params GUILayoutOption[] options) { GUI.Add("Label", text, Place(text, GUI.skin.label, options), true); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Add("Label", text, Place(text, style, options), true); }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.DoButton(text, Place(text, GUI.skin.button, options), true); }
		public static string TextArea(string text, params GUILayoutOption[] options) { return TextArea(text, -1, options); }
		public static string TextArea(string text, int maxLength, params GUILayoutOption[] options) { return GUI.DoField("TextArea", text, maxLength, Place(text, GUI.skin.textArea, options), true); }
		public static string PasswordField(string password, char maskChar, int maxLength, params GUILayoutOption[] options) { return GUI.DoField("Password", password, maxLength, Place("", GUI.skin.textField, options), true, maskChar); }
	}
}
