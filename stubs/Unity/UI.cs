// Stands in for the Unity engine: RectTransform, Canvas, UnityEvent, the uGUI components (UnityEngine.UI), the event-system interfaces and TextMesh Pro text.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        internal void CopyRect(RectTransform a) { anchorMin = a.anchorMin; anchorMax = a.anchorMax; pivot = a.pivot; sizeDelta = a.sizeDelta; }
        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0, 0, Screen.width, Screen.height);
        // The size follows the anchors within the parent's rect (a root canvas covers the screen).
        public Rect rect
        {
            get
            {
                var s = parent is RectTransform || go.GetComponent<Canvas>() == null ? sizeDelta + Vector2.Scale(anchorMax - anchorMin, ParentRect.size) : ParentRect.size;
                return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
            }
        }
        Vector2 AnchorReference { get { var p = ParentRect; return parent is RectTransform ? p.position + Vector2.Scale(anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot), p.size) : Vector2.zero; } }
        public Vector2 anchoredPosition { get => (Vector2)localPosition - AnchorReference; set { var r = AnchorReference; localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); } }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var s = sizeDelta; var stretch = Vector2.Scale(anchorMax - anchorMin, ParentRect.size);
            if (axis == Axis.Horizontal) s.x = size - stretch.x; else s.y = size - stretch.y;
            sizeDelta = s;
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, WorldSpace = 2 }
    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public RenderMode renderMode { get; set; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> calls = new List<Delegate>();
        public void RemoveAllListeners() => calls.Clear();
        // Listeners set in the prefab (Unity's persistent calls): a target object and a method without parameters; called first, kept by RemoveAllListeners.
        internal readonly List<(Object target, string method)> persistent = new List<(Object, string)>();
        protected void InvokePersistent() { foreach (var (t, m) in persistent.ToArray()) if (t) t.GetType().GetMethod(m, Type.EmptyTypes).Invoke(t, null); }
        internal UnityEventBase CloneFor(Func<Object, Object> map)
        {
            var e = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var (t, m) in persistent) e.persistent.Add((map(t), m));
            return e;
        }
    }
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { InvokePersistent(); foreach (UnityAction a in calls.ToArray()) a(); }
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        /// <summary>
        /// Only listeners added with AddListener run here; Unity's UnityEvent&lt;T0&gt;.Invoke also
        /// runs the persistent calls, which this class never invokes.
        /// </summary>
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
    }
    public class PointerEventData { }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public RectTransform rectTransform => (RectTransform)transform;
    }
    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        float fill = 1f;
    }
    public class RawImage : Graphic { public Texture texture { get; set; } }
    public class Text : Graphic
    {
        public virtual string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
    }

    public struct ColorBlock { public float fadeDuration; }
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = new ColorBlock { fadeDuration = 0.1f };
        /// <summary>
        /// Pointer down and up do nothing in this stub; Unity's Selectable updates its pressed
        /// state and selection on them.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }
    /// <summary>
    /// Nothing here invokes onClick on a click, unlike Unity's Button, which invokes it on a
    /// pointer click or submit; listeners run only through a direct onClick.Invoke.
    /// </summary>
    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(on); } }
    }
    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public RectTransform fillRect { get; set; }
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        float current;
        public virtual float value { get => current; set => Set(value, true); }
        protected virtual void Set(float input, bool sendCallback = true)
        {
            input = Mathf.Clamp(input, minValue, maxValue);
            if (current == input) return;
            current = input;
            if (sendCallback) onValueChanged.Invoke(input);
        }
    }
    public class ScrollRect : UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public RectTransform content { get; set; }
        Vector2 normalized;
        /// <summary>
        /// The setter only stores the value and raises onValueChanged; Unity's ScrollRect also
        /// moves content to match the new position.
        /// </summary>
        public Vector2 normalizedPosition { get => normalized; set { if (normalized == value) return; normalized = value; onValueChanged.Invoke(value); } }
        /// <summary>
        /// Both drag handlers are empty here, while Unity's begin and end dragging the content.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public virtual string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public float fontSizeMax { get; set; } = 72f;
        // No font is rendered: the width is estimated (half an em per narrow character, one em per wide one).
        public float preferredWidth => (text ?? "").Sum(c => c < 0x2E80 ? 0.5f : 1f) * fontSize;
    }
    public class TextMeshProUGUI : TMP_Text { }
}
