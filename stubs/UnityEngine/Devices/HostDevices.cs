// Stand-in for the Unity engine: the device half of the host API (keys, mouse, clicks, typing, printing the screen) and the hooks the player loop calls.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
	internal static class Devices
	{
		internal static void Install()
		{
			DeviceHooks.BeginFrame = Input.BeginFrame;
			DeviceHooks.EndFrame = Input.EndFrame;
			DeviceHooks.GuiBegin = GUI.BeginFrame;
			DeviceHooks.GuiEnd = GUI.EndFrame;
			DeviceHooks.Reset = () => { Input.Reset(); GUI.Reset(); InputField.focused = null; };
		}
	}

	public static partial class Host
	{
		public static void PressKey(KeyCode k) { Input.Queue(k, true, true); }
		public static void HoldKey(KeyCode k) { Input.Queue(k, true, false); }
		public static void ReleaseKey(KeyCode k) { Input.Queue(k, false, false); }
		public static void MoveMouse(float x, float y) { Input.QueueMouse(x, y); }
		public static void MouseButton(int button, bool down) { Input.Queue(KeyCode.Mouse0 + button, down, false); }
		public static void PressReturn() { Input.Queue(KeyCode.Return, true, true); GUI.returnQueued = true; }

		public static bool Click(string labelOrName)
		{
			foreach (var it in GUI.lastItems)
				if (it.kind == "Button" && it.text == labelOrName) { QueueClick(it); return true; }
			foreach (var b in Object.FindObjectsOfType<Button>())
			{
				if (!b.isActiveAndEnabled || !b.interactable) continue;
				if (b.gameObject.name != labelOrName && ButtonLabel(b) != labelOrName) continue;
				b.onClick.Invoke();
				return true;
			}
			return false;
		}

		public static bool ClickAt(float x, float y)
		{
			GuiItem hit = null;
			foreach (var it in GUI.lastItems)
				if (it.kind == "Button" && x >= it.rect.x && y >= it.rect.y && x < it.rect.x + it.rect.width && y < it.rect.y + it.rect.height
					&& (hit == null || hit.layout || !it.layout)) hit = it;
			if (hit == null) return false;
			if (hit.layout) QueueClick(hit);
			else GUI.pendingPoints.Add(new Vector2(x, y));
			return true;
		}

		static void QueueClick(GuiItem item)
		{
			int n = 0;
			foreach (var it in GUI.lastItems)
			{
				if (it == item) break;
				if (it.kind == "Button" && it.text == item.text) n++;
			}
			GUI.pendingClicks.Add(new KeyValuePair<string, int>(item.text, n));
		}

		public static void Focus(string inputFieldName)
		{
			foreach (var f in Object.FindObjectsOfType<InputField>())
				if (f.gameObject.name == inputFieldName) { InputField.focused = f; return; }
			throw new ArgumentException("no active InputField named " + inputFieldName);
		}

		public static void Type(string text)
		{
			var f = InputField.focused;
			if (f != null && f.isActiveAndEnabled) f.text = text;
			else if (GUI.lastTypedLabel != null) GUI.pendingTyped[GUI.lastTypedLabel] = text;
		}

		public static void TypeField(string label, string text)
		{
			GUI.lastTypedLabel = label;
			GUI.pendingTyped[label] = text;
		}

		public static string ScreenText()
		{
			var sb = new StringBuilder();
			foreach (var it in GUI.lastItems)
				if (!string.IsNullOrEmpty(it.text) || it.kind != "Label") sb.AppendLine(it.ToString());
			var inButtons = new HashSet<Text>();
			foreach (var b in Object.FindObjectsOfType<Button>())
				foreach (var t in b.GetComponentsInChildren<Text>()) inButtons.Add(t);
			foreach (var u in Object.FindObjectsOfType<EventSystems.UIBehaviour>())
			{
				if (!u.isActiveAndEnabled) continue;
				var b = u as Button; var t = u as Text; var f = u as InputField;
				if (b != null) sb.AppendLine("[Button] " + b.gameObject.name + ": " + AllTexts(b) + (b.interactable ? "" : " (disabled)"));
				else if (f != null) sb.AppendLine("[InputField] " + f.gameObject.name + ": " + OneLine(f.text));
				else if (t != null && !inButtons.Contains(t) && !string.IsNullOrEmpty(t.text)) sb.AppendLine(t.gameObject.name + ": " + OneLine(t.text));
			}
			foreach (var m in Object.FindObjectsOfType<TextMesh>())
				if (!string.IsNullOrEmpty(m.text)) sb.AppendLine(m.gameObject.name + ": " + OneLine(m.text));
			return sb.ToString();
		}

		static string OneLine(string s) { return (s ?? "").Trim().Replace("\r", "").Replace("\n", " / "); }

		static string AllTexts(Button b)
		{
			var l = new List<string>();
			foreach (var t in b.GetComponentsInChildren<Text>())
				if (t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text)) l.Add(OneLine(t.text));
			return string.Join(" | ", l);
		}

		static string ButtonLabel(Button b)
		{
			foreach (var t in b.GetComponentsInChildren<Text>())
				if (t.isActiveAndEnabled) return t.text;
			return "";
		}
	}
}
