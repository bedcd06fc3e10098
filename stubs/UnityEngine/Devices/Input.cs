// Stand-in for the Unity engine: Input and KeyCode, fed by the host (Host.PressKey, MoveMouse, ...).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadEnter = 271,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		CapsLock = 301, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
		static List<KeyValuePair<KeyCode, bool>> queued = new List<KeyValuePair<KeyCode, bool>>(), later = new List<KeyValuePair<KeyCode, bool>>();
		static Vector3 mouse, mouseQueued, mouseDelta;
		static bool mouseMoved;
		internal static readonly List<KeyCode> downOrder = new List<KeyCode>();

		internal static void Queue(KeyCode k, bool isDown, bool releaseAfter)
		{
			queued.Add(new KeyValuePair<KeyCode, bool>(k, isDown));
			if (releaseAfter) later.Add(new KeyValuePair<KeyCode, bool>(k, false));
		}
		internal static void QueueMouse(float x, float y) { mouseQueued = new Vector3(x, y, 0f); mouseMoved = true; }

		internal static void BeginFrame()
		{
			down.Clear(); downOrder.Clear(); mouseDelta = Vector3.zero;
			var now = queued; queued = new List<KeyValuePair<KeyCode, bool>>();
			var rel = new List<KeyValuePair<KeyCode, bool>>();
			foreach (var e in now)
			{
				if (e.Value) { if (held.Add(e.Key)) { down.Add(e.Key); downOrder.Add(e.Key); } }
				else held.Remove(e.Key);
			}
			foreach (var e in later) if (down.Contains(e.Key)) rel.Add(e); else queued.Add(e);
			later = new List<KeyValuePair<KeyCode, bool>>();
			queued.AddRange(rel);
			if (mouseMoved) { mouseDelta = mouseQueued - mouse; mouse = mouseQueued; mouseMoved = false; }
		}
		internal static void EndFrame() { down.Clear(); downOrder.Clear(); mouseDelta = Vector3.zero; }
		internal static void Reset()
		{
			held.Clear(); down.Clear(); downOrder.Clear(); queued.Clear(); later.Clear();
			mouse = mouseQueued = mouseDelta = Vector3.zero; mouseMoved = false;
		}

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
		public static Vector3 mousePosition { get { return mouse; } }
		public static bool anyKey { get { return held.Count > 0; } }

		public static float GetAxisRaw(string axisName)
		{
			switch (axisName)
			{
				case "Horizontal": return Pair(KeyCode.RightArrow, KeyCode.D) - Pair(KeyCode.LeftArrow, KeyCode.A);
				case "Vertical": return Pair(KeyCode.UpArrow, KeyCode.W) - Pair(KeyCode.DownArrow, KeyCode.S);
				case "Mouse X": return mouseDelta.x * 0.1f;
				case "Mouse Y": return mouseDelta.y * 0.1f;
				// An axis name not listed here gives 0 in this stub, whereas Unity throws an
				// ArgumentException for an axis that is not set up in its Input Manager.
				default: return 0f;
			}
		}
		static float Pair(KeyCode a, KeyCode b) { return held.Contains(a) || held.Contains(b) ? 1f : 0f; }
	}
}
