// Stand-in for the Unity engine: uGUI (UnityEngine.UI), UnityEvent and the event-system interfaces. Nothing is drawn; the host clicks Buttons and types into InputFields.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public abstract class UnityEventBase
	{
		internal readonly List<UnityAction> calls = new List<UnityAction>();
		public void RemoveAllListeners() { calls.Clear(); }
	}

	public class UnityEvent : UnityEventBase
	{
		public UnityEvent() { }
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void Invoke() { foreach (var c in calls.ToArray()) c(); }
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public class BaseEventData { }
	public class PointerEventData : BaseEventData { }
	public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public class Canvas : Behaviour
	{
		/// <summary>
		/// Does nothing in this stub, whereas Unity's call rebuilds every canvas layout at once.
		/// </summary>
		public static void ForceUpdateCanvases() { }
	}

	public class Graphic : UIBehaviour
	{
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
		/// <summary>
		/// Selecting a plain Selectable does nothing here, whereas Unity makes it the EventSystem's
		/// current selection.
		/// </summary>
		public virtual void Select() { }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class InputField : Selectable
	{
		internal static InputField focused;
		public string text { get; set; } = "";
		public bool isFocused { get { return focused == this && isActiveAndEnabled; } }
		public void ActivateInputField() { focused = this; }
		public override void Select() { focused = this; }
	}

	public class ScrollRect : UIBehaviour
	{
		public float verticalNormalizedPosition { get; set; }
	}
}
