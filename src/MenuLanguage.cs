/*
 * Keeps the stored language preference and the locale actually in use. When the preference is
 * auto, the locale in use is recomputed from the game's selected language, and Changed is raised
 * only when that locale really changes.
 */
using System;

namespace ValheimAdminMenu
{
    // Runtime UI-language state. Owns the effective locale (auto follows Valheim) and
    // fires Changed so the in-game menu can relabel live. Plugin persists config.
    internal static class MenuLanguage
    {
        internal static event Action Changed;

        private static string preference = "auto"; // stored: auto | en | de | zh-CN | zh-TW | ja
        private static string effective = "en";    // actual locale in use
        private static string valheimLanguage = "English";

        internal static string Preference { get { return preference; } }
        internal static string EffectiveCode { get { return effective; } }
        internal static string ValheimLanguage { get { return valheimLanguage; } }

        internal static void ApplyPreference(string code)
        {
            preference = LocaleCodes.NormalizePreference(code);
            RefreshEffective(true);
        }

        /// <summary>
        /// Re-reads the game language on every call and always pushes the code to L.SetActiveCode.
        /// Changed fires only when notify is set and the code differs case-insensitively, so going
        /// from "de" to "de" is silent.
        /// </summary>
        internal static void RefreshEffective(bool notify = false)
        {
            var prior = effective;
            valheimLanguage = ReadValheimLanguage();
            effective = preference == "auto"
                ? LocaleCodes.FromValheim(valheimLanguage)
                : preference;
            L.SetActiveCode(effective);
            if (notify && !string.Equals(prior, effective, StringComparison.OrdinalIgnoreCase))
            {
                // The handler is copied to a local so an unsubscribe between the null check and
                // the call cannot produce a null invoke.
                var handler = Changed;
                if (handler != null) handler();
            }
        }

        internal static string SettingsLabel(string storedPreference)
        {
            return LocaleCodes.SettingsLabel(storedPreference, effective, valheimLanguage);
        }

        internal static void OnValheimLanguageChanged()
        {
            // An explicit choice such as "de" ignores game language switches.
            if (preference != "auto") return;
            RefreshEffective(true);
        }

        private static string ReadValheimLanguage()
        {
            try
            {
                // Before Localization exists, or if it throws, the last known name is kept. A
                // blank name becomes "English".
                if (Localization.instance == null) return valheimLanguage;
                var name = Localization.instance.GetSelectedLanguage();
                return string.IsNullOrWhiteSpace(name) ? "English" : name;
            }
            catch { return valheimLanguage; }
        }
    }
}
