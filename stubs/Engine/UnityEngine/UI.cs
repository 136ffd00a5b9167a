// Stand-in for UnityEngine.UI: graphics keep their colour and sprite (nothing is drawn), selectables
// react to the pointer and submit events the event system delivers, layout groups do no layout.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Color m_color = Color.white;
        public virtual Color color { get => m_color; set => m_color = value; }
        public virtual bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }
        public virtual Texture mainTexture => null;
        public Canvas canvas => GetComponentInParent<Canvas>(true);
        public RectTransform rectTransform => (RectTransform)transform;
        public int depth => transform.GetSiblingIndex();
        public virtual void SetAllDirty() { }
        public virtual void SetVerticesDirty() { }
        /// <summary>
        /// The point and camera are ignored, and the result is just raycastTarget. Unity also
        /// consults ICanvasRaycastFilter components and CanvasGroup blocksRaycasts before reporting
        /// a hit.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => raycastTarget;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        float m_fill = 1f;
        public float fillAmount { get => m_fill; set => m_fill = Mathf.Clamp01(value); }
        public override Texture mainTexture => sprite?.texture;
        public void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = sprite.rect.size; }
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public float lineSpacing { get; set; } = 1f;
        /// <summary>
        /// These sizes are a fixed estimate: half the font size per character and one line at 1.2
        /// times the font size. Unity measures the actual glyphs and wrapped lines.
        /// </summary>
        public float preferredWidth => (text?.Length ?? 0) * fontSize * 0.5f;
        public float preferredHeight => fontSize * 1.2f;
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.gray, selectedColor = Color.white, disabledColor = Color.gray, colorMultiplier = 1, fadeDuration = 0.1f };
    }

    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        bool m_interactable = true;
        public bool interactable
        {
            get => m_interactable;
            set { m_interactable = value; OnInteractableChanged(); }
        }
        /// <summary>
        /// The transition and colors are only stored, so the target graphic's colour never follows
        /// the pointer or the selection, unlike Unity's colour-tint transition.
        /// </summary>
        public Transition transition { get; set; } = Transition.ColorTint;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        public bool isPointerInside { get; private set; }
        public bool isPointerDown { get; private set; }
        public bool hasSelection { get; private set; }

        protected virtual void OnInteractableChanged() { }

        /// <summary>Interactable, and no CanvasGroup above it turns interaction off.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_interactable) return false;
            foreach (CanvasGroup g in GetComponentsInParent<CanvasGroup>(true))
            {
                if (g.enabled && !g.interactable) return false;
                if (g.ignoreParentGroups) break;
            }
            return true;
        }

        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
        public virtual void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => isPointerInside = false;
        /// <summary>
        /// Any mouse button sets the pressed state here, and nothing gets selected. Unity reacts
        /// only to the left button and also selects the object through the event system.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { if (IsInteractable()) isPointerDown = true; }
        public virtual void OnPointerUp(PointerEventData eventData) => isPointerDown = false;
        public virtual void OnSelect(BaseEventData eventData) => hasSelection = true;
        public virtual void OnDeselect(BaseEventData eventData) => hasSelection = false;
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        bool m_isOn;
        ToggleGroup m_group;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public Graphic graphic { get; set; }
        public ToggleGroup group
        {
            get => m_group;
            set { m_group?.Unregister(this); m_group = value; m_group?.Register(this); if (m_isOn) m_group?.NotifyToggleOn(this); }
        }
        public bool isOn { get => m_isOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool notify)
        {
            if (m_isOn == value) return;
            if (!value && m_group != null && !m_group.allowSwitchOff && m_group.ActiveToggles().All(t => t == this) && m_group.IsRegistered(this)) return;
            m_isOn = value;
            if (value) m_group?.NotifyToggleOn(this, notify);
            if (graphic != null) graphic.enabled = value;
            if (notify) onValueChanged.Invoke(m_isOn);
        }

        void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> m_toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }
        internal void Register(Toggle t) { if (!m_toggles.Contains(t)) m_toggles.Add(t); }
        internal void Unregister(Toggle t) => m_toggles.Remove(t);
        internal bool IsRegistered(Toggle t) => m_toggles.Contains(t);
        public void NotifyToggleOn(Toggle t, bool sendCallback = true)
        {
            foreach (Toggle o in m_toggles.ToList())
                if (o != t) { if (sendCallback) o.isOn = false; else o.SetIsOnWithoutNotify(false); }
        }
        public IEnumerable<Toggle> ActiveToggles() => m_toggles.Where(t => t.isOn);
    }

    public class Slider : Selectable, IDragHandler
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        float m_value;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        /// <summary>
        /// Changing minValue or maxValue does not clamp the current value again, while Unity
        /// re-applies the value whenever either bound changes.
        /// </summary>
        public float minValue { get; set; } = 0f;
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }
        public Direction direction { get; set; }
        public float value { get => m_value; set => Set(value, true); }
        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0 : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }
        public void SetValueWithoutNotify(float v) => Set(v, false);

        void Set(float v, bool notify)
        {
            v = Mathf.Clamp(v, minValue, maxValue);
            if (wholeNumbers) v = Mathf.Round(v);
            if (m_value == v) return;
            m_value = v;
            if (notify) onValueChanged.Invoke(v);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsInteractable()) return;
            Vector2 size = ((RectTransform)transform).sizeDelta;
            // Only the horizontal pointer movement is used, measured against sizeDelta.x, and
            // direction is ignored. Unity maps the pointer position onto the handle area along the
            // chosen direction.
            if (size.x > 0) normalizedValue += eventData.delta.x / size.x;
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        float m_value;
        public float value { get => m_value; set { value = Mathf.Clamp01(value); if (m_value == value) return; m_value = value; onValueChanged.Invoke(value); } }
        public float size { get; set; } = 0.2f;
    }

    public class ScrollRect : UIBehaviour, IDragHandler, IScrollHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        Vector2 m_normalized = new Vector2(0, 1);
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public Scrollbar verticalScrollbar { get; set; }
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        /// <summary>
        /// The normalized position is only a stored value and the content never moves. Unity
        /// derives it from the content's position inside the viewport.
        /// </summary>
        public Vector2 normalizedPosition { get => m_normalized; set { if (m_normalized == value) return; m_normalized = value; onValueChanged.Invoke(value); } }
        public float verticalNormalizedPosition { get => m_normalized.y; set => normalizedPosition = new Vector2(m_normalized.x, Mathf.Clamp01(value)); }
        public virtual void OnDrag(PointerEventData eventData)
        {
            float h = content != null ? Math.Max(1f, content.sizeDelta.y) : 1f;
            if (vertical) verticalNormalizedPosition -= eventData.delta.y / h;
        }
        public virtual void OnScroll(PointerEventData eventData)
        {
            if (vertical) verticalNormalizedPosition += eventData.scrollDelta.y * 0.1f;
        }
    }

    /// <summary>Hits the active graphics under its canvas whose screen rect holds the point, topmost first.</summary>
    public class GraphicRaycaster : BaseRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas canvas = GetComponent<Canvas>();
            Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? (canvas.worldCamera ?? Camera.main) : null;
            var corners = new Vector3[4];
            var hits = new List<(Graphic g, int order)>();
            int order = 0;
            // Hits are ordered by their index in a depth-first walk of the children, not by canvas
            // draw depth. Graphic.Raycast is never called, unlike Unity's raycaster.
            foreach (Graphic g in transform.GetComponentsInChildren<Graphic>())
            {
                order++;
                if (!g.isActiveAndEnabled || !g.raycastTarget) continue;
                g.rectTransform.GetWorldCorners(corners);
                Vector2 a = cam != null ? (Vector2)cam.WorldToScreenPoint(corners[0]) : (Vector2)corners[0];
                Vector2 b = cam != null ? (Vector2)cam.WorldToScreenPoint(corners[2]) : (Vector2)corners[2];
                Vector2 p = eventData.position;
                if (p.x >= Math.Min(a.x, b.x) && p.x <= Math.Max(a.x, b.x) && p.y >= Math.Min(a.y, b.y) && p.y <= Math.Max(a.y, b.y))
                    hits.Add((g, order));
            }
            foreach (var h in hits.OrderByDescending(x => x.order))
                resultAppendList.Add(new RaycastResult { gameObject = h.g.gameObject, module = this, depth = h.order, screenPosition = eventData.position, sortingOrder = canvas?.sortingOrder ?? 0 });
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        [Serializable] public class OptionData { public string text; public Sprite image; public OptionData() { } public OptionData(string text) { this.text = text; } }
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        int m_value;
        /// <summary>
        /// The value is not clamped to the option count and no caption is updated
        /// (RefreshShownValue is empty). Unity clamps it to the last option and refreshes the shown
        /// text.
        /// </summary>
        public int value { get => m_value; set { if (m_value == value) return; m_value = value; onValueChanged.Invoke(value); } }
        public void ClearOptions() { options.Clear(); m_value = 0; }
        public void AddOptions(List<string> o) => options.AddRange(o.Select(s => new OptionData(s)));
        public void RefreshShownValue() { }
    }
}

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }
}
