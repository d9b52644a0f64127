// Stand-in for TextMeshPro (namespace TMPro): text components keep their text and settings and
// estimate their preferred size from text length, font size and wrap width; the input field keeps
// its text, focus and events and takes typed text from Input.inputString while focused.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft, Top, TopRight, TopJustified,
        Left, Center, Right, Justified,
        BottomLeft, Bottom, BottomRight, BottomJustified,
        BaselineLeft, Baseline, BaselineRight,
        MidlineLeft, Midline, MidlineRight,
        CaplineLeft, Capline, CaplineRight,
    }

    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public abstract class TMP_Asset : UnityEngine.Object { }

    public class TMP_FontAsset : TMP_Asset
    {
        [SerializeField] List<TMP_FontAsset> m_FallbackFontAssetTable = new List<TMP_FontAsset>();

        public List<TMP_FontAsset> fallbackFontAssetTable { get => m_FallbackFontAssetTable; set => m_FallbackFontAssetTable = value; }
    }

    public static class TMP_Settings
    {
        static TMP_FontAsset defaultFont;

        /// <summary>The font new text falls back to; set by the host (EngineDriver.SetDefaultFontAsset).</summary>
        public static TMP_FontAsset defaultFontAsset
        {
            get => defaultFont ? defaultFont : null;
            internal set => defaultFont = value;
        }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        [SerializeField] TMP_FontAsset m_fontAsset;
        [SerializeField] float m_fontSize = 36f;
        [SerializeField] FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        [SerializeField] TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] bool m_isRichText = true;
        [SerializeField] float m_characterSpacing;
        [SerializeField] float m_lineSpacing;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public void SetText(string sourceText) => text = sourceText;
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public TextWrappingModes textWrappingMode { get => m_TextWrappingMode; set => m_TextWrappingMode = value; }
        public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }
        public bool richText { get => m_isRichText; set => m_isRichText = value; }
        /// <summary>Extra space between characters, in hundredths of the font size.</summary>
        public float characterSpacing { get => m_characterSpacing; set => m_characterSpacing = value; }
        public float lineSpacing { get => m_lineSpacing; set => m_lineSpacing = value; }

        /// <summary>Text without a font takes the default font asset when it wakes.</summary>
        protected override void Awake()
        {
            if (m_fontAsset == null) m_fontAsset = TMP_Settings.defaultFontAsset;
        }

        bool Wraps => m_TextWrappingMode == TextWrappingModes.Normal || m_TextWrappingMode == TextWrappingModes.PreserveWhitespace;

        public float preferredWidth => GetPreferredValues().x;
        public float preferredHeight => GetPreferredValues().y;

        public Vector2 GetPreferredValues() => GetPreferredValues(m_text, rectTransform.rect.width, 0f);
        public Vector2 GetPreferredValues(string text) => GetPreferredValues(text, 0f, 0f);
        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues(m_text, width, height);

        /// <summary>Size the text needs: each character about half the font size wide, lines 1.2
        /// font sizes high; with wrapping on and a positive width, lines break at that width.
        /// A height of 0 leaves the height unconstrained.</summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            var shown = m_isRichText ? TextMeasure.StripTags(text) : text ?? "";
            if ((m_fontStyle & FontStyles.UpperCase) != 0) shown = shown.ToUpperInvariant();
            float spacing = m_characterSpacing * m_fontSize / 100f;
            return TextMeasure.Measure(shown, m_fontSize, spacing, width, Wraps);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] RectTransform m_TextViewport;
        [SerializeField] TMP_Text m_TextComponent;
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] bool m_RichText = true;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] bool m_CustomCaretColor;
        [SerializeField] Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        [SerializeField] Color m_SelectionColor = new Color(168f / 255f, 206f / 255f, 1f, 192f / 255f);
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] SelectionEvent m_OnDeselect = new SelectionEvent();
        bool focused;

        public RectTransform textViewport { get => m_TextViewport; set => m_TextViewport = value; }
        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); } }
        public LineType lineType { get => m_LineType; set => m_LineType = value; }
        public ContentType contentType { get => m_ContentType; set { m_ContentType = value; UpdateLabel(); } }
        public bool multiLine => m_LineType != LineType.SingleLine;
        public bool richText { get => m_RichText; set => m_RichText = value; }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public bool customCaretColor { get => m_CustomCaretColor; set => m_CustomCaretColor = value; }
        public Color caretColor { get => m_CaretColor; set => m_CaretColor = value; }
        public Color selectionColor { get => m_SelectionColor; set => m_SelectionColor = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }
        public bool isFocused => focused;

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        /// <summary>Cuts the text to the character limit (and to one line for a single-line
        /// field), shows it in the text component and reports a change.</summary>
        void SetText(string value, bool sendCallback)
        {
            var v = value ?? "";
            if (m_LineType == LineType.SingleLine) v = v.Replace("\r", "").Replace("\n", "");
            if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
            if (v == m_Text) { UpdateLabel(); return; }
            m_Text = v;
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }

        void UpdateLabel()
        {
            if (m_TextComponent)
                m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
            if (m_Placeholder) m_Placeholder.enabled = m_Text.Length == 0;
        }

        protected override void OnEnable() => UpdateLabel();

        /// <summary>Focus ends quietly when the field is switched off.</summary>
        protected override void OnDisable() => focused = false;

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            focused = true;
        }

        /// <summary>Ends editing: the field loses focus and onEndEdit reports the text; with
        /// clearSelection the event system's selection is dropped too.</summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (focused)
            {
                focused = false;
                m_OnEndEdit.Invoke(m_Text);
            }
            var system = EventSystem.current;
            if (clearSelection && system && system.currentSelectedGameObject == gameObject && !system.alreadySelecting)
                system.SetSelectedGameObject(null);
        }

        /// <summary>A press always selects the field (whatever its navigation), which focuses it.</summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsInteractable()) return;
            var system = EventSystem.current;
            if (system && system.currentSelectedGameObject != gameObject) system.SetSelectedGameObject(gameObject, eventData);
            else ActivateInputField();
        }

        public virtual void OnPointerClick(PointerEventData eventData) { }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
            if (focused) m_OnSelect.Invoke(m_Text);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            m_OnDeselect.Invoke(m_Text);
            base.OnDeselect(eventData);
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable() && !focused) ActivateInputField();
        }

        /// <summary>While focused, typed text (Input.inputString) is added; backspace removes the
        /// last character; Return submits a single-line field (onSubmit, then editing ends);
        /// Escape ends editing.</summary>
        protected virtual void LateUpdate()
        {
            if (!focused) return;
            if (Input.GetKeyDown(KeyCode.Escape)) { DeactivateInputField(); return; }
            if (m_ReadOnly) return;
            var typed = Input.inputString ?? "";
            if (Input.GetKeyDown(KeyCode.Backspace) && typed.IndexOf('\b') < 0) typed += "\b";
            if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) && typed.IndexOf('\n') < 0 && typed.IndexOf('\r') < 0) typed += "\n";
            if (typed.Length == 0) return;
            var edited = m_Text;
            foreach (char c in typed)
            {
                if (c == '\b')
                {
                    if (edited.Length > 0) edited = edited.Substring(0, edited.Length - 1);
                }
                else if (c == '\n' || c == '\r')
                {
                    if (m_LineType == LineType.MultiLineNewline) { edited += "\n"; continue; }
                    SetText(edited, true);
                    m_OnSubmit.Invoke(m_Text);
                    DeactivateInputField();
                    return;
                }
                else if (!char.IsControl(c))
                {
                    edited += c;
                }
            }
            SetText(edited, true);
        }
    }
}
