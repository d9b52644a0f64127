// Stand-in for TextMeshPro (namespace TMPro): text components keep their text and estimate their preferred size
// from text length, font size and wrap width; the input field keeps its text, focus and events.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Left, Center, MidlineLeft, MidlineRight }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1 }

    public abstract class TMP_Asset : UnityEngine.Object { }

    public class TMP_FontAsset : TMP_Asset
    {
        [SerializeField] List<TMP_FontAsset> m_FallbackFontAssetTable = new List<TMP_FontAsset>();

        public List<TMP_FontAsset> fallbackFontAssetTable { get => m_FallbackFontAssetTable; set => m_FallbackFontAssetTable = value; }
    }

    public static class TMP_Settings
    {
        static TMP_FontAsset defaultFont;

        /// <summary>Set by the host (EngineDriver.SetDefaultFontAsset).</summary>
        public static TMP_FontAsset defaultFontAsset
        {
            get => defaultFont ? defaultFont : null;
            internal set => defaultFont = value;
        }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        [SerializeField] float m_fontSize = 36f;
        [SerializeField] TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        [SerializeField] bool m_isRichText = true;
        [SerializeField] float m_characterSpacing;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get => m_TextWrappingMode; set => m_TextWrappingMode = value; }
        public TextOverflowModes overflowMode { get; set; }
        public bool richText { get => m_isRichText; set => m_isRichText = value; }
        /// <summary>Extra space between characters, in hundredths of the font size.</summary>
        public float characterSpacing { get => m_characterSpacing; set => m_characterSpacing = value; }

        bool Wraps => m_TextWrappingMode == TextWrappingModes.Normal || m_TextWrappingMode == TextWrappingModes.PreserveWhitespace;

        /// <summary>Each character about half the font size wide, lines 1.2 font sizes high; with wrapping on
        /// and a positive width, lines break at that width. The height is not constrained.</summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            var shown = m_isRichText ? TextMeasure.StripTags(text) : text ?? "";
            // TMP measures real glyph metrics from the font asset; this estimate never reads font,
            // so sizes only roughly match.
            return TextMeasure.Measure(shown, m_fontSize, m_characterSpacing * m_fontSize / 100f, width, Wraps);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>A single-line field.</summary>
    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        public enum LineType { SingleLine }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] TMP_Text m_TextComponent;
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        bool focused;

        public RectTransform textViewport { get; set; }
        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); } }
        public LineType lineType { get; set; }
        public bool richText { get; set; }
        public bool customCaretColor { get; set; }
        public Color caretColor { get; set; }
        public Color selectionColor { get; set; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public bool isFocused => focused;

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        /// <summary>Cuts the text to one line and the character limit, shows it and reports a change.</summary>
        void SetText(string value, bool sendCallback)
        {
            var v = (value ?? "").Replace("\r", "").Replace("\n", "");
            if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
            if (v == m_Text) { UpdateLabel(); return; }
            m_Text = v;
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }

        void UpdateLabel()
        {
            if (m_TextComponent) m_TextComponent.text = m_Text;
            if (m_Placeholder) m_Placeholder.enabled = m_Text.Length == 0;
        }

        protected override void OnEnable() => UpdateLabel();

        protected override void OnDisable() => focused = false;

        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable()) focused = true;
        }

        /// <summary>With clearSelection the event system's selection is dropped too.</summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            // TMP also fires onEndEdit when editing ends; this stub has no such event.
            focused = false;
            var system = EventSystem.current;
            if (clearSelection && system && system.currentSelectedGameObject == gameObject && !system.alreadySelecting)
                system.SetSelectedGameObject(null);
        }

        /// <summary>A press always selects the field (whatever its navigation), which focuses it.</summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!IsInteractable()) return;
            var system = EventSystem.current;
            if (system && system.currentSelectedGameObject != gameObject) system.SetSelectedGameObject(gameObject, eventData);
            else ActivateInputField();
        }

        public virtual void OnPointerClick(PointerEventData eventData) { }

        public override void OnSelect(BaseEventData eventData) => ActivateInputField();

        public override void OnDeselect(BaseEventData eventData) => DeactivateInputField();

        /// <summary>While focused, backspace removes the last character, Return submits (onSubmit, then
        /// editing ends) and Escape ends editing.</summary>
        protected virtual void LateUpdate()
        {
            // Unlike TMP, typed characters are never inserted. The text changes only through text,
            // SetTextWithoutNotify and backspace.
            if (!focused) return;
            // By default TMP restores, on Escape, the text held when editing began; here any edits
            // made while focused are kept.
            if (Input.GetKeyDown(KeyCode.Escape)) { DeactivateInputField(); return; }
            bool back = Input.GetKeyDown(KeyCode.Backspace);
            var edited = back && m_Text.Length > 0 ? m_Text.Substring(0, m_Text.Length - 1) : m_Text;
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                SetText(edited, true);
                m_OnSubmit.Invoke(m_Text);
                DeactivateInputField();
            }
            else if (back) SetText(edited, true);
        }
    }
}
