using System;
using System.Collections.Generic;
using System.Linq;

namespace ValheimAdminMenu
{
    /// <summary>
    /// The menu languages. "auto" follows the game's language; the others are locale codes.
    /// </summary>
    internal static class LocaleCodes
    {
        internal const string Auto = "auto";
        internal const string English = "en";

        private static readonly string[] preferences = { Auto, English, "de", "zh-CN", "zh-TW", "ja" };

        private static readonly Dictionary<string, string> fromValheim = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "English", English },
            { "German", "de" },
            { "Chinese", "zh-CN" },
            { "Chinese_Trad", "zh-TW" },
            { "Japanese", "ja" }
        };

        private static readonly Dictionary<string, string> displayNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { Auto, "Auto" },
            { English, "English" },
            { "de", "Deutsch" },
            { "zh-CN", "简体中文" },
            { "zh-TW", "繁體中文" },
            { "ja", "日本語" }
        };

        private static readonly string[] cyrillic = { "ru", "uk", "be", "bg", "sr", "mk", "kk" };

        internal static IEnumerable<string> Preferences => preferences;

        /// <summary>
        /// Matches a stored preference case-insensitively ("zh_cn" gives "zh-CN"); blank or unknown
        /// values give "auto".
        /// </summary>
        internal static string NormalizePreference(string code)
        {
            if (string.IsNullOrWhiteSpace(code)) return Auto;
            string wanted = code.Trim().Replace('_', '-');
            return preferences.FirstOrDefault(p => string.Equals(p, wanted, StringComparison.OrdinalIgnoreCase)) ?? Auto;
        }

        /// <summary>
        /// The locale code for a language name as the game reports it; languages the menu has no
        /// code for fall back to English.
        /// </summary>
        internal static string FromValheim(string valheimLanguage)
        {
            if (string.IsNullOrWhiteSpace(valheimLanguage)) return English;
            return fromValheim.TryGetValue(valheimLanguage.Trim(), out string code) ? code : English;
        }

        /// <summary>
        /// "Auto (Deutsch)" for the automatic choice, naming the game's language when the menu falls
        /// back to English for it; otherwise the language's own name.
        /// </summary>
        internal static string SettingsLabel(string stored, string effective, string valheimLanguage)
        {
            if (NormalizePreference(stored) != Auto) return DisplayName(NormalizePreference(stored));
            string label = DisplayName(Auto) + " (" + DisplayName(effective);
            bool unsupported = !string.IsNullOrWhiteSpace(valheimLanguage) && !fromValheim.ContainsKey(valheimLanguage.Trim());
            if (unsupported) label += ", game: " + valheimLanguage.Trim();
            return label + ")";
        }

        internal static string DisplayName(string code)
        {
            if (string.IsNullOrEmpty(code)) return DisplayName(Auto);
            return displayNames.TryGetValue(code, out string name) ? name : code;
        }

        internal static bool UsesCyrillic(string code)
        {
            if (string.IsNullOrEmpty(code)) return false;
            string language = code.Split('-', '_')[0];
            return cyrillic.Contains(language, StringComparer.OrdinalIgnoreCase);
        }
    }
}
