/*
 * Fixed table of menu search entries, each naming a label key, a keywords key, a tab index and a
 * sub-section index. The text is looked up through L.T each time it is read.
 */
namespace ValheimAdminMenu
{
    internal sealed class MenuSearchHit
    {
        internal string LabelKey;
        internal string KeywordsKey;
        /// <summary>
        /// Tab indices in the table run from 0 to 12.
        /// </summary>
        internal int Tab;
        internal int Sub; // -1 = tab only
        /// <summary>
        /// Nothing is cached: each read calls L.T again and returns whatever it gives at that
        /// moment.
        /// </summary>
        internal string ResolvedLabel => L.T(LabelKey);
        internal string ResolvedKeywords => L.T(KeywordsKey);
    }

    internal static class MenuSearchIndex
    {
        /// <summary>
        /// Short builder that keeps each table row to one call by copying the four arguments into a
        /// new hit.
        /// </summary>
        private static MenuSearchHit H(string labelKey, string keywordsKey, int tab, int sub)
        {
            return new MenuSearchHit { LabelKey = labelKey, KeywordsKey = keywordsKey, Tab = tab, Sub = sub };
        }

        /// <summary>
        /// Thirty-seven entries in declaration order, not sorted by tab. Several share a tab and
        /// sub; for example, five point at tab 1, sub 4. Every keywords key is its label key plus
        /// ".kw", and no label key repeats, so new entries should follow the same pattern. Sub is
        /// -1 for entries that open a tab alone.
        /// </summary>
        internal static readonly MenuSearchHit[] All =
        {
            H("search.one_hit_creatures", "search.one_hit_creatures.kw", 0, 0),
            H("search.one_hit_structures", "search.one_hit_structures.kw", 0, 0),
            H("search.god_mode", "search.god_mode.kw", 0, 0),
            H("search.keep_inventory", "search.keep_inventory.kw", 0, 1),
            H("search.keep_food", "search.keep_food.kw", 0, 1),
            H("search.death_recovery", "search.death_recovery.kw", 0, 1),
            H("search.flight", "search.flight.kw", 0, 3),
            H("search.sit", "search.sit.kw", 0, 3),

            H("search.copy_structure", "search.copy_structure.kw", 1, 5),
            H("search.blueprint", "search.blueprint.kw", 1, 5),
            H("search.piece_scale", "search.piece_scale.kw", 1, 5),
            H("search.repair_hammer", "search.repair_hammer.kw", 1, 5),

            H("search.chest_sort", "search.chest_sort.kw", 1, 4),
            H("search.auto_pickup", "search.auto_pickup.kw", 1, 4),
            H("search.deposit_junk", "search.deposit_junk.kw", 1, 4),
            H("search.inv_capacity", "search.inv_capacity.kw", 1, 4),
            H("search.stack_size", "search.stack_size.kw", 1, 4),

            H("search.item_spawn", "search.item_spawn.kw", 2, -1),
            H("search.vfx_spawn", "search.vfx_spawn.kw", 4, -1),
            H("search.farming", "search.farming.kw", 6, -1),

            H("search.force_grow", "search.force_grow.kw", 6, -1),
            H("search.copy_structure2", "search.copy_structure2.kw", 1, 5),
            H("search.fit_location", "search.fit_location.kw", 1, 5),

            H("search.freecam", "search.freecam.kw", 9, -1),
            H("search.freecam_build", "search.freecam_build.kw", 9, -1),
            H("search.melee_lock", "search.melee_lock.kw", 0, 0),
            H("search.flying_mount", "search.flying_mount.kw", 0, 3),
            H("search.mount_next", "search.mount_next.kw", 0, 3),
            H("search.paste_level", "search.paste_level.kw", 1, 5),
            H("search.photo_mode", "search.photo_mode.kw", 9, -1),
            H("search.minimap_zoom", "search.minimap_zoom.kw", 9, -1),
            H("search.tp_ping", "search.tp_ping.kw", 8, -1),
            H("search.portal_fade", "search.portal_fade.kw", 8, -1),
            H("search.credits", "search.credits.kw", 12, -1),

            H("search.hotkeys", "search.hotkeys.kw", 11, -1),
            H("search.settings_save", "search.settings_save.kw", 12, -1),
            H("search.language", "search.language.kw", 12, -1),
        };
    }
}
