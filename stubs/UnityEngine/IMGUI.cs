// Stand-in for Unity's immediate-mode GUI (GUI, GUIStyle, GUISkin, GUIContent, Event, Font, RectOffset): GUI.Label
// and GUI.DrawTexture record what each OnGUI phase drew (EngineDriver.GuiDraws); sizes are estimated from text length.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor { UpperCenter = 1, MiddleCenter = 4 }

    /// <summary>Every OnGUI phase here is a repaint.</summary>
    public enum EventType { Repaint = 7 }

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

        public int horizontal => m_Left + m_Right;
        public int vertical => m_Top + m_Bottom;
    }

    public class GUIContent
    {
        public string text;

        public GUIContent(string text) { this.text = text ?? ""; }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;
        public TextAnchor alignment;
        public bool richText = true;
        public bool wordWrap;
        public RectOffset padding = new RectOffset();
        public GUIStyleState normal = new GUIStyleState();

        /// <summary>Size used when fontSize is 0 (the skin font's own size).</summary>
        internal const int DefaultFontSize = 13;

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
    }

    public sealed class GUISkin : Object
    {
        public Font font;
        public GUIStyle label = new GUIStyle { normal = new GUIStyleState { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) } };
    }

    public sealed class Event
    {
        public EventType type;

        public static Event current { get; set; }
    }

    public static class GUI
    {
        static GUISkin defaultSkin;
        internal static readonly List<GuiDraw> Draws = new List<GuiDraw>();

        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;

        /// <summary>The built-in skin, remade after a scene reset.</summary>
        public static GUISkin skin => defaultSkin ? defaultSkin : defaultSkin = new GUISkin { name = "DefaultSkin", font = new Font("Arial") };

        /// <summary>Start of an OnGUI phase: forget the last frame's draws, start from untinted colours.</summary>
        internal static void BeginFrame()
        {
            Draws.Clear();
            color = contentColor = backgroundColor = Color.white;
            Event.current = new Event { type = EventType.Repaint };
        }

        public static void Label(Rect position, string text, GUIStyle style) => Label(position, new GUIContent(text), style);
        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            var textColor = (style ?? skin.label).normal.textColor;
            Draws.Add(new GuiDraw("Label", position, content?.text ?? "", textColor * contentColor * color));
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
