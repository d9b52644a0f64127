namespace ValheimAdminMenu
{
    internal static class OverlayFilter
    {
        /// <summary>
        /// The ESP filter search: the catalog search over the id, the label and the tags.
        /// </summary>
        internal static bool Matches(string id, string label, string[] tags, string query) =>
            CatalogRules.Matches(id, label, query, tags);
    }
}
