using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ValheimAdminMenu
{
    /// <summary>
    /// Menu texts by key. English ships inside the assembly; other languages are flat JSON files
    /// named "code.json" in the "locales" folder under AppPaths.Root. A key missing from the
    /// active language falls back to English, then to the key itself.
    /// </summary>
    internal static class L
    {
        private const string EnglishResource = "ValheimAdminMenu.Locales.en.json";

        private static Dictionary<string, string> english;
        private static readonly Dictionary<string, Dictionary<string, string>> locales =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private static bool localesRead;
        private static string activeCode = LocaleCodes.English;

        private static string LocalesDir => Path.Combine(AppPaths.Root, "locales");

        internal static string T(string key)
        {
            if (string.IsNullOrEmpty(key)) return key ?? "";
            return TryText(key, out string text) ? text : key;
        }

        /// <summary>
        /// A translation whose placeholders don't fit the arguments falls back to the English
        /// text, and then to the unformatted text, rather than throwing.
        /// </summary>
        internal static string Tf(string key, params object[] args)
        {
            string format = T(key);
            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args ?? Array.Empty<object>());
            }
            catch (FormatException)
            {
                EnsureEnglish();
                if (key != null && english.TryGetValue(key, out string fallback) && fallback != format)
                {
                    try { return string.Format(CultureInfo.InvariantCulture, fallback, args ?? Array.Empty<object>()); }
                    catch (FormatException) { }
                }
                return format;
            }
        }

        /// <summary>
        /// Translates text that is a known key; anything else (plain English, a name) is returned
        /// unchanged.
        /// </summary>
        internal static string TValue(string text) => T(text);

        internal static void SetActiveCode(string code)
        {
            activeCode = string.IsNullOrWhiteSpace(code) ? LocaleCodes.English : code.Trim();
        }

        /// <summary>
        /// Forgets every loaded table; the next lookup rereads English and the locale files.
        /// </summary>
        internal static void Reload()
        {
            english = null;
            locales.Clear();
            localesRead = false;
            EnsureEnglish();
            EnsureLocales();
        }

        /// <summary>
        /// Writes en.json and one file per other menu language into the locales folder, and returns
        /// that folder. English values are the starting point; keys an existing file already
        /// translates keep their translation.
        /// </summary>
        internal static string ExportForCommunity()
        {
            EnsureEnglish();
            string dir = LocalesDir;
            Directory.CreateDirectory(dir);
            WriteLocale(Path.Combine(dir, LocaleCodes.English + ".json"), LocaleCodes.English, english);
            foreach (string code in LocaleCodes.Preferences.Where(c => c != LocaleCodes.Auto && c != LocaleCodes.English))
            {
                string path = Path.Combine(dir, code + ".json");
                var table = new Dictionary<string, string>(english, StringComparer.Ordinal);
                if (File.Exists(path))
                    foreach (var pair in FlatJson.ParseObject(File.ReadAllText(path, Encoding.UTF8)))
                        if (english.ContainsKey(pair.Key)) table[pair.Key] = pair.Value;
                WriteLocale(path, code, table);
            }
            return dir;
        }

        private static void WriteLocale(string path, string code, Dictionary<string, string> table)
        {
            var meta = new[]
            {
                new KeyValuePair<string, string>("code", code),
                new KeyValuePair<string, string>("language", LocaleCodes.DisplayName(code))
            };
            var pairs = table.OrderBy(p => p.Key, StringComparer.Ordinal);
            File.WriteAllText(path, FlatJson.WriteObject(pairs, meta), Encoding.UTF8);
        }

        private static bool TryText(string key, out string text)
        {
            EnsureLocales();
            if (!string.Equals(activeCode, LocaleCodes.English, StringComparison.OrdinalIgnoreCase)
                && locales.TryGetValue(activeCode, out var table) && table.TryGetValue(key, out text))
                return true;
            EnsureEnglish();
            return english.TryGetValue(key, out text);
        }

        private static void EnsureEnglish()
        {
            if (english != null) return;
            english = new Dictionary<string, string>(StringComparer.Ordinal);
            try
            {
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(EnglishResource))
                {
                    if (stream == null)
                    {
                        AppLog.Warning("English texts are missing from the assembly.");
                        return;
                    }
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                        english = FlatJson.ParseObject(reader.ReadToEnd());
                }
            }
            catch (Exception e)
            {
                AppLog.Warning("English texts could not be read: " + e.Message);
            }
        }

        /// <summary>
        /// English comes only from the assembly, so an exported en.json never hides newer texts.
        /// An unreadable file is skipped with a warning.
        /// </summary>
        private static void EnsureLocales()
        {
            if (localesRead) return;
            localesRead = true;
            try
            {
                string dir = LocalesDir;
                if (!Directory.Exists(dir)) return;
                foreach (string path in Directory.GetFiles(dir, "*.json"))
                {
                    string code = Path.GetFileNameWithoutExtension(path);
                    if (string.Equals(code, LocaleCodes.English, StringComparison.OrdinalIgnoreCase)) continue;
                    try { locales[code] = FlatJson.ParseObject(File.ReadAllText(path, Encoding.UTF8)); }
                    catch (Exception e) { AppLog.Warning("Locale file " + Path.GetFileName(path) + " could not be read: " + e.Message); }
                }
            }
            catch (Exception e)
            {
                AppLog.Warning("Locale folder could not be read: " + e.Message);
            }
        }
    }
}
