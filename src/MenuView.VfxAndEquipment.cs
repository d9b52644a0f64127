/*
 * Builds several MenuView panels. There is a paged, searchable VFX catalog whose details pane
 * drives the VfxSuite settings, and an equipment page that edits the selected inventory item's
 * stats and can force it into another equipment slot. There are also dropdown sources for
 * languages, status effects, bookmarks, blueprints and foods. The panels share state with the rest
 * of the view through fields such as catalogPage, selectedEntry, editedItem and cosmeticSlot, and
 * most user actions set rebuild or needsLayout rather than redrawing in place. Every dropdown
 * source returns label/action pairs made by Choice, and a choice's action stores a selection or
 * applies a setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimAdminMenu;

internal sealed partial class MenuView
{
    // ─── VFX suite ───────────────────────────────────────────────────────

    private void FilterVfxCatalog()
    {
        // Unity's null check on the list widget makes this a no-op before the catalog UI exists.
        if (!catalogList) return;
        // Row widgets and catalogRows are emptied together, so ShowVfxEntry never recolors images
        // left over from a previous page or query.
        ClearHover(); Clear(catalogList);
        catalogRows.Clear();
        var matches = catalog.Where(e => CatalogRules.Matches(e.Id, e.Name, catalogQuery)).ToList();
        // Ceiling division by the page size of 80, with at least one page: 0 matches gives 1 page,
        // 80 gives 1 and 81 gives 2.
        int pages = Math.Max(1, (matches.Count + 80 - 1) / 80);
        // Clamping keeps a stale page index valid after the query narrows. For example, page index
        // 5 with 81 matches becomes index 1, the second and last page.
        catalogPage = Mathf.Clamp(catalogPage, 0, pages - 1);
        foreach (var row in matches.Skip(catalogPage*80).Take(80))
        {
            // The button has an empty caption, and the "FX" mark and the effect name are placed as
            // separate labels inside its rect.
            var button = ActionButton(catalogList, "", () => ShowVfxEntry(row));
            var rect = (RectTransform)button.transform; Fixed(rect, 48);
            var rowImage = (Image)button.targetGraphic;
            // Selection is compared by reference, not by id. The dark row color literal is
            // repeated in ShowVfxEntry, and the two must match for highlights to stay consistent.
            rowImage.color = ReferenceEquals(row, selectedEntry) ? Selected : new Color(0.115f,0.112f,0.098f);
            // Keeps each entry paired with its background image, so a new selection only recolors
            // rows instead of rebuilding the list.
            catalogRows.Add(new KeyValuePair<MenuView.Entry, UnityEngine.UI.Image>(row, rowImage));

            var mark = Label(rect, "FX", 16, GoldDim);
            At(mark.rectTransform, 10, 10, 36, 28);
            mark.alignment = TMPro.TextAlignmentOptions.Center;
            Stretch(Label(rect, row.Name, 16, Ink).rectTransform, 52, 5, 10, 10);
        }
        // The message tells an empty catalog apart from a query that matched nothing.
        if (matches.Count == 0)
        {
            var empty = Label(catalogList, catalog.Count == 0
                ? "VFX catalog empty. Enter a world and Reload." : "No matches.", 16, Muted);
            Fixed(empty.rectTransform, 60); empty.textWrappingMode = TMPro.TextWrappingModes.Normal;
        }
        // Shows the count and a 1-based page, e.g. "81 effects  ·  2 / 2".
        catalogCount.text = matches.Count + " effects  ·  " + (catalogPage + 1) + " / " + pages;
        previousPage.interactable = catalogPage > 0;
        nextPage.interactable = catalogPage + 1 < pages;
        // Every filter or page change scrolls back to the top, and the layout pass is deferred
        // through needsLayout.
        catalogScroll.verticalNormalizedPosition = 1f;
        needsLayout = true;
    }

    /// <summary>
    /// Rebuilds the details pane for one catalog entry, or, when entry is null, shows a help text
    /// with only the clear actions.
    /// </summary>
    private void ShowVfxEntry(MenuView.Entry entry)
    {
        ClearHover();
        selectedEntry = entry;
        Clear(details);
        // The kv.Value check skips row images destroyed since the list was built.
        foreach (var kv in catalogRows)
            if (kv.Value) kv.Value.color = ReferenceEquals(kv.Key, entry) ? Selected : new Color(0.115f,0.112f,0.098f);
        if (entry == null)
        {
            Note(details, "Search effects by name (particles, one-shots, and FX-style prefabs).");
            Note(details, "World spawns and attachments try to sync to other players when the effect supports it; otherwise they stay local.");
            Section(details, "Clear"); ActionRow(details, "Last world VFX", "Clear", VfxSuite.ClearLast, "Destroys the most recently spawned world effect.");
            ActionRow(details, "All VFX", "Clear all", () => VfxSuite.ClearAll(true), "Clears world spawns and all attachments.");
            return;
        }
        // The id is stored in VfxSuite before the rows that act on the current effect are built.
        VfxSuite.SelectedId = entry.Id;
        Section(details, entry.Name);
        Note(details, "World placement is for free-standing spawns. Attach to puts the effect on your character. One-shots replay until duration ends.");
        SliderRow(details, "Duration (s)", () => VfxSuite.Duration, v => VfxSuite.Duration = v, 0f, 300f, "0 = until cleared. Otherwise replays until the timer ends.");
        SliderRow(details, "Scale", () => VfxSuite.Scale, v => VfxSuite.Scale = v, 0.25f, 5f, "Visual scale of the effect (0.25-5x).");
        SliderRow(details, "Replay speed", () => VfxSuite.ReplaySpeed, v => VfxSuite.ReplaySpeed = v, 0.25f, 4f, "How fast one-shots re-trigger and particles play.");
        ToggleRow(details, "Do effect (gameplay)", () => VfxSuite.DoEffect, v => VfxSuite.DoEffect = v, "OFF (default) = visual only (no damage or status areas). ON keeps gameplay effects.");
        // Each choice sets the mode and then rebuilds the whole pane through
        // ShowVfxEntry(selectedEntry), so the labels and hints reflect the new mode.
        SelectRow(details, "World placement", () => VfxPlaceLabel(VfxSuite.PlaceMode), () => new[]{
            Choice("On ground", () => { VfxSuite.PlaceMode = VfxSuite.PlaceGround; ShowVfxEntry(selectedEntry); }),
            Choice("At crosshair", () => { VfxSuite.PlaceMode = VfxSuite.PlaceCrosshair; ShowVfxEntry(selectedEntry); }),
            Choice("At player", () => { VfxSuite.PlaceMode = VfxSuite.PlacePlayer; ShowVfxEntry(selectedEntry); })});
        SelectRow(details, "Attach to", () => VfxSuite.AttachLabel(VfxSuite.AttachMode), () => new[]{
            Choice("World spawn (no attach)", () => { VfxSuite.AttachMode = VfxSuite.AttachNone; ShowVfxEntry(selectedEntry); }),
            Choice("Right hand", () => { VfxSuite.AttachMode = VfxSuite.AttachRightHand; ShowVfxEntry(selectedEntry); }),
            Choice("Left hand", () => { VfxSuite.AttachMode = VfxSuite.AttachLeftHand; ShowVfxEntry(selectedEntry); }),
            Choice("Both hands", () => { VfxSuite.AttachMode = VfxSuite.AttachBothHands; ShowVfxEntry(selectedEntry); }),
            Choice("Feet", () => { VfxSuite.AttachMode = VfxSuite.AttachFeet; ShowVfxEntry(selectedEntry); }),
            Choice("Chest", () => { VfxSuite.AttachMode = VfxSuite.AttachChest; ShowVfxEntry(selectedEntry); }),
            Choice("Head", () => { VfxSuite.AttachMode = VfxSuite.AttachHead; ShowVfxEntry(selectedEntry); }),
            Choice("Back", () => { VfxSuite.AttachMode = VfxSuite.AttachBack; ShowVfxEntry(selectedEntry); }),
            Choice("Equipped weapon", () => { VfxSuite.AttachMode = VfxSuite.AttachWeapon; ShowVfxEntry(selectedEntry); }),
            Choice("Feet while moving", () => { VfxSuite.AttachMode = VfxSuite.AttachFeetMoving; ShowVfxEntry(selectedEntry); })});
        // The hint is picked once, from AttachMode at build time. It stays accurate because every
        // attach choice above rebuilds the pane.
        ActionRow(details, "Selected effect", "Spawn / attach",
            VfxSuite.SpawnOrAttachSelected, VfxSuite.AttachMode == VfxSuite.AttachNone
                ? "Spawns in the world at World placement."
                : "Attaches to the chosen point. Synced effects follow for other players; others stay local.");
        Section(details, "Clear");
        ActionRow(details, "Last world VFX", "Clear", VfxSuite.ClearLast, "Destroys the most recently spawned world effect.");
        ActionRow(details, "All VFX", "Clear all", () => VfxSuite.ClearAll(true), "Clears world spawns and all attachments.");
    }
    private static string VfxPlaceLabel(int mode) => VfxSuite.PlaceLabel(mode);

    // ─── Equipment ───────────────────────────────────────────────────────

    private void EquipmentPage(RectTransform page)
    {
        // The local player is only dereferenced after RequireCharacter reports true.
        if (!RequireCharacter(page)) return;
        EquipmentContent(page, Player.m_localPlayer.GetInventory().GetAllItems());
    }

    /// <summary>
    /// Builds the equipment page from the given inventory list. Field edits are held as strings in
    /// closures and only parsed and applied when "Save item" runs.
    /// </summary>
    private void EquipmentContent(RectTransform page, List<ItemDrop.ItemData> items)
    {
        Section(page, "Durability");
        ToggleRow(page, "Unlimited durability", () => app.Expansion.Durability,
            v => app.Expansion.Durability = v, "Keeps weapons, tools, and armor repaired.");
        Section(page, "Item editor");
        // Drops a selection that is no longer in the current inventory list, for example after the
        // item left the inventory.
        if (editedItem != null && !items.Contains(editedItem)) editedItem = null;
        Func<ItemDrop.ItemData,string> title = i =>
        {
            // Uses the raw m_name when localization is unavailable or yields an empty string or
            // one starting with "??".
            string name = Localization.instance != null ? Localization.instance.Localize(i.m_shared.m_name) : i.m_shared.m_name;
            if (string.IsNullOrEmpty(name) || name.StartsWith("??", StringComparison.Ordinal)) name = i.m_shared.m_name;
            // Appends the 1-based grid position to tell identical items apart; gridPos (0,2) gives
            // "[1, 3]".
            return name + " [" + (i.m_gridPos.x + 1) + ", " + (i.m_gridPos.y + 1) + "]";
        };
        SelectRow(page, "Inventory item", () => editedItem == null ? "Choose item" : title(editedItem),
            () => items.Select(i => Choice(title(i), () => { editedItem = i; rebuild = true; })));
        ActionRow(page, "Inventory list", "Refresh", () => rebuild = true, "Refreshes the inventory and displayed item values.");
        if (editedItem == null) return;
        ItemDrop.ItemData item = editedItem;
        ItemEdits loaded = ItemEditor.Read(item);
        // The JSON round-trip yields a separate copy, so toggling the damage override or other
        // edits before saving does not change the object returned by ItemEditor.Read.
        ItemEdits edits = loaded == null ? new ItemEdits() : JsonUtility.FromJson<ItemEdits>(JsonUtility.ToJson(loaded));
        var quality = item.m_quality.ToString();
        // Invariant culture keeps the decimal point as "." whatever the system locale, matching
        // the text that is parsed back on save.
        var durability = item.m_durability.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        Section(page, "Condition");
        Field(page, "Quality / refinement (1-99999)", quality, v => quality = v, "m_quality is a 32-bit int. Vanilla stations cap lower; Forge of Potential and this editor can set very high values. Armor/durability scale with quality unless overridden below.", 8);
        Field(page, "Current durability", durability, v => durability = v, "Remaining durability, clamped to the maximum when applied.", 16);
        Section(page, "Stat overrides");
        var values = new Dictionary<string,string>();
        // Each stat stores its text under its label. The save handler reads values back by the
        // same labels, so the keys used there must match these strings exactly.
        Action<string,float> stat = (n,v) => { values[n] = v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            Field(page, n, values[n], x => values[n] = x, "Enter -1 to use the item's original stat.", 16); };
        stat("Weight per item", edits.weight); stat("Armor", edits.armor); stat("Block power", edits.block); stat("Maximum durability", edits.maxDurability);
        Section(page, "Damage");
        ToggleRow(page, "Override damage", () => edits.damageOverride, v => edits.damageOverride = v, "Uses the entered base damage values for this item.");
        // Display and save both iterate this one array, so the fields shown and the fields written
        // are the same set in the same order.
        System.Reflection.FieldInfo[] damageFields = typeof(HitData.DamageTypes).GetFields()
            .Where(f => f.FieldType == typeof(float) && f.Name.StartsWith("m_", StringComparison.Ordinal)).ToArray();
        var damageValues = new Dictionary<string,string>();
        // Shows the saved override values when the override is on, otherwise the item's current
        // damage.
        HitData.DamageTypes source = edits.damageOverride ? edits.damage : item.GetDamage();
        foreach (System.Reflection.FieldInfo f in damageFields)
        {
            var key = f.Name; damageValues[key] = ((float)f.GetValue(source)).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            // The label drops the "m_" prefix and capitalizes the rest, e.g. "m_fire" becomes
            // "Fire".
            Field(page, char.ToUpperInvariant(key[2]) + key.Substring(3), damageValues[key], x => damageValues[key] = x, "Base damage amount before attack and resistance modifiers.", 16);
        }
        Section(page, "Apply changes");
        ActionRow(page, "Selected item", "Save item", () => {
            // Stat overrides accept -1 through 1000000. The field hint treats -1 as keeping the
            // item's original stat.
            edits.weight = Number(values["Weight per item"], "Weight", -1, 1000000);
            edits.armor = Number(values["Armor"], "Armor", -1, 1000000);
            edits.block = Number(values["Block power"], "Block", -1, 1000000);
            edits.maxDurability = Number(values["Maximum durability"], "Durability", -1, 1000000);
            // Held as object so the reflective SetValue calls all write into one instance, even if
            // DamageTypes is a value type; the cast afterward reads that instance back.
            object damages = new HitData.DamageTypes();
            foreach (System.Reflection.FieldInfo f in damageFields) f.SetValue(damages, Number(damageValues[f.Name], f.Name, 0, 1000000));
            edits.damage = (HitData.DamageTypes)damages;
            // Quality is parsed as a number, and a fractional value is then rejected: 3 passes,
            // while 3.5 throws.
            float q = Number(quality, "Quality", 1, 99999);
            if (q != (int)q) throw new ArgumentException("Quality must be a whole number.");
            // All parsing happens before Apply, so any invalid field throws before the item is
            // touched and before rebuild is set.
            ItemEditor.Apply(item, edits, Number(durability, "Durability", 0, 1000000), (int)q);
            rebuild = true;
        }, "Saves the changes on this item or stack.");
        // The Restore action clears the overrides and then rebuilds the page so the fields show
        // the restored values.
        DangerRow(page, "Original stats", "Restore", "Removes this item's stat overrides. Quality is kept.", () => { ItemEditor.Reset(item); rebuild = true; });
        // Force-equip: vanilla refuses to equip a wrong-category item (a hat
        // into the chest slot). Temporarily override the reported item type
        // while EquipItem runs, then restore it immediately.
        Section(page, L.T("ui.cosmetic_equip"));
        Note(page, L.T("ui.force_equip_the_selected_item"));
        // cosmeticSlot indexes both CosmeticSlotNames and CosmeticSlotTypes, so the two arrays
        // must stay parallel.
        SelectRow(page, L.T("ui.target_slot"), () => CosmeticSlotNames[cosmeticSlot],
            () => CosmeticSlotNames.Select((name, i) => Choice(name, () => { cosmeticSlot = i; rebuild = true; })));
        ActionRow(page, "Selected item", L.T("ui.force_equip"), () => {
            Player player = Player.m_localPlayer;
            // Fails with an exception instead of equipping when no local player exists.
            if (!player) throw new InvalidOperationException("No local player.");
            ItemDrop.ItemData.ItemType original = item.m_shared.m_itemType;
            try { item.m_shared.m_itemType = CosmeticSlotTypes[cosmeticSlot]; player.EquipItem(item, true); }
            finally { item.m_shared.m_itemType = original; }
            rebuild = true;
            // The title is computed after the original item type is restored.
            app.Report("Equipped " + title(item) + " as " + CosmeticSlotNames[cosmeticSlot] + ".");
        }, "Temporarily overrides the item type so the game accepts it in the chosen slot. The 3D model attaches to your character and is visible to all players.");
    }

    /// <summary>
    /// Builds the label/action pair used by every dropdown source in this view.
    /// </summary>
    private static KeyValuePair<string,Action> Choice(string label, Action action) => new(label, action);

    private IEnumerable<KeyValuePair<string, Action>> LanguageChoices(SettingsData d)
    {
        // Yields lazily, one choice per preferred locale code. Each lambda captures its own code
        // because foreach creates a fresh variable per iteration.
        foreach (string code in LocaleCodes.Preferences)
        {
            yield return Choice(LocaleCodes.DisplayName(code), () => {
                d.language = code;
                MenuLanguage.ApplyPreference(code);
                rebuild = true;
                // Stores the code in the settings, applies it, rebuilds the menu and reports the
                // change through a localized toast.
                app.Report(L.Tf("toast.menu_language", MenuLanguage.SettingsLabel(code)));
            });
        }
    }

    // ─── Powers ─────────────────────────────────────────────────────────

    /// <summary>Power selector dropdown: loc-resolved label.</summary>
    private static string PowerLabel(string name)
    {
        // A linear search by object name. The Unity truthiness check skips destroyed entries, and
        // an unknown name is returned unchanged.
        var se = ObjectDB.instance.m_StatusEffects.FirstOrDefault(e => e && e.name == name);
        if (!se) return name;
        string loc = Localization.instance != null ? Localization.instance.Localize(se.m_name) : se.m_name;
        // Keeps the raw name when the localized text is empty or still starts with "??" or "$",
        // i.e. was not resolved.
        return string.IsNullOrEmpty(loc) || loc.StartsWith("??", StringComparison.Ordinal) || loc.StartsWith("$", StringComparison.Ordinal) ? name : loc;
    }

    /// <summary>Dropdown label of a status effect.</summary>
    private static string StatusChoiceLabel(StatusEffect se) => FeatureSuite.StatusLabel(se);

    /// <summary>Status list filtered by a power search and ordered by the
    /// readable language label with one culture-aware comparison only.</summary>
    private IEnumerable<KeyValuePair<string, Action>> StatusChoices()
    {
        // Returns no choices while the object database or its status list is unavailable.
        if (!ObjectDB.instance || ObjectDB.instance.m_StatusEffects == null) return Enumerable.Empty<KeyValuePair<string, Action>>();
        // A null search is treated as empty, and an empty query keeps every named status effect.
        string query = (statusSearch ?? "").Trim();
        return ObjectDB.instance.m_StatusEffects
            .Where(se => se && !string.IsNullOrEmpty(se.name))
            .Where(se => string.IsNullOrEmpty(query) || CatalogRules.Matches(se.name, StatusChoiceLabel(se), query))
            .OrderBy(StatusChoiceLabel, StringComparer.CurrentCultureIgnoreCase)
            .Select(se => {
                // Copies the name into a local so the choice's action assigns that effect's name
                // to statusName.
                string name = se.name;
                return Choice(StatusChoiceLabel(se), () => statusName = name);
            });
    }

    // ─── Teleport / food choices (dropdown sources) ─────────────────────

    private IEnumerable<KeyValuePair<string, Action>> BookmarkChoices() =>
        TeleportBookmarks.List().OrderBy(e => e.name, StringComparer.CurrentCultureIgnoreCase)
            .Select(e => { string name = e.name; return Choice(name, () => selectedBookmark = name); });

    /// <summary>
    /// Blueprints keep the order returned by the store. The label adds the piece count, e.g. a
    /// blueprint named house with 42 pieces shows as "house (42)".
    /// </summary>
    private IEnumerable<KeyValuePair<string, Action>> BlueprintChoices() =>
        BlueprintStore.List()
            .Select(e => { string name = e.name; return Choice(name + " (" + e.pieceCount + ")", () => selectedBlueprint = name); });

    private IEnumerable<KeyValuePair<string, Action>> BlueprintImportChoices() =>
        BlueprintStore.ListExportFiles().Select(f => Choice(f, () => blueprintImport = f));

    /// <summary>Localised label for a food prefab. Only resolves a real,
    /// non-placeholder string — otherwise the raw prefab name stays visible.</summary>
    private static string FoodLabel(string prefab)
    {
        // A null prefab yields "", and an empty prefab or a missing database returns the prefab
        // text as given.
        if (string.IsNullOrEmpty(prefab) || !ObjectDB.instance) return prefab ?? "";
        var go = ObjectDB.instance.GetItemPrefab(prefab);
        // The null-conditional chain yields null when the prefab is missing or has no ItemDrop,
        // which falls back to the prefab name.
        var shared = go ? go.GetComponent<ItemDrop>()?.m_itemData?.m_shared : null;
        if (shared == null || string.IsNullOrEmpty(shared.m_name)) return prefab;
        if (Localization.instance == null) return prefab;
        string loc = Localization.instance.Localize(shared.m_name);
        return string.IsNullOrEmpty(loc) || loc.StartsWith("??", StringComparison.Ordinal) ? prefab : loc;
    }

    private IEnumerable<KeyValuePair<string, Action>> FoodChoices()
    {
        if (!ObjectDB.instance) return Enumerable.Empty<KeyValuePair<string, Action>>();
        // Keeps only live prefabs whose item data has a positive m_food value and a non-empty
        // name.
        return ObjectDB.instance.m_items.Where(go => go && (go.GetComponent<ItemDrop>()?.m_itemData?.m_shared is { } s && s.m_food > 0f) && !string.IsNullOrEmpty(go.name))
            // Ordinal dedupe of prefab names.
            .Select(go => go.name).Distinct(StringComparer.Ordinal)
            .OrderBy(FoodLabel, StringComparer.CurrentCultureIgnoreCase)
            .Select(name => Choice(FoodLabel(name), () => foodName = name));
    }
}
