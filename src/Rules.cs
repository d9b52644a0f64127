using System;
using System.Text;
using UnityEngine;

namespace ValheimAdminMenu
{
    /// <summary>
    /// Checks for values a user or a saved file can get wrong.
    /// </summary>
    internal static class Rules
    {
        internal const float MaxHorizontal = 20000f;
        internal const float MaxVertical = 10000f;

        internal static bool Finite(float value)
        {
            return float.IsFinite(value);
        }

        /// <summary>
        /// Tabs and line breaks become spaces and other control characters are dropped; the result
        /// is trimmed and cut to maxLen characters (never through a surrogate pair). Null gives "".
        /// </summary>
        internal static string Text(string value, int maxLen)
        {
            if (string.IsNullOrEmpty(value) || maxLen <= 0) return "";
            var sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (!char.IsControl(c)) sb.Append(c);
                else if (c == '\t' || c == '\n' || c == '\r') sb.Append(' ');
            }
            string text = sb.ToString().Trim();
            if (text.Length <= maxLen) return text;
            int cut = char.IsHighSurrogate(text[maxLen - 1]) ? maxLen - 1 : maxLen;
            return text.Substring(0, cut).TrimEnd();
        }

        /// <summary>
        /// A key that can be bound: a defined keyboard key other than None and Escape. Mouse and
        /// joystick buttons are refused, so a click or a pad press never fires a feature.
        /// </summary>
        internal static bool ValidHotkey(KeyCode key)
        {
            if (key == KeyCode.None || key == KeyCode.Escape || !Enum.IsDefined(typeof(KeyCode), key)) return false;
            string name = key.ToString();
            return !name.StartsWith("Mouse", StringComparison.Ordinal)
                && !name.StartsWith("Joystick", StringComparison.Ordinal);
        }

        internal static bool ValidPosition(Vector3 position)
        {
            return Finite(position.x) && Finite(position.y) && Finite(position.z)
                && Math.Abs(position.x) <= MaxHorizontal && Math.Abs(position.z) <= MaxHorizontal
                && Math.Abs(position.y) <= MaxVertical;
        }
    }
}
