/*
 * Chooses the TextMeshPro fonts for the menu from font assets already loaded in memory. Resolve
 * picks a body font by name hints. If none matches, it takes TMP's default font, and failing that
 * the alphabetically first asset. The display font falls back to the body font. It then looks for
 * a script fallback suited to the locale. For Chinese and Japanese only, and only when no loaded
 * font qualifies, it reads the game's StreamingAssets font bundle. The fallback is appended to the
 * fallback tables of both chosen fonts. Those tables belong to the loaded assets themselves, so
 * every text using those assets gains the fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;

namespace ValheimAdminMenu
{
    internal static class MenuFonts
    {
        /// <summary>
        /// Result of Resolve: Body is always set, Display is at least the body font, and
        /// ScriptFallback is null when nothing suitable was found.
        /// </summary>
        internal sealed class Resolved
        {
            internal TMP_FontAsset Body;
            internal TMP_FontAsset Display;
            internal TMP_FontAsset ScriptFallback;
        }

        internal static Resolved Resolve(string localeCode)
        {
            // The bool conversion uses Unity's object truthiness, so destroyed assets are dropped as
            // well as null entries.
            var fonts = Resources.FindObjectsOfTypeAll<TMP_FontAsset>()
                .Where(f => f).ToArray();

            // Prefer Valheim's own smallcaps TTF (same atlas as in-game UI).
            var body = Pick(fonts,
                "Valheim-AveriaSansLibre",
                "AveriaSans")
                ?? TMP_Settings.defaultFontAsset
                ?? fonts.OrderBy(f => f.name, StringComparer.OrdinalIgnoreCase).FirstOrDefault();
            // Unity's bool conversion treats destroyed assets like null, so this throws only when
            // no usable font exists at all.
            if (!body)
                throw new InvalidOperationException("Menu fonts are not ready. Try opening the menu again.");

            // Norse for headings/buttons/tabs. Fall back to the body font if absent.
            var display = Pick(fonts, "Valheim-Norse", "Norse") ?? body;

            // The bundle read is a last resort. PickScriptFallback already falls back to TMP's
            // default font or to any font not named after the game, so the bundle is read only for
            // zh-CN, zh-TW or ja when those are missing too.
            var fallback = PickScriptFallback(fonts, body, display, localeCode);
            if (fallback == null &&
                (string.Equals(localeCode, "zh-CN", StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(localeCode, "zh-TW", StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(localeCode, "ja", StringComparison.OrdinalIgnoreCase)))
                fallback = LoadValheimCjkFont(fonts, body, display);
            if (fallback != null)
            {
                // AttachFallback skips a font that is itself the fallback or already lists it, so
                // calling it for both is harmless.
                AttachFallback(body, fallback);
                AttachFallback(display, fallback);
            }

            return new Resolved { Body = body, Display = display, ScriptFallback = fallback };
        }

        /// <summary>
        /// Pick makes two passes. The first looks for an exact, case-insensitive name match, trying
        /// the hints in order. Only after that does it look for a substring match per hint, taking
        /// the alphabetically first name. With hints "Valheim-Norse", "Norse" and fonts "Norse" and
        /// "Valheim-Norse SDF", it returns "Norse", because an exact match on any hint beats a
        /// partial one.
        /// </summary>
        private static TMP_FontAsset Pick(TMP_FontAsset[] fonts, params string[] nameHints)
        {
            foreach (var hint in nameHints)
            {
                var exact = fonts.FirstOrDefault(f =>
                    f && string.Equals(f.name, hint, StringComparison.OrdinalIgnoreCase));
                if (exact) return exact;
            }
            foreach (var hint in nameHints)
            {
                var like = fonts.Where(f =>
                        f && f.name.IndexOf(hint, StringComparison.OrdinalIgnoreCase) >= 0)
                    .OrderBy(f => f.name, StringComparer.OrdinalIgnoreCase)
                    .FirstOrDefault();
                if (like) return like;
            }
            return null;
        }

        // Valheim's body font is Latin-centric; a script font is appended as a fallback,
        // picked in this priority order, per locale.
        private static TMP_FontAsset PickScriptFallback(TMP_FontAsset[] fonts, TMP_FontAsset body,
            TMP_FontAsset display, string localeCode)
        {
            // Body and display are excluded so the fallback adds glyphs instead of pointing a font
            // at itself.
            var skip = new HashSet<TMP_FontAsset>();
            if (body) skip.Add(body);
            if (display) skip.Add(display);

            // Hints are tried in list order against the unsorted font array, so the first loaded
            // asset containing the earliest hint wins. Broad hints such as "Noto" or "Sans" come
            // last.
            string[] preferred;
            if (string.Equals(localeCode, "zh-CN", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(localeCode, "zh-TW", StringComparison.OrdinalIgnoreCase))
                preferred = new[] { "NotoSansCJK", "SourceHanSans", "MicrosoftYaHei", "SimHei", "Noto", "Segoe" };
            else if (string.Equals(localeCode, "ja", StringComparison.OrdinalIgnoreCase))
                preferred = new[] { "NotoSansCJK", "SourceHanSans", "YuGothic", "Meiryo", "Noto", "Segoe" };
            else
                preferred = new[] { "LiberationSans", "Arial", "Noto", "Segoe", "Roboto", "OpenSans", "Sans" };

            foreach (var want in preferred)
            {
                // Names containing the game's own font words are rejected even when they are not
                // the chosen body or display, because those are variants of the same Latin-centric
                // fonts.
                var f = fonts.FirstOrDefault(x =>
                    x && !skip.Contains(x) &&
                    x.name.IndexOf(want, StringComparison.OrdinalIgnoreCase) >= 0 &&
                    x.name.IndexOf("Valheim", StringComparison.OrdinalIgnoreCase) < 0 &&
                    x.name.IndexOf("Norse", StringComparison.OrdinalIgnoreCase) < 0 &&
                    x.name.IndexOf("Averia", StringComparison.OrdinalIgnoreCase) < 0);
                if (f) return f;
            }

            // With no hinted match, TMP's default font is used next, then any font whose name
            // lacks "Valheim". The result is still null when only skipped fonts are loaded.
            if (TMP_Settings.defaultFontAsset && !skip.Contains(TMP_Settings.defaultFontAsset))
                return TMP_Settings.defaultFontAsset;
            return fonts.FirstOrDefault(x => x && !skip.Contains(x) &&
                                             x.name.IndexOf("Valheim", StringComparison.OrdinalIgnoreCase) < 0);
        }

        private static void AttachFallback(TMP_FontAsset primary, TMP_FontAsset fallback)
        {
            // Null or destroyed assets make this a no-op, and a null table is left alone rather
            // than created. The Contains check keeps repeated Resolve calls from stacking
            // duplicate entries.
            if (!primary || !fallback || primary == fallback) return;
            if (primary.fallbackFontAssetTable == null) return;
            if (!primary.fallbackFontAssetTable.Contains(fallback))
                primary.fallbackFontAssetTable.Add(fallback);
        }

        private static TMP_FontAsset LoadValheimCjkFont(TMP_FontAsset[] fonts, TMP_FontAsset body, TMP_FontAsset display)
        {
            try
            {
                var bundlePath = Path.Combine(Application.dataPath, "StreamingAssets", "tmp_fonts");
                if (!File.Exists(bundlePath)) return null;
                var bundle = AssetBundle.LoadFromFile(bundlePath);
                if (bundle == null) return null;

                var all = bundle.LoadAllAssets<TMP_FontAsset>();
                // A name containing "Prstartk" is preferred, then any name containing "CJK". With
                // neither, the result is null and a warning is logged.
                var cjk = all.FirstOrDefault(f => f && f.name.IndexOf("Prstartk", StringComparison.OrdinalIgnoreCase) >= 0)
                          ?? all.FirstOrDefault(f => f && f.name.IndexOf("CJK", StringComparison.OrdinalIgnoreCase) >= 0);
                if (cjk != null) AppLog.Info("Loaded Valheim CJK font asset: " + cjk.name);
                else AppLog.Warning("Valheim tmp_fonts bundle loaded, but no CJK TMP font asset was found.");
                return cjk;
            }
            catch (Exception e)
            {
                // Any load error is logged and swallowed, so font resolution continues without a
                // script fallback.
                AppLog.Warning("Valheim CJK font bundle load failed: " + e.Message);
                return null;
            }
        }
    }
}
