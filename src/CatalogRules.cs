using System;
using System.Globalization;
using System.Linq;

namespace ValheimAdminMenu
{
    /// <summary>
    /// Search, icon and number rules of the item, entity and VFX catalogs.
    /// </summary>
    internal static class CatalogRules
    {
        /// <summary>
        /// A blank query matches everything. Otherwise every word of the query must appear, in any
        /// case, in the id, the name or one of the tags.
        /// </summary>
        internal static bool Matches(string id, string name, string query, string[] tags = null)
        {
            if (string.IsNullOrWhiteSpace(query)) return true;
            foreach (string word in query.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                if (!Contains(id, word) && !Contains(name, word) && (tags == null || !tags.Any(tag => Contains(tag, word))))
                    return false;
            return true;
        }

        /// <summary>
        /// -1 when there is no icon; the variant's icon when it is in range, else the first one.
        /// </summary>
        internal static int IconIndex(int iconCount, int variant)
        {
            if (iconCount <= 0) return -1;
            return variant >= 0 && variant < iconCount ? variant : 0;
        }

        /// <summary>
        /// A whole number in invariant culture; anything else gives the fallback.
        /// </summary>
        internal static int Parse(string text, int fallback)
        {
            return int.TryParse((text ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value)
                ? value : fallback;
        }

        internal static bool Contains(string text, string word)
        {
            return !string.IsNullOrEmpty(text) && text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
