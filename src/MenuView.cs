/*
 * Builds three parts of the admin menu: an ESP filter page where the user hides overlay entries by
 * category, group or single variant, and two catalog browsers (items or entities, and VFX) that
 * share a paged list on the left and a detail panel on the right. Each Build method lays out its
 * controls, then calls its Load, Filter and Show methods in that order. The catalog, catalogQuery
 * and catalogRows state is shared by both browsers, so switching tabs keeps the search text but
 * reloads the list. Most edits go through app, app.Overlay, app.Phase or SpawnPresets and then
 * redraw through Rebuild or ShowEntry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using L = ValheimAdminMenu.L;
namespace ValheimAdminMenu
{
    internal sealed partial class MenuView : IDisposable
    {
        /// <summary>
        /// filterCategory is both an index into the categories array and a value cast to
        /// Overlay.Kind, so the array order must follow the enum order or labels and filters drift
        /// apart; the two page fields are zero-based and clamped each time a list is built.
        /// </summary>
        int filterCategory, filterPage, catalogPage;
        /// <summary>
        /// Compared by reference with catalog entries, so after LoadCatalog recreates the entries
        /// the old selection no longer highlights any row.
        /// </summary>
        MenuView.Entry selectedEntry;
        /// <summary>
        /// details first holds the outer box and is then replaced by its scroll content, so later
        /// writers add rows inside the scrollable area.
        /// </summary>
        RectTransform catalogList, details;
        TextMeshProUGUI catalogCount;
        Button previousPage, nextPage;
        /// <summary>
        /// Picks the item or entity branch in LoadCatalog and ShowEntry; the VFX browser forces it
        /// false, so VFX rows without icons show the "E" placeholder.
        /// </summary>
        bool itemMode;
        ScrollRect catalogScroll;
        ItemDrop.ItemData editedItem;
        int cosmeticSlot;
        Vector3? marker;
        ZDOID playerDestination;
        readonly Plugin app;
        const float Width = 1020f, Height = 720f;
        GameObject root;
        RectTransform canvasRect, window, body, popup, dialog, tooltip;
        Canvas canvas;
        TMP_FontAsset bodyFont, displayFont;
        TextMeshProUGUI statusText, keyText, creditText, pageTitle, tooltipText, bindText;
        int tab;
        int bindAfterFrame;
        RectTransform subNav;
        const int SettingsTab = 12;
        const int HotkeysTab = 11;
        const int ItemsTab = 2, EntitiesTab = 3, VfxTab = 4, FarmingTab = 6;
        TMP_InputField menuSearchField;
        float refreshAt, appliedScale;
        MenuHover hovered;
        float hoverAt;
        string hoverText;
        bool rebuild, needsLayout, restoreScroll;
        ScrollRect pageScroll;
        internal bool BindingKey;
        internal string BindingFeatureId;
        MenuRawInput rawInput;
        EventSystem inputSystem;
        BaseInputModule previousModule;
        GameObject ownedSystem;

        void EspFiltersPage(RectTransform page)
        {
            // The cast gives the overlay category whose catalog and hidden set this page edits.
            var category = (Overlay.Kind)filterCategory;
            string[] categories = { "Players", "Creatures", "Pickables", "Ore deposits",
                "Ground drops", "Locations (POI)", "Tombstones", "Containers" };
            // Choosing a category resets the page and the search, so the new category opens on
            // page one with no leftover filter.
            SelectRow(page, L.T("ui.category"), () => categories[filterCategory],
                () => Enumerable.Range(0, categories.Length).Select(i => new KeyValuePair<string, Action>(categories[i], () =>
                { filterCategory = i; filterPage = 0; filterQuery = ""; Rebuild(); })));
            // Each keystroke returns to page one and rebuilds, because the old page number may lie
            // past the end of the narrower result list.
            Fixed(InputBox(page, filterQuery, v => { filterQuery = v; filterPage = 0; Rebuild(); },
                "Search names or prefab IDs", 80).transform, 36);
            ActionRow(page, L.T("ui.search_filters"), "Search",
                () => { filterPage = 0; Rebuild(); }, L.T("ui.find_a_creature_or_resource"));
            Note(page, L.T("ui.choose_what_to_hide_applies"));

            // options is the whole category, while matches is only what the search accepts; "Show
            // all" and the group toggles work on options.
            var options = app.Overlay.Catalog(category);
            var matches = options
                .Where(f => OverlayFilter.Matches(f.Id, f.Label, f.Tags, filterQuery)).ToList();
            ActionRow(page, L.T("ui.restore_category"), L.T("ui.show_all"), () =>
            {
                // Unhides every type in the category, including ones hidden by the current search.
                var hidden = app.Overlay.HiddenIn(category);
                foreach (var f in options) hidden.Remove(f.Id);
                app.OnEspFiltersChanged();
                Rebuild();
            }, L.T("ui.show_everything_in_this_category"));

            // Entries without a Group fall back to their own Id as the key, so each one forms a
            // group of one and gets only its own toggle.
            var groups = matches.GroupBy(
                f => string.IsNullOrEmpty(f.Group) ? f.Id : f.Group).ToList();
            const int pageSize = 60;
            // Pages count groups, not matches; for example 125 groups give (125 + 59) / 60 = 3
            // pages, and zero groups still give one page.
            int pages = Math.Max(1, (groups.Count + pageSize - 1) / pageSize);
            // Clamping covers a page number left too high after a search or category change shrank
            // the group count.
            filterPage = Mathf.Clamp(filterPage, 0, pages - 1);
            Note(page, matches.Count + " matching types. Page " + (filterPage + 1) + " / " + pages);
            if (filterPage > 0)
                ActionRow(page, L.T("ui.previous_page"), "Back", () => { filterPage--; Rebuild(); }, L.T("ui.previous_filter_groups"));
            if (filterPage + 1 < pages)
                ActionRow(page, L.T("ui.next_page"), L.T("ui.next"), () => { filterPage++; Rebuild(); }, L.T("ui.more_filter_groups"));
            foreach (var group in groups.Skip(filterPage * pageSize).Take(pageSize))
            {
                var variants = group.ToList();
                // The category index is part of the key, so a group name used in two categories
                // expands and collapses separately.
                string key = filterCategory + ":" + group.Key;
                // One toggle per species keeps long lists usable; Expand
                // exposes every variant in the group.
                if (variants.Count > 1)
                {
                    // Built from options rather than matches, so the group toggle hides or shows
                    // variants that the search does not list.
                    var allVariants = options.Where(f => f.Group == group.Key).ToList();
                    ToggleRow(page, "Hide all " + group.Key,
                        () => allVariants.All(f => app.Overlay.HiddenIn(category).Contains(f.Id)),
                        v =>
                        {
                            foreach (var f in allVariants)
                            {
                                if (v) app.Overlay.HiddenIn(category).Add(f.Id);
                                else app.Overlay.HiddenIn(category).Remove(f.Id);
                            }
                            app.OnEspFiltersChanged();
                        }, L.T("ui.hide_the_whole_group"));
                    ActionRow(page, group.Key + " variants",
                        expandedSpecies.Contains(key) ? L.T("ui.collapse") : L.T("ui.expand"),
                        () => { if (!expandedSpecies.Remove(key)) expandedSpecies.Add(key); Rebuild(); },
                        L.T("ui.show_individual_variants"));
                    // A collapsed group skips its per-variant rows unless a search is typed, in
                    // which case the matching variants are always listed.
                    if (!expandedSpecies.Contains(key) && string.IsNullOrWhiteSpace(filterQuery)) continue;
                }
                foreach (var f in variants)
                    ToggleRow(page, "Hide " + f.Label + " (" + f.Id + ")",
                        () => app.Overlay.HiddenIn(category).Contains(f.Id), v =>
                        {
                            if (v) app.Overlay.HiddenIn(category).Add(f.Id);
                            else app.Overlay.HiddenIn(category).Remove(f.Id);
                            app.OnEspFiltersChanged();
                        }, L.T("ui.hide_this_type_including_starred"));
            }
            if (matches.Count == 0) Note(page, L.T("ui.no_matching_entries_enter_a"));
        }

        /// <summary>
        /// Lays out the item or entity browser: search box and list on the left 63 percent, page
        /// bar under the list, and the details panel on the right.
        /// </summary>
        void BuildCatalog(bool items)
        {
            itemMode = items;
            catalogPage = 0;
            selectedEntry = null;
            // Typing refilters only the list, starting from page one, without rebuilding the whole
            // page.
            var filter = InputBox(body, catalogQuery, v => {
                catalogQuery = v; catalogPage = 0; FilterCatalog(); },
                items ? "Search items or prefab IDs" : "Search entities", 100);
            var filterRect = (RectTransform)filter.transform;
            filterRect.anchorMin = new Vector2(0f, 1f); filterRect.anchorMax = new Vector2(.63f, 1f);
            filterRect.pivot = new Vector2(0f, 1f); filterRect.sizeDelta = new Vector2(-14f, 38f);
            var left = Node(body, "Catalog list");
            left.anchorMin = Vector2.zero; left.anchorMax = new Vector2(.63f, 1f);
            // The offsets leave 40 pixels at the bottom for the page bar and 50 at the top for the
            // 38-pixel search box.
            left.offsetMin = new Vector2(0f, 40f); left.offsetMax = new Vector2(-14f, -50f);
            catalogScroll = Scroll(left, "Items", out catalogList);
            Stretch(catalogScroll.transform, 0f, 0f, 0f, 0f);
            var bar = Node(body, "Page controls");
            bar.anchorMin = Vector2.zero; bar.anchorMax = new Vector2(.63f, 0f);
            bar.pivot = new Vector2(0f, 0f); bar.sizeDelta = new Vector2(-14f, 30f);
            catalogCount = Label(bar, "", 13, Muted);
            Stretch(catalogCount.rectTransform, 0f, 0f, 160f, 0f);
            previousPage = ActionButton(bar, "‹", () => { catalogPage--; FilterCatalog(); }, "Previous page.", false);
            At(previousPage.transform, 331f, 0f, 32f, 30f);
            nextPage = ActionButton(bar, "›", () => { catalogPage++; FilterCatalog(); }, "Next page.", false);
            At(nextPage.transform, 369f, 0f, 32f, 30f);
            At(ActionButton(bar, "Reload", () => { LoadCatalog(); FilterCatalog(); }, "Refresh the catalog.", false).transform, 407f, 0f, 70f, 30f);
            details = Box(body, "Selection", new Color(.075f, .074f, .065f), false);
            details.anchorMin = new Vector2(.65f, 0f); details.anchorMax = Vector2.one;
            details.offsetMin = Vector2.zero; details.offsetMax = Vector2.zero;
            // The details box gets a scroll view, and the field is then pointed at its content so
            // entry details can scroll.
            Stretch(Scroll(details, "Item details", out var content).transform, 10f, 10f, 5f, 10f);
            details = content;
            // Order matters: the list widgets must exist before FilterCatalog, which returns early
            // without catalogList, and ShowEntry(null) shows the empty prompt.
            LoadCatalog();
            FilterCatalog();
            ShowEntry(null);
        }

        void LoadCatalog()
        {
            catalog.Clear();
            if (itemMode)
            {
                var source = new List<GameObject>();
                // Either game registry may be missing; the list is built from whichever exist.
                if (ObjectDB.instance) source.AddRange(ObjectDB.instance.m_items);
                if (ZNetScene.instance) source.AddRange(ZNetScene.instance.m_prefabs);
                // The Unity null check drops destroyed prefabs, and grouping by name keeps the
                // first copy, so an ObjectDB entry wins over a scene prefab with the same name.
                foreach (var prefab in source.Where(p => p && WorldTools.IsInventoryItem(p))
                                             .GroupBy(p => p.name).Select(g => g.First()))
                {
                    var item = prefab.GetComponent<ItemDrop>().m_itemData;
                    var shared = item.m_shared;
                    string name = Localization.instance != null
                        ? Localization.instance.Localize(shared.m_name) : shared.m_name;
                    // Falls back to the prefab name when the localized name is empty or starts
                    // with "??".
                    if (string.IsNullOrEmpty(name) || name.StartsWith("??", StringComparison.Ordinal)) name = prefab.name;
                    // A negative index means no usable icon, and the entry then stores a null
                    // sprite.
                    int iconIndex = CatalogRules.IconIndex(
                        shared.m_icons?.Length ?? 0, item.m_variant);
                    catalog.Add(new MenuView.Entry {
                        Id = prefab.name, Name = name, Quality = 99999,
                        Icon = iconIndex < 0 ? null : shared.m_icons[iconIndex], IsCharacter = false });
                }
            }
            else if (!itemMode && ZNetScene.instance)
            {
                // Entity list: networked prefabs that are neither the player nor inventory items,
                // deduplicated by name; IsCharacter later decides whether a level field is
                // offered.
                foreach (var prefab in ZNetScene.instance.m_prefabs.Where(p =>
                    p && p.GetComponent<ZNetView>() && !p.GetComponent<Player>() && !WorldTools.IsInventoryItem(p))
                    .GroupBy(p => p.name).Select(g => g.First()))
                    catalog.Add(new MenuView.Entry { Id = prefab.name, Name = prefab.name, Quality = 1,
                        IsCharacter = prefab.GetComponent<Character>() != null });
            }
            // Sorted by display name with case-insensitive ordinal comparison, so paging order
            // stays stable between reloads.
            catalog.Sort((a, b) => StringComparer.OrdinalIgnoreCase.Compare(a.Name, b.Name));
        }

        void FilterCatalog()
        {
            // Returns early until a Build method has created the list.
            if (!catalogList) return;
            ClearHover();
            Clear(catalogList);
            // catalogRows holds only the rows on screen, so ShowEntry repaints just the current
            // page.
            catalogRows.Clear();
            var matches = catalog.Where(e => CatalogRules.Matches(e.Id, e.Name, catalogQuery)).ToList();
            const int pageSize = 80;
            // Same ceiling division as the filter page, at 80 per page: 161 matches give (161 +
            // 79) / 80 = 3 pages, and none give one.
            int pages = Math.Max(1, (matches.Count + pageSize - 1) / pageSize);
            catalogPage = Mathf.Clamp(catalogPage, 0, pages - 1);
            foreach (var entry in matches.Skip(catalogPage * pageSize).Take(pageSize))
            {
                var button = ActionButton(catalogList, "", () => ShowEntry(entry), null, false);
                var row = (RectTransform)button.transform;
                Fixed(row, 59f);
                var image = (Image)button.targetGraphic;
                // Rebuilding a page keeps the current selection highlighted if it appears on that
                // page.
                image.color = entry == selectedEntry ? Selected : new Color(.115f, .112f, .098f);
                catalogRows.Add(new KeyValuePair<MenuView.Entry, Image>(entry, image));
                var box = Box(row, "Item icon", new Color(.06f, .06f, .055f), false);
                At(box, 7f, 8f, 43f, 43f);
                // The Unity truthiness check treats a missing or destroyed sprite as no icon and
                // draws a placeholder letter instead.
                if (entry.Icon)
                {
                    var icon = Box(box, "Sprite", Color.white, false).GetComponent<Image>();
                    Stretch(icon.transform, 3f, 3f, 3f, 3f);
                    icon.sprite = entry.Icon;
                    icon.preserveAspect = true;
                }
                else
                {
                    var mark = Label(box, itemMode ? "?" : "E", 23, GoldDim);
                    Stretch(mark.rectTransform, 0f, 0f, 0f, 0f);
                    mark.alignment = TextAlignmentOptions.Center;
                }
                var title = Label(row, entry.Name, 17f, Ink);
                Stretch(title.rectTransform, 62f, 5f, 10f, 27f);
                var id = Label(row, entry.Id, 12f, Muted);
                Stretch(id.rectTransform, 62f, 31f, 10f, 5f);
            }
            if (matches.Count == 0)
            {
                // An empty catalog and an empty search result get different messages, since only
                // the first is helped by Reload.
                var empty = Label(catalogList, catalog.Count == 0 ? "Catalog is not ready. Try Refresh." : "No matches. Try another search.", 16f, Muted);
                Fixed(empty.rectTransform, 60f);
                empty.textWrappingMode = TextWrappingModes.Normal;
            }
            catalogCount.text = matches.Count + " results  ·  " + (catalogPage + 1) + " / " + pages;
            // Disabling the arrows at the ends keeps catalogPage within range before the clamp has
            // to fix it.
            previousPage.interactable = catalogPage > 0;
            nextPage.interactable = catalogPage + 1 < pages;
            // Each new page scrolls back to the top.
            catalogScroll.verticalNormalizedPosition = 1f;
            needsLayout = true;
        }

        void ShowEntry(MenuView.Entry entry)
        {
            ClearHover();
            selectedEntry = entry;
            Clear(details);
            foreach (var row in catalogRows)
                if (row.Value) row.Value.color = row.Key == entry ? Selected : new Color(.115f, .112f, .098f);
            // A null entry only clears the panel and shows a prompt; this is the state after each
            // Build.
            if (entry == null) { Note(details, itemMode ? L.T("ui.select_an_item_to_configure") : L.T("ui.select_an_entity")); return; }
            Section(details, entry.Name);
            Note(details, entry.Id);
            // Quantity and level are kept as text and parsed only when spawning, falling back to 1
            // if they cannot be parsed.
            Field("Quantity", quantity, v => quantity = v, "1", 4);
            // Entities get just a level field, for characters only, and a confirmed spawn button;
            // the return skips every item option below.
            if (!itemMode)
            {
                if (entry.IsCharacter)
                    Field("Creature level", level, v => level = v, "1", 3);
                Fixed(ActionButton(details, "Spawn entity", () =>
                    Confirm("Spawn " + entry.Name + "?", "Entities can take effect immediately. Use operator judgment before boss fights and co-op play.", () =>
                        app.SpawnEntityNearPlayer(entry.Id, CatalogRules.Parse(quantity, 1), CatalogRules.Parse(level, 1)))).transform, 38);
                needsLayout = true;
                return;
            }
            // The preset is looked up by prefab Id, and each edit below saves it at once.
            var preset = SpawnPresets.Get(entry.Id);
            Field(L.T("ui.quality_scales_stats_without_overrides"), preset.quality.ToString(),
                v => { preset.quality = Mathf.Clamp(CatalogRules.Parse(v, preset.quality), 1, 6); SpawnPresets.Save(); },
                "1", 5);
            Note(details, L.T("ui.explicit_overrides_stay_fixed_vanilla"));
            ToggleRow(details, L.T("ui.no_crafter"), () => preset.noCrafter,
                v => { preset.noCrafter = v; SpawnPresets.Save(); }, null);
            if (!preset.noCrafter)
                Field(L.T("ui.crafter_name"), preset.crafter,
                    v => { preset.crafter = v; SpawnPresets.Save(); }, L.T("ui.your_character_name"), 30);
            Section(details, "Spawn destination");
            // Values 0 to 3 are written to ItemSpawnMode; the rebuild redraws the "Selected:"
            // prefix on the chosen button.
            foreach (var mode in new[]
            {
                new KeyValuePair<string, int>("Inventory", 0),
                new KeyValuePair<string, int>("Chest", 1),
                new KeyValuePair<string, int>("Ground", 2),
                new KeyValuePair<string, int>("On kill", 3)
            })
            {
                Fixed(ActionButton(details, (app.Phase.ItemSpawnMode == mode.Value ? "Selected: " : "") + mode.Key,
                    () => { app.Phase.ItemSpawnMode = mode.Value; Rebuild(); }).transform, 30);
            }
            // Mode 3 queues drops for a kill instead of spawning now, so only that mode offers the
            // repeat toggle and the queue label.
            if (app.Phase.ItemSpawnMode == 3)
                ToggleRow(details, L.T("ui.every_kill"), () => app.Phase.RepeatItemDrops,
                    v => app.Phase.SetRepeatItemDrops(v), null);
            Fixed(ActionButton(details,
                app.Phase.ItemSpawnMode == 3 ? "Queue item drop" : "Spawn item",
                () => { app.SpawnItemNearPlayer(entry.Id, CatalogRules.Parse(quantity, 1)); Rebuild(); }).transform, 40);
            if (app.Phase.OnKillDrops.Count > 0)
                Fixed(ActionButton(details, "Clear queued drops",
                    () => Confirm(L.T("ui.clear_death_drops"), L.T("ui.remove_the_queued_item_rules"),
                        () => app.Phase.ClearOnKillDrops())).transform, 32);
            // Turning editing on or off rebuilds so the override fields below appear or vanish.
            ToggleRow(details, L.T("ui.edit_before_spawn"), () => preset.enabled, v =>
            { preset.enabled = v; SpawnPresets.Save(); Rebuild(); }, null);
            if (preset.enabled)
            {
                Note(details, L.T("ui.blank_vanilla_overrides_0_to"));
                var e = preset.edits;
                // These names are read through reflection, so each one must match a public field
                // of ItemEdits, and the label dictionary must hold the same keys.
                string[] floats = { "weight", "armor", "block", "maxDurability", "knockback", "backstab" };
                foreach (var name in floats)
                {
                    var field = typeof(ItemEdits).GetField(name);
                    FloatField(new Dictionary<string, string> {
                        { "weight", L.T("ui.weight") }, { "armor", "Armor" }, { "block", "Block power" },
                        { "maxDurability", "Maximum durability" }, { "knockback", L.T("ui.knockback") },
                        { "backstab", L.T("ui.backstab_multiplier") }
                    }[name], (float)field.GetValue(e), v =>
                    {
                        field.SetValue(e, v);
                        // Any float edit marks the preset as carrying extra stats.
                        e.extraStats = true;
                        SpawnPresets.Save();
                    });
                }
                Section(details, L.T("ui.damage_types"));
                // Bit i of damageMask records that DamageFields[i] is overridden; an unset bit
                // shows as -1 in the field.
                for (int i = 0; i < SpawnPresets.DamageFields.Length; i++)
                {
                    // The copy gives each closure its own index instead of the shared loop
                    // variable.
                    int index = i;
                    var damageField = typeof(HitData.DamageTypes).GetField(SpawnPresets.DamageFields[i]);
                    // The label drops the first two characters of the reflected field name.
                    FloatField(damageField.Name.Substring(2), (e.damageMask & (1 << i)) != 0
                        ? (float)damageField.GetValue(e.damage) : -1f, v =>
                        {
                            // A negative value clears the override bit for that damage type,
                            // leaving the stored number in place.
                            if (v < 0f) e.damageMask &= ~(1 << index);
                            else
                            {
                                // DamageTypes is a struct, so it is boxed for FieldInfo.SetValue
                                // and the changed box is unboxed back into the preset.
                                object damage = e.damage;
                                damageField.SetValue(damage, v);
                                e.damage = (HitData.DamageTypes)damage;
                                e.damageMask |= 1 << index;
                            }
                            // The override stays on while any bit is set; for example mask 0b101
                            // keeps it on, and clearing both bits turns it off.
                            e.damageOverride = e.damageMask != 0;
                            SpawnPresets.Save();
                        });
                }
            }
            // After removing the preset the panel is redrawn, so SpawnPresets.Get supplies a fresh
            // preset for the entry.
            Fixed(ActionButton(details, "Reset this item", () =>
                Confirm("Reset " + entry.Name + "?", "Removes this item's saved preset.", () =>
                { SpawnPresets.Remove(entry.Id); ShowEntry(entry); })).transform, 32);
            Fixed(ActionButton(details, "Clear all presets", () =>
                Confirm("Clear all presets?", "Removes every saved item preset.", () =>
                { SpawnPresets.Clear(); ShowEntry(entry); })).transform, 32);
            needsLayout = true;
        }

        /// <summary>
        /// Same layout as BuildCatalog but split at 48 and 50 percent, wired to the VFX load and
        /// filter methods.
        /// </summary>
        void BuildVfxCatalog()
        {
            // Entity mode gives rows without icons the "E" placeholder.
            itemMode = false;
            catalogPage = 0;
            selectedEntry = null;
            var filter = InputBox(body, catalogQuery,
                v => { catalogQuery = v; catalogPage = 0; FilterVfxCatalog(); },
                "Search VFX / effect prefabs", 100);
            var filterRect = (RectTransform)filter.transform;
            filterRect.anchorMin = new Vector2(0f, 1f); filterRect.anchorMax = new Vector2(.48f, 1f);
            filterRect.pivot = new Vector2(0f, 1f); filterRect.sizeDelta = new Vector2(-10f, 38f);
            var left = Node(body, "Catalog list");
            left.anchorMin = Vector2.zero; left.anchorMax = new Vector2(.48f, 1f);
            left.offsetMin = new Vector2(0f, 40f); left.offsetMax = new Vector2(-10f, -50f);
            catalogScroll = Scroll(left, "VFX", out catalogList);
            Stretch(catalogScroll.transform, 0f, 0f, 0f, 0f);
            var bar = Node(body, "Page controls");
            bar.anchorMin = Vector2.zero; bar.anchorMax = new Vector2(.48f, 0f);
            bar.pivot = new Vector2(0f, 0f); bar.sizeDelta = new Vector2(-10f, 30f);
            catalogCount = Label(bar, "", 13, Muted);
            Stretch(catalogCount.rectTransform, 0f, 0f, 120f, 0f);
            previousPage = ActionButton(bar, "‹", () => { catalogPage--; FilterVfxCatalog(); }, "Previous page.", false);
            At(previousPage.transform, 210f, 0f, 32f, 30f);
            nextPage = ActionButton(bar, "›", () => { catalogPage++; FilterVfxCatalog(); }, "Next page.", false);
            At(nextPage.transform, 244f, 0f, 32f, 30f);
            // Reload rebuilds the shared catalog from the game's VFX list and refilters from the
            // current page.
            At(ActionButton(bar, "Reload", () => { LoadVfxCatalog(); FilterVfxCatalog(); }, "Refresh the VFX list from the game.", false).transform, 282f, 0f, 70f, 30f);
            details = Box(body, "Selection", new Color(.075f, .074f, .065f), false);
            details.anchorMin = new Vector2(.50f, 0f); details.anchorMax = Vector2.one;
            details.offsetMin = Vector2.zero; details.offsetMax = Vector2.zero;
            Stretch(Scroll(details, "VFX details", out var content).transform, 8f, 8f, 8f, 8f);
            details = content;
            LoadVfxCatalog();
            FilterVfxCatalog();
            ShowVfxEntry(null);
        }

        void LoadVfxCatalog()
        {
            catalog.Clear();
            // Each pair's key becomes the Id and its value the Name; the list is not re-sorted
            // here, so its order is the enumeration order.
            foreach (var entry in Release250.EnumerateVfx())
                catalog.Add(new Entry { Id = entry.Key, Name = entry.Value, Quality = 1 });
        }
    }
}
