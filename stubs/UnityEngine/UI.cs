// Stand-in for Unity's uGUI (UnityEngine.UI) and UnityEvent (UnityEngine.Events): selectables react to the driver's
// pointer events, value controls fire their events when a value is set (not the WithoutNotify setters); no layout runs.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Runtime listeners only; they are not serialized, so Instantiate does not copy them.</summary>
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();

        List<UnityAction> Listeners => listeners ??= new List<UnityAction>();
        public void AddListener(UnityAction call) { if (call != null) Listeners.Add(call); }
        public void Invoke() { foreach (var l in Listeners.ToArray()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        List<UnityAction<T0>> Listeners => listeners ??= new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { if (call != null) Listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) => Listeners.Remove(call);
        public void Invoke(T0 arg0) { foreach (var l in Listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        /// <summary>
        /// Here color starts at Color's default value rather than the white Unity uses, and
        /// raycastTarget starts false where Unity's starts true.
        /// </summary>
        public virtual Color color { get; set; }
        public virtual bool raycastTarget { get; set; }
        public RectTransform rectTransform => UiRect;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
    }

    public class RectMask2D : UIBehaviour
    {
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float fadeDuration;
    }

    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode { None = 0, Automatic = 3 }

        public Mode mode;

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        /// <summary>
        /// Unity starts colors at ColorBlock.defaultColorBlock; here it is the zeroed struct, and
        /// nothing tints the target graphic.
        /// </summary>
        public ColorBlock colors { get; set; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                // A control that stops being interactable loses the selection.
                var system = EventSystem.current;
                if (!value && system && system.currentSelectedGameObject == gameObject) system.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// Unity's version also returns false when a parent CanvasGroup blocks interaction; here
        /// only the control's own flag counts.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;

        /// <summary>A press selects the control unless its navigation is off.</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Unity invokes onClick only for a left-button click; here a click with any button
            // does.
            if (IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();

        public Graphic graphic { get; set; }
        public ToggleEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (notify) m_OnValueChanged.Invoke(value);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Unlike Unity, any button flips the toggle, not only the left one; graphic is never
            // faded with isOn, and there is no ToggleGroup.
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    /// <summary>
    /// Unity's Slider also moves its value to the pointer on press and drag; here the value changes
    /// only through code.
    /// </summary>
    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] RectTransform m_FillRect;
        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public RectTransform fillRect { get => m_FillRect; set { m_FillRect = value; UpdateVisuals(); } }
        public RectTransform handleRect { get => m_HandleRect; set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get => m_Direction; set { m_Direction = value; UpdateVisuals(); } }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); UpdateVisuals(); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); UpdateVisuals(); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); UpdateVisuals(); } }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        public float normalizedValue
        {
            get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
            set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
        }

        float Clamp(float input)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Clamp(input);
            if (m_Value == v) return;
            m_Value = v;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }

        protected override void OnEnable() => UpdateVisuals();

        bool Reversed => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
        int Axis => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;

        /// <summary>The fill spans from the start edge to the value; the handle sits at the value.</summary>
        void UpdateVisuals()
        {
            float n = normalizedValue;
            int axis = Axis;
            if (m_FillRect)
            {
                var min = Vector2.zero;
                var max = Vector2.one;
                if (Reversed) SetAxis(ref min, axis, 1f - n); else SetAxis(ref max, axis, n);
                m_FillRect.anchorMin = min;
                m_FillRect.anchorMax = max;
            }
            if (m_HandleRect)
            {
                var min = Vector2.zero;
                var max = Vector2.one;
                float at = Reversed ? 1f - n : n;
                SetAxis(ref min, axis, at);
                SetAxis(ref max, axis, at);
                m_HandleRect.anchorMin = min;
                m_HandleRect.anchorMax = max;
            }
        }

        internal static void SetAxis(ref Vector2 v, int axis, float value)
        {
            if (axis == 0) v.x = value; else v.y = value;
        }
    }

    /// <summary>
    /// As with Slider, dragging the handle does nothing here; the value moves only through code or
    /// a ScrollRect.
    /// </summary>
    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_Value;
        [SerializeField] float m_Size = 0.2f;
        [SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

        public RectTransform handleRect { get => m_HandleRect; set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get => m_Direction; set { m_Direction = value; UpdateVisuals(); } }
        public float size { get => m_Size; set { m_Size = Mathf.Clamp01(value); UpdateVisuals(); } }
        public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public float value { get => m_Value; set => Set(value, true); }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp01(input);
            if (m_Value == v) return;
            m_Value = v;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(value);
        }

        protected override void OnEnable() => UpdateVisuals();

        bool Reversed => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
        int Axis => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;

        /// <summary>The handle covers `size` of the track, placed by the value.</summary>
        void UpdateVisuals()
        {
            if (!m_HandleRect) return;
            float start = value * (1f - m_Size);
            if (Reversed) start = 1f - start - m_Size;
            var min = Vector2.zero;
            var max = Vector2.one;
            Slider.SetAxis(ref min, Axis, start);
            Slider.SetAxis(ref max, Axis, start + m_Size);
            m_HandleRect.anchorMin = min;
            m_HandleRect.anchorMax = max;
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] Scrollbar m_VerticalScrollbar;
        [SerializeField] ScrollbarVisibility m_VerticalScrollbarVisibility;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        /// <summary>
        /// Unity starts horizontal, vertical and inertia as true and scrollSensitivity at 1; here
        /// they start false and 0. None of them is read, since no drag or wheel scrolling is
        /// handled.
        /// </summary>
        public bool horizontal { get; set; }
        public bool vertical { get; set; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public bool inertia { get; set; }
        public float scrollSensitivity { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get => m_VerticalScrollbarVisibility; set => m_VerticalScrollbarVisibility = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public Scrollbar verticalScrollbar
        {
            get => m_VerticalScrollbar;
            set { Unhook(); m_VerticalScrollbar = value; Hook(); SyncScrollbars(); }
        }

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalized(0, value.x); SetNormalized(1, value.y); }
        }
        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(0, value); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(1, value); }

        bool hooked;
        void OnVerticalBar(float v) => SetNormalized(1, v);

        void Hook()
        {
            if (hooked || !isActiveAndEnabled) return;
            hooked = true;
            if (m_VerticalScrollbar) m_VerticalScrollbar.onValueChanged.AddListener(OnVerticalBar);
        }

        void Unhook()
        {
            if (!hooked) return;
            hooked = false;
            if (m_VerticalScrollbar) m_VerticalScrollbar.onValueChanged.RemoveListener(OnVerticalBar);
        }

        protected override void OnEnable() { Hook(); SyncScrollbars(); }
        protected override void OnDisable() => Unhook();

        RectTransform View => m_Viewport ? m_Viewport : UiRect;

        /// <summary>Content and view extents along an axis, in the view's own coordinates
        /// (the content is taken to sit directly in the viewport).</summary>
        void Extents(int axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize)
        {
            var view = View.rect;
            viewMin = axis == 0 ? view.xMin : view.yMin;
            viewSize = axis == 0 ? view.width : view.height;
            float aMin = axis == 0 ? m_Content.anchorMin.x : m_Content.anchorMin.y;
            float offMin = axis == 0 ? m_Content.offsetMin.x : m_Content.offsetMin.y;
            var own = m_Content.rect;
            contentSize = axis == 0 ? own.width : own.height;
            contentMin = viewMin + aMin * viewSize + offMin;
        }

        float GetNormalized(int axis)
        {
            if (!m_Content) return 0f;
            Extents(axis, out float cMin, out float cSize, out float vMin, out float vSize);
            float range = cSize - vSize;
            // Unity returns 0 or 1 whenever the content is no larger than the view; here only
            // near-equal sizes do, and smaller content gives a ratio divided by a negative range.
            if (Mathf.Abs(range) < 1e-4f) return vMin >= cMin - 1e-4f ? 1f : 0f;
            return (vMin - cMin) / range;
        }

        /// <summary>Moves the content so the view shows the given position (0 = start, 1 = end
        /// of the content; vertically 1 is the top) and reports the change.</summary>
        void SetNormalized(int axis, float value)
        {
            if (!m_Content) return;
            // Unity leaves the value unclamped here and pulls content back in its LateUpdate; here
            // only Clamped clamps, and Elastic acts like Unrestricted.
            if (m_MovementType == MovementType.Clamped) value = Mathf.Clamp01(value);
            Extents(axis, out float cMin, out float cSize, out float vMin, out float vSize);
            float target = vMin - value * (cSize - vSize);
            float shift = target - cMin;
            if (Mathf.Abs(shift) < 1e-4f) return;
            var p = m_Content.anchoredPosition;
            if (axis == 0) p.x += shift; else p.y += shift;
            m_Content.anchoredPosition = p;
            SyncScrollbars();
            // Unity reports the change from its LateUpdate after the move; here listeners hear it
            // at once, inside the setter.
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        void SyncScrollbars()
        {
            if (!m_Content) return;
            SyncBar(m_VerticalScrollbar, 1);
        }

        void SyncBar(Scrollbar bar, int axis)
        {
            if (!bar) return;
            Extents(axis, out _, out float cSize, out _, out float vSize);
            bar.size = cSize > 0f ? Mathf.Clamp01(vSize / cSize) : 1f;
            bar.SetValueWithoutNotify(GetNormalized(axis));
        }

        /// <summary>Auto-hidden scrollbars show only while the content is larger than the view.</summary>
        protected virtual void LateUpdate()
        {
            if (!m_Content) return;
            AutoHide(m_VerticalScrollbar, m_VerticalScrollbarVisibility, 1);
        }

        void AutoHide(Scrollbar bar, ScrollbarVisibility visibility, int axis)
        {
            // AutoHideAndExpandViewport is handled like AutoHide here; the viewport is never
            // resized as it is in Unity.
            if (!bar || visibility == ScrollbarVisibility.Permanent) return;
            Extents(axis, out _, out float cSize, out _, out float vSize);
            bool show = cSize > vSize + 0.01f;
            if (bar.gameObject.activeSelf != show) bar.gameObject.SetActive(show);
        }
    }

    // Layout components keep settings nobody reads back; no layout engine runs.
    public class LayoutElement : UIBehaviour
    {
        /// <summary>
        /// Unity's LayoutElement starts these at -1, meaning unset; here they start at 0.
        /// </summary>
        public float minWidth { get; set; }
        public float minHeight { get; set; }
        public float preferredWidth { get; set; }
        public float preferredHeight { get; set; }
        public float flexibleWidth { get; set; }
        public float flexibleHeight { get; set; }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        /// <summary>
        /// Unity starts padding as an empty RectOffset; here it is null until set.
        /// </summary>
        public RectOffset padding { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        /// <summary>
        /// Unity defaults both force-expand flags to true; here they start false.
        /// </summary>
        public bool childForceExpandWidth { get; set; }
        public bool childForceExpandHeight { get; set; }
        public bool childControlWidth { get; set; }
        public bool childControlHeight { get; set; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }
}
