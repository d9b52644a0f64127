using System;
using System.Linq;

namespace ValheimAdminMenu
{
    internal static class OverlayFilter
    {
        /// <summary>
        /// The ESP filter search: a blank query matches everything, otherwise every word must
        /// appear, in any case, in the id, the label or one of the tags.
        /// </summary>
        internal static bool Matches(string id, string label, string[] tags, string query)
        {
            if (string.IsNullOrWhiteSpace(query)) return true;
            foreach (string word in query.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                if (!CatalogRules.Contains(id, word) && !CatalogRules.Contains(label, word) &&
                    (tags == null || !tags.Any(tag => CatalogRules.Contains(tag, word))))
                    return false;
            return true;
        }
    }
}
