// Stand-in for Unity's immediate-mode GUI (GUI, GUIStyle, GUISkin, GUIContent, Event, Font,
// RectOffset): GUI.Label, GUI.Box and GUI.DrawTexture record what each OnGUI phase drew
// (EngineDriver.GuiDraws); sizes are estimated from text length and font size.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
        Repaint = 7, Layout = 8, DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12,
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    [Serializable]
    public class RectOffset
    {
        [SerializeField] int m_Left, m_Right, m_Top, m_Bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom)
        {
            m_Left = left;
            m_Right = right;
            m_Top = top;
            m_Bottom = bottom;
        }

        public int left { get => m_Left; set => m_Left = value; }
        public int right { get => m_Right; set => m_Right = value; }
        public int top { get => m_Top; set => m_Top = value; }
        public int bottom { get => m_Bottom; set => m_Bottom = value; }
        public int horizontal => m_Left + m_Right;
        public int vertical => m_Top + m_Bottom;
        public override string ToString() => "RectOffset (l:" + m_Left + " r:" + m_Right + " t:" + m_Top + " b:" + m_Bottom + ")";
    }

    public class GUIContent
    {
        public string text;
        public Texture image;
        public string tooltip;

        public GUIContent() : this("") { }
        public GUIContent(string text) { this.text = text ?? ""; tooltip = ""; }
        public GUIContent(string text, Texture image) : this(text) { this.image = image; }
        public GUIContent(Texture image) : this("") { this.image = image; }
        public static GUIContent none => new GUIContent("");
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public string name = "";
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool richText = true;
        public bool wordWrap;
        public RectOffset padding = new RectOffset();
        public RectOffset margin = new RectOffset();
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();

        /// <summary>Size used when fontSize is 0 (the skin font's own size).</summary>
        internal const int DefaultFontSize = 13;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            richText = other.richText;
            wordWrap = other.wordWrap;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            hover = new GUIStyleState { textColor = other.hover.textColor, background = other.hover.background };
            active = new GUIStyleState { textColor = other.active.textColor, background = other.active.background };
        }

        public static GUIStyle none => new GUIStyle();

        int Size => fontSize > 0 ? fontSize : DefaultFontSize;
        public float lineHeight => TextMeasure.LineHeight(Size);

        /// <summary>Unwrapped size of the content: the longest line by the line count, plus padding.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            var text = content?.text ?? "";
            var size = TextMeasure.Measure(richText ? TextMeasure.StripTags(text) : text, Size, 0f, 0f, false);
            float height = Mathf.Max(size.y, lineHeight);
            return new Vector2(size.x + padding.horizontal, height + padding.vertical);
        }

        /// <summary>Height of the content laid out in the given width (wrapped when wordWrap).</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            var text = content?.text ?? "";
            var size = TextMeasure.Measure(richText ? TextMeasure.StripTags(text) : text, Size, 0f, width - padding.horizontal, wordWrap);
            return Mathf.Max(size.y, lineHeight) + padding.vertical;
        }
    }

    public sealed class GUISkin : Object
    {
        public Font font;
        public GUIStyle label = new GUIStyle { name = "label", normal = new GUIStyleState { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) }, wordWrap = true };
        public GUIStyle box = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter, padding = new RectOffset(4, 4, 4, 4), normal = new GUIStyleState { textColor = new Color(0.8f, 0.8f, 0.8f, 1f) } };
        public GUIStyle button = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter, padding = new RectOffset(6, 6, 3, 3), normal = new GUIStyleState { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) } };
    }

    public sealed class Event
    {
        public EventType type;
        public Vector2 mousePosition;
        public KeyCode keyCode;
        public char character;

        public static Event current { get; set; }
        public void Use() => type = EventType.Used;
    }

    public static class GUI
    {
        static GUISkin defaultSkin;
        static GUISkin skinOverride;
        internal static readonly List<GuiDraw> Draws = new List<GuiDraw>();

        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;

        /// <summary>The built-in skin unless one was assigned; remade after a scene reset.</summary>
        public static GUISkin skin
        {
            get
            {
                if (skinOverride) return skinOverride;
                if (!defaultSkin)
                {
                    defaultSkin = new GUISkin { name = "DefaultSkin", font = new Font("Arial") };
                }
                return defaultSkin;
            }
            set => skinOverride = value;
        }

        /// <summary>Start of an OnGUI phase: forget the last frame's draws, start from untinted
        /// colours; the event is a repaint.</summary>
        internal static void BeginFrame()
        {
            Draws.Clear();
            color = contentColor = backgroundColor = Color.white;
            Event.current = new Event { type = EventType.Repaint, mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) };
        }

        public static void Label(Rect position, string text) => Label(position, new GUIContent(text), skin.label);
        public static void Label(Rect position, string text, GUIStyle style) => Label(position, new GUIContent(text), style);
        public static void Label(Rect position, GUIContent content) => Label(position, content, skin.label);
        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            var textColor = (style ?? skin.label).normal.textColor;
            Draws.Add(new GuiDraw("Label", position, content?.text ?? "", textColor * contentColor * color));
        }

        public static void Box(Rect position, string text) => Box(position, new GUIContent(text), skin.box);
        public static void Box(Rect position, string text, GUIStyle style) => Box(position, new GUIContent(text), style);
        public static void Box(Rect position, GUIContent content) => Box(position, content, skin.box);
        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
            Draws.Add(new GuiDraw("Box", position, content?.text ?? "", backgroundColor * color));
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            Draws.Add(new GuiDraw("Texture", position, image.name, color));
        }
    }

    /// <summary>Plain text metrics shared by IMGUI and the TMP stand-in: each character is about
    /// half the font size wide, each line 1.2 font sizes high.</summary>
    internal static class TextMeasure
    {
        static readonly Regex Tags = new Regex("<[^<>]*>", RegexOptions.Compiled);

        internal static float CharWidth(float fontSize) => fontSize * 0.5f;
        internal static float LineHeight(float fontSize) => fontSize * 1.2f;
        internal static string StripTags(string text) => Tags.Replace(text ?? "", "");

        /// <summary>Width of the widest line and height of all lines. When wrap is set and
        /// maxWidth is positive, lines break between words (or inside a word too long for a line).
        /// spacing is extra space per character, in font units.</summary>
        internal static Vector2 Measure(string text, float fontSize, float spacing, float maxWidth, bool wrap)
        {
            text ??= "";
            if (text.Length == 0) return Vector2.zero;
            float cw = Mathf.Max(0f, CharWidth(fontSize) + spacing);
            int maxChars = wrap && maxWidth > 0f && cw > 0f ? Math.Max(1, (int)Math.Floor(maxWidth / cw + 1e-4f)) : int.MaxValue;
            int lines = 0, widest = 0;
            foreach (var paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                foreach (var length in BreakLines(paragraph, maxChars))
                {
                    lines++;
                    if (length > widest) widest = length;
                }
            }
            return new Vector2(widest * cw, lines * LineHeight(fontSize));
        }

        static IEnumerable<int> BreakLines(string paragraph, int maxChars)
        {
            if (paragraph.Length <= maxChars) { yield return paragraph.Length; yield break; }
            int line = 0;
            foreach (var word in paragraph.Split(' '))
            {
                int w = word.Length;
                int needed = line == 0 ? w : line + 1 + w;
                if (needed <= maxChars) { line = needed; continue; }
                if (line > 0) { yield return line; line = 0; }
                while (w > maxChars) { yield return maxChars; w -= maxChars; }
                line = w;
            }
            yield return line;
        }
    }
}
