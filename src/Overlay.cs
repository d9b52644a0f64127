/*
 * Collects labelled entries for loaded world objects near the local player and draws them as
 * screen-space IMGUI labels, optionally turning ore deposits into map pins. Tick rebuilds the
 * entries list at most once per espRefresh seconds, and Draw runs every repaint over that cached
 * list, rechecking each entry's liveness, switch, filter, distance and screen position. Hidden
 * prefabs live in the saved settings as EspFilter records keyed by kind and prefab id; SyncFilters
 * rebuilds its lookup whenever the settings array reference changes, which is why Hide assigns a
 * new array rather than editing the old one. Catalog builds the sorted list of filterable prefabs
 * per kind.
 */
using HarmonyLib;
using Splatform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace ValheimAdminMenu
{
    // World overlay: labels for players, monsters and resource nodes around
    // the local player, drawn with IMGUI.
    internal sealed class Overlay
    {
        /// <summary>
        /// The integer value of each kind indexes Categories and data.colors and is stored in
        /// EspFilter.category, so reordering or inserting members shifts the meaning of saved
        /// settings.
        /// </summary>
        internal enum Kind { Player, Monster, Pickable, Deposit, Drop, POI, Tombstone, Container }
        /// <summary>
        /// One row of the filter catalogue; Tags holds the unlocalized name and the group, which is
        /// "" when no family matched.
        /// </summary>
        internal sealed class FilterOption
        {
            internal string Id;
            internal string Label;
            internal string Group;
            internal Kind Category;
            internal string[] Tags;
        }

        internal static string PrefabId(GameObject obj) => Utils.GetPrefabName(obj);
        /// <summary>
        /// The filters array last synced, compared by reference only, so edits made inside the same
        /// array are not picked up.
        /// </summary>
        private EspFilter[] loadedFilters;
        /// <summary>
        /// The kind prefix keeps one prefab id listed under two kinds apart; for example Monster
        /// with "Troll" gives "1:Troll".
        /// </summary>
        private static string FilterKey(Kind kind, string id) => ((int)kind) + ":" + id;
        /// <summary>
        /// Rebuilds the lookup only when the settings hold a different array; clearing hiddenSets
        /// as well makes the next HiddenIn call build fresh sets from the new array. Null filters
        /// and null prefab ids are skipped.
        /// </summary>
        private void SyncFilters()
        {
            var filters = app.Settings.Data.espFilters;
            if (filters == loadedFilters)
                return;
            loadedFilters = filters;
            ignored.Clear();
            hiddenSets.Clear();
            foreach (var filter in filters)
                if (filter != null && filter.prefab != null)
                    ignored.Add(FilterKey((Kind)filter.category, filter.prefab));
        }
        internal bool Hidden(Kind kind, string id)
        {
            // Syncing on every query lets a replaced settings array take effect without any
            // explicit notification.
            SyncFilters();
            return ignored.Contains(FilterKey(kind, id));
        }
        /// <summary>
        /// Keeps every non-null filter except those of this kind whose prefab is among ids, then
        /// re-adds one filter per id when value is true, so hiding twice never duplicates and value
        /// false unhides. Duplicate ids collapse through the HashSet.
        /// </summary>
        internal void Hide(Kind kind, IEnumerable<string> ids, bool value)
        {
            var chosen = new HashSet<string>(ids);
            var next = app.Settings.Data.espFilters.Where(f =>
                    f != null && (f.category != (int)kind || !chosen.Contains(f.prefab)))
                .ToList();
            if (value)
                next.AddRange(chosen.Select(id => new EspFilter
                {
                    category = (int)kind,
                    prefab = id
                }));
            app.Settings.Data.espFilters = next.ToArray();
            // Add drops hidden objects at scan time, so an unhidden object only appears after a
            // rescan; zero makes the next Tick rescan at once.
            nextScan = 0;
            app.Settings.Save(false);
        }
        private readonly Dictionary<string, FilterOption> filterCatalog = new Dictionary<string, FilterOption>();
        private readonly HashSet<string> ignored = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// The group is the first listed family the prefab id starts with, ignoring case:
        /// "GreydwarfShaman" gets "Greydwarf", while "Troll" gets "". A later registration under
        /// the same kind and id replaces an earlier one.
        /// </summary>
        private void Register(GameObject obj, string raw, Kind kind)
        {
            string id = PrefabId(obj);
            string group = "";
            if (kind == Kind.Monster)
                foreach (string name in new[] { "Greydwarf", "Draugr", "Skeleton", "Goblin", "Fuling", "Seeker", "Dverger", "Wolf", "Blob" })
                    if (id.StartsWith(name, StringComparison.OrdinalIgnoreCase))
                    {
                        group = name;
                        break;
                    }
            filterCatalog[FilterKey(kind, id)] = new FilterOption
            {
                Id = id,
                Label = Name(raw),
                Category = kind,
                Group = group,
                Tags = new[] { raw, group }
            };
        }
        /// <summary>
        /// Rebuilds the whole catalogue for every kind on each call, then returns only the
        /// requested kind sorted by label ignoring case. A prefab carrying several matching
        /// components registers under several kinds.
        /// </summary>
        internal List<FilterOption> Catalog(Kind kind)
        {
            filterCatalog.Clear();
            var prefabs = new List<GameObject>();
            if (ZNetScene.instance) prefabs.AddRange(ZNetScene.instance.m_prefabs);
            if (ObjectDB.instance) prefabs.AddRange(ObjectDB.instance.m_items);
            // Distinct drops a prefab that appears in both the scene prefab list and the item
            // list.
            foreach (var obj in prefabs.Where(p => p).Distinct())
            {
                var character = obj.GetComponent<Character>();
                if (character) Register(obj, character.m_name, character is Player ? Kind.Player : Kind.Monster);
                var pickable = obj.GetComponent<Pickable>();
                // A pickable is labelled by the shared name of the item it yields when that item
                // has ItemDrop data, otherwise by the object name.
                if (pickable) Register(obj, pickable.m_itemPrefab ? (pickable.m_itemPrefab.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_name ?? obj.name) : obj.name, Kind.Pickable);
                var drop = obj.GetComponent<ItemDrop>();
                if (drop) Register(obj, drop.m_itemData.m_shared.m_name, Kind.Drop);
                if (obj.GetComponent<TombStone>()) Register(obj, obj.name, Kind.Tombstone);
                // A container that is also a tombstone is listed only under Tombstone.
                if (obj.GetComponent<Container>() && !obj.GetComponent<TombStone>()) Register(obj, obj.GetComponent<Container>().GetHoverName(), Kind.Container);
                if (obj.GetComponent<Location>()) Register(obj, obj.name, Kind.POI);
                if (DepositObject(obj)) Register(obj, DepositName(obj), Kind.Deposit);
            }
            // Adds Location objects Unity has loaded outside the two prefab lists.
            foreach (var location in Resources.FindObjectsOfTypeAll<Location>())
                if (location) Register(location.gameObject, location.name, Kind.POI);
            // Saved filters whose prefab was not found still get a row labelled by their raw id,
            // so they can be unhidden from the catalogue.
            foreach (var filter in app.Settings.Data.espFilters.Where(f => f != null && f.category == (int)kind))
                if (!filterCatalog.ContainsKey(FilterKey(kind, filter.prefab)))
                    filterCatalog[FilterKey(kind, filter.prefab)] = new FilterOption
                    {
                        Id = filter.prefab,
                        Label = filter.prefab,
                        Group = "",
                        Category = kind
                    };
            return filterCatalog.Values.Where(f => f.Category == kind)
                .OrderBy(f => f.Label, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Per-kind switches indexed by (int)Kind; the array is the one stored in settings, so
        /// writes here change the saved data directly.
        /// </summary>
        internal bool[] Categories;
        internal float Radius { get => app.Settings.Data.espRadius; set => app.Settings.Data.espRadius = value; }
        internal int MaxLabels { get => app.Settings.Data.espMaxLabels; set => app.Settings.Data.espMaxLabels = value; }
        internal bool Enabled { get => app.Settings.Data.espEnabled; set => app.Settings.Data.espEnabled = value; }
        internal bool AutoPin { get => app.Settings.Data.espAutoPin; set => app.Settings.Data.espAutoPin = value; }
        private readonly Plugin app;
        /// <summary>
        /// Results of the last scan, nearest first as of that scan; Draw reads them between scans.
        /// </summary>
        private readonly List<Entry> entries = new List<Entry>();
        /// <summary>
        /// Screen rectangles, spacing included, already taken during the current Draw pass.
        /// </summary>
        private readonly List<Rect> occupied = new List<Rect>();
        /// <summary>
        /// Realtime after which Tick may rescan; zero means the next Tick rescans immediately.
        /// </summary>
        private float nextScan;
        /// <summary>
        /// Created on the first Draw and reused; font, size and colour are reapplied on every pass.
        /// </summary>
        private GUIStyle label;
        private Minimap pinMap;

        internal sealed class Entry
        {
            internal Component Object;
            internal string Label, Detail;
            internal Kind Category;
            internal float Distance;
        }

        /// <summary>
        /// Linking settings here makes Categories non-null before Tick or Draw index it.
        /// </summary>
        internal Overlay(Plugin app) { this.app = app; RelinkSettings(); }

        private static string Name(string raw)
        {
            // Localize needs the game's (non-static) Localization instance.
            string s = Localization.instance != null ? Localization.instance.Localize(raw) : raw;
            return Rules.Text(s, 55);
        }

        /// <summary>
        /// Does nothing when both the overlay and auto-pinning are off, when there is no local
        /// player, or before the refresh time. Characters are gathered whenever the overlay is on;
        /// pickables, drops, locations, tombstones and containers only when their switch is on. The
        /// seen set keeps one entry per GameObject across all passes of a scan.
        /// </summary>
        internal void Tick()
        {
            if ((!Enabled && !AutoPin) || !Player.m_localPlayer || Time.realtimeSinceStartup < nextScan)
                return;
            // The deadline is set before scanning: with espRefresh 2 at time 100, the next scan
            // waits until 102.
            nextScan = Time.realtimeSinceStartup + app.Settings.Data.espRefresh;
            entries.Clear();
            var seen = new HashSet<int>();
            Vector3 center = Player.m_localPlayer.transform.position;
            if (Enabled)
            {
                // Characters are added regardless of the Player and Monster switches, which Draw
                // applies, so toggling those shows results without a rescan, unlike the kinds
                // gated below.
                foreach (var character in Character.GetAllCharacters())
                {
                    if (!character || character == Player.m_localPlayer || character.IsDead()) continue;
                    var player = character as Player;
                    Add(character, player ? player.GetPlayerName() : character.m_name,
                        player ? Kind.Player : Kind.Monster, null, center, seen);
                }
                if (Categories[(int)Kind.Pickable])
                    foreach (var pickable in WorldTools.Loaded<Pickable>())
                        Add(pickable, pickable.GetHoverName(), Kind.Pickable, null, center, seen);
                if (Categories[(int)Kind.Drop])
                    foreach (var drop in WorldTools.Loaded<ItemDrop>())
                        Add(drop, drop.m_itemData.m_shared.m_name + " x" + drop.m_itemData.m_stack,
                            Kind.Drop, null, center, seen);
                // The squared-distance test skips far objects before the label work; Add still
                // applies WorldTools.Nearby to every object, including pickables and drops, which
                // skip this prefilter.
                float radiusSqr = Radius * Radius;
                if (Categories[(int)Kind.POI])
                    foreach (var poi in WorldTools.Loaded<Location>())
                    {
                        if (!poi || (poi.transform.position - center).sqrMagnitude > radiusSqr) continue;
                        Add(poi, poi.gameObject.name.Replace("(Clone)", "").Trim(), Kind.POI, null, center, seen);
                    }
                if (Categories[(int)Kind.Tombstone])
                    foreach (var stone in WorldTools.Loaded<TombStone>())
                    {
                        if (!stone || (stone.transform.position - center).sqrMagnitude > radiusSqr) continue;
                        Add(stone, stone.GetHoverName(), Kind.Tombstone, null, center, seen);
                    }
                if (Categories[(int)Kind.Container])
                    foreach (var chest in WorldTools.Loaded<Container>())
                    {
                        if (!chest || (chest.transform.position - center).sqrMagnitude > radiusSqr) continue;
                        string detail = ContainerLabel(chest);
                        // A null label means a tombstone or a destroyed chest, which are not shown
                        // as containers.
                        if (detail == null) continue;
                        Add(chest, detail, Kind.Container, ContainerItems(chest), center, seen);
                    }
            }
            // Ore is scanned even with the overlay off, for automatic pinning.
            if (AutoPin || Categories[(int)Kind.Deposit])
            {
                // Deposits are scanned when auto-pinning is on even if the Deposit switch is off;
                // Draw then hides those entries by the switch, but pinning still sees them.
                float radiusSqr = Radius * Radius;
                foreach (var rock in WorldTools.Loaded<MineRock>())
                {
                    if (!rock || (rock.transform.position - center).sqrMagnitude > radiusSqr) continue;
                    if (!IsDeposit(rock.name, rock.m_dropItems)) continue;
                    Add(rock, DepositName(rock.gameObject), Kind.Deposit, null, center, seen);
                }
                foreach (var rock in WorldTools.Loaded<MineRock5>())
                {
                    if (!rock || (rock.transform.position - center).sqrMagnitude > radiusSqr) continue;
                    if (!IsDeposit(rock.name, rock.m_dropItems)) continue;
                    Add(rock, DepositName(rock.gameObject), Kind.Deposit, null, center, seen);
                }
                // Mudpiles break into their ore — follow them too.
                foreach (var destructible in WorldTools.Loaded<Destructible>())
                {
                    if (!destructible || (destructible.transform.position - center).sqrMagnitude > radiusSqr) continue;
                    // The name test runs first because ResolveDepositName may follow spawn prefabs
                    // several levels deep.
                    if (!MightBeOre(destructible.name) || !DepositObject(destructible.gameObject)) continue;
                    Add(destructible, DepositName(destructible.gameObject), Kind.Deposit, null, center, seen);
                }
            }
            // Nearest-first order means the label cap and the overlap test in Draw favour close
            // objects, and auto-pinning spends its budget on the nearest deposits.
            entries.Sort((a, b) => a.Distance.CompareTo(b.Distance));
            // Ore seen live becomes map pins, named by what it yields.
            if (AutoPin && Minimap.instance)
            {
                pinMap = Minimap.instance;
                var pins = app.World.Pins();
                const int pinBudget = 500;
                int pinnedTotal = 0;
                // Pins from earlier scans that carry the prefix count toward the 500 budget, so
                // once it is reached no new deposit pins appear until RemovePins runs.
                for (int i = 0; i < pins.Count; i++)
                    if (pins[i] != null && pins[i].m_name != null && pins[i].m_name.StartsWith("[VAM] ", StringComparison.Ordinal)) pinnedTotal++;
                for (int i = 0; i < entries.Count; i++)
                {
                    var entry = entries[i];
                    if (entry.Category != Kind.Deposit || !entry.Object) continue;
                    if (pinnedTotal >= pinBudget) break;
                    Vector3 position = entry.Object.transform.position;
                    bool exists = false;
                    for (int j = 0; j < pins.Count; j++)
                        if ((pins[j].m_pos - position).sqrMagnitude < 16f) { exists = true; break; }
                    if (exists) continue;
                    // The "[VAM] " prefix is what the budget count and RemovePins match on.
                    var pin = pinMap.AddPin(position, Minimap.PinType.Icon3, "[VAM] " + entry.Label,
                        true, false, 0, default(PlatformUserID));
                    // Adding the new pin to the local list lets later deposits in the same pass
                    // within 4 units see it.
                    pins.Add(pin);
                    pinnedTotal++;
                }
            }
        }
        // Chest name for the overlay; null for tombstones and missing chests.
        private string ContainerLabel(Container chest)
        {
            // A hover name that throws or is blank falls back to the prefab id.
            if (!chest || chest.GetComponent<TombStone>()) return null;
            string name;
            try { name = chest.GetHoverName(); }
            catch { name = ""; }
            if (string.IsNullOrWhiteSpace(name)) name = PrefabId(chest.gameObject);
            // The item count joins the name only when counting is on and the
            // item list is off.
            if (!app.Settings.Data.espContainerCount || app.Settings.Data.espContainerItems) return name;
            int count = 0;
            try
            {
                var inv = chest.GetInventory();
                if (inv != null) count = inv.NrOfItems();
            }
            catch { }
            return name + "  " + count;
        }
        /// <summary>
        /// Returns null, meaning no detail line, when the item list is off or the inventory cannot
        /// be read; "(empty)" when no usable items exist; otherwise one "name xstack" line per item
        /// up to the cap, then "...".
        /// </summary>
        private string ContainerItems(Container chest)
        {
            if (!chest || !app.Settings.Data.espContainerItems) return null;
            Inventory inv = null;
            try { inv = chest.GetInventory(); }
            catch { return null; }
            if (inv == null) return null;
            List<ItemDrop.ItemData> items = null;
            try { items = inv.GetAllItems(); }
            catch { return null; }
            if (items == null || items.Count == 0) return "(empty)";
            var sb = new StringBuilder();
            int line = 0;
            // The line cap never exceeds the chest's slot count.
            int capacity = ChestSlots(inv);
            // With espContainerLines 10 in a 5 by 4 chest the cap is 10; a setting of 30 gives 20,
            // and 0 gives 1.
            int cap = Mathf.Clamp(app.Settings.Data.espContainerLines, 1, capacity);
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (item == null || item.m_shared == null) continue;
                // "..." is added only when another usable item exists past the cap.
                if (line >= cap)
                {
                    sb.Append('\n').Append("...");
                    break;
                }
                if (line > 0) sb.Append('\n');
                sb.Append(Name(item.m_shared.m_name)).Append(" x").Append(item.m_stack);
                line++;
            }
            // When every item lacked shared data nothing was written, so the result is "(empty)".
            return line > 0 ? sb.ToString() : "(empty)";
        }

        /// <summary>
        /// Width times height clamped to 1..64; non-positive dimensions or a failed read give 64.
        /// An 8 by 4 inventory gives 32.
        /// </summary>
        private static int ChestSlots(Inventory inv)
        {
            int slots = 64;
            try
            {
                int w = inv.GetWidth();
                int h = inv.GetHeight();
                if (w > 0 && h > 0) slots = w * h;
            }
            catch { }
            return Mathf.Clamp(slots, 1, 64);
        }

        // Cheap prefilter — most Destructibles are trees and flowers, and
        // running the full ore analysis on all of them every scan is costly.
        private static bool MightBeOre(string name)
        {
            // Plain substring tests, case-sensitive only for "MineRock"; a short fragment such as
            // "tin" matches many unrelated names, which the full DepositObject check then rejects.
            if (string.IsNullOrEmpty(name)) return false;
            return name.IndexOf("MineRock", StringComparison.Ordinal) >= 0
                   || name.IndexOf("mudpile", StringComparison.OrdinalIgnoreCase) >= 0
                   || name.IndexOf("tin", StringComparison.OrdinalIgnoreCase) >= 0
                   || name.IndexOf("copper", StringComparison.OrdinalIgnoreCase) >= 0
                   || name.IndexOf("silver", StringComparison.OrdinalIgnoreCase) >= 0
                   || name.IndexOf("iron", StringComparison.OrdinalIgnoreCase) >= 0
                   || name.IndexOf("flametal", StringComparison.OrdinalIgnoreCase) >= 0
                   || name.IndexOf("obsidian", StringComparison.OrdinalIgnoreCase) >= 0;
        }
        /// <summary>
        /// True when DepositResource finds either an ore drop or a recognised node name.
        /// </summary>
        private static bool IsDeposit(string name, DropTable table)
        {
            return DepositResource(name, table) != null;
        }

        /// <summary>
        /// The first drop whose item prefab id OreItemLabel accepts decides the result: that item's
        /// shared name, or the OreItemLabel when the name is blank. Without a table or any such
        /// drop, the node name goes to OreNodeLabel, which may also return null.
        /// </summary>
        private static string DepositResource(string name, DropTable table)
        {
            if (table?.m_drops != null)
                foreach (var drop in table.m_drops)
                {
                    if (!drop.m_item) continue;
                    if (NaturalCatalogRules.OreItemLabel(PrefabId(drop.m_item)) == null) continue;
                    string itemName = drop.m_item.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_name;
                    return string.IsNullOrWhiteSpace(itemName)
                        ? NaturalCatalogRules.OreItemLabel(PrefabId(drop.m_item))
                        : itemName;
                }
            return NaturalCatalogRules.OreNodeLabel(name);
        }

        // Broken deposit nodes (mudpiles, destroyed rocks) may have no drop
        // table — what they hide is in what the Destructible spawns.
        internal static bool DepositObject(GameObject obj, int depth = 0)
        {
            // Uses the same resolution as DepositName, so any object accepted here gets a resource
            // name there rather than the prefab-id fallback.
            return ResolveDepositName(obj, depth) != null;
        }

        // Returns null for anything that does not yield a tracked resource.
        // Destructibles are followed into what they spawn, up to three levels.
        private static string ResolveDepositName(GameObject obj, int depth)
        {
            // Depths 0 to 3 are examined and depth 4 returns null, which also ends a chain of
            // prefabs that spawn each other; an unset spawn prefab returns null as well.
            if (!obj || depth > 3) return null;
            var rock = obj.GetComponent<MineRock>();
            var rock5 = obj.GetComponent<MineRock5>();
            // MineRock is tried first, then MineRock5, then DropOnDestroyed; the first non-null
            // resource wins.
            string resource = rock ? DepositResource(obj.name, rock.m_dropItems) : null;
            if (resource == null && rock5)
                resource = DepositResource(obj.name, rock5.m_dropItems);
            if (resource == null)
            {
                var drop = obj.GetComponent<DropOnDestroyed>();
                if (drop) resource = DepositResource(obj.name, drop.m_dropWhenDestroyed);
            }
            if (resource != null) return resource;
            var destructible = obj.GetComponent<Destructible>();
            if (destructible)
            {
                // The prefab spawned on destruction is tried before the one spawned on damage.
                resource = ResolveDepositName(destructible.m_spawnWhenDestroyed, depth + 1)
                           ?? ResolveDepositName(destructible.m_spawnWhenDamaged, depth + 1);
                if (resource != null) return resource;
            }
            // A spawned object is judged as an item by its prefab id, while the starting object is
            // judged as a node by its name.
            if (depth > 0)
                return NaturalCatalogRules.OreItemLabel(PrefabId(obj));
            return NaturalCatalogRules.OreNodeLabel(obj.name);
        }

        private static string DepositName(GameObject obj)
        {
            // Objects with no resolvable resource are named by their prefab id.
            return ResolveDepositName(obj, 0) ?? PrefabId(obj);
        }

        // Manual cleanup of deposit pins. All VAM-created pins carry the prefix.
        internal void RemovePins()
        {
            // Only pins whose name starts with "[VAM] " are removed; with auto-pinning still on,
            // the next Tick pins deposits in range again.
            if (!Minimap.instance) return;
            var pins = app.World.Pins();
            int removed = 0;
            for (int i = pins.Count - 1; i >= 0; i--)
            {
                var pin = pins[i];
                if (pin != null && pin.m_name != null && pin.m_name.StartsWith("[VAM] ", StringComparison.Ordinal))
                {
                    Minimap.instance.RemovePin(pin);
                    removed++;
                }
            }
            app.Report("Removed " + removed + " VAM deposit pins. Disable automatic pinning to keep them removed.");
        }

        // x/y is the label's visual centre. The bounds are expanded around
        // that centre by the spacing on every side.
        internal static Rect LabelBounds(float x, float y, float width, float height, float spacing)
        {
            // The rectangle is centred on x,y and grown by spacing on each side: x 100, y 50,
            // width 40, height 20, spacing 2 gives Rect(78, 38, 44, 24).
            return new Rect(x - width / 2f - spacing, y - height / 2f - spacing, width + spacing * 2f, height + spacing * 2f);
        }

        /// <summary>
        /// Draws only on Repaint events. Each cached entry is rechecked for a live object, its
        /// kind's switch, the hidden filters, the current radius, since the player may have moved
        /// since the scan, and a position on screen; the text is measured and placed, an
        /// overlapping label may be skipped, then the background, outline and coloured text are
        /// drawn until MaxLabels labels are shown.
        /// </summary>
        internal void Draw()
        {
            // Hidden on the title screen already (no player). Players can hide
            // the world overlay while the main menu is open.
            SettingsData data = app.Settings.Data;
            if (!Enabled || entries.Count == 0 || !Player.m_localPlayer ||
                Event.current.type != EventType.Repaint ||
                (data.espHideInMenu && app.Open)) return;
            Camera cam = Camera.main;
            if (!cam) return;
            if (label == null)
                label = new GUIStyle
                {
                    alignment = TextAnchor.MiddleCenter,
                    richText = false,
                    padding = new RectOffset()
                };
            // Font, size and colour are set on every pass so settings changes apply at once.
            label.font = GUI.skin.font;
            label.fontSize = data.espFont;
            label.normal.textColor = Color.white;
            occupied.Clear();
            int drawn = 0;
            // The colours are restored in finally so an exception partway through the loop does
            // not leave later IMGUI drawing tinted.
            Color saved = GUI.color, savedContent = GUI.contentColor, savedBackground = GUI.backgroundColor;
            // Keep the overlay text immune to the game's global colour state.
            Color renderColor = Color.white;
            GUI.backgroundColor = renderColor;
            GUI.contentColor = renderColor;
            float radiusSqr = Radius * Radius;
            Vector3 playerPosition = Player.m_localPlayer.transform.position;
            try
            {
            for (int i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                // Hidden is checked again so a newly hidden prefab disappears before the next
                // rescan.
                if (!entry.Object || !Categories[(int)entry.Category] ||
                    Hidden(entry.Category, PrefabId(entry.Object.gameObject))) continue;
                Vector3 position = entry.Object.transform.position;
                float distanceSqr = (playerPosition - position).sqrMagnitude;
                if (distanceSqr > radiusSqr) continue;
                float distance = Mathf.Sqrt(distanceSqr);
                // The anchor sits one unit above the object's pivot; a z at or below 0 means it is
                // behind the camera.
                Vector3 screen = cam.WorldToScreenPoint(position + Vector3.up);
                if (screen.z <= 0 || screen.x < 0 || screen.x > Screen.width || screen.y < 0 || screen.y > Screen.height) continue;
                string text = entry.Label + (data.espDistance ? "  " + distance.ToString("0") + "m" : "");
                if (!string.IsNullOrEmpty(entry.Detail)) text += "\n" + entry.Detail;
                // Labels with a detail list hang below the anchor instead of
                // being centred on it.
                bool wide = !string.IsNullOrEmpty(entry.Detail);
                label.wordWrap = false;
                label.alignment = wide ? TextAnchor.UpperCenter : TextAnchor.MiddleCenter;
                float textWidth = 0, textHeight = 0;
                string[] lines = text.Split('\n');
                for (int line = 0; line < lines.Length; line++)
                {
                    // Empty lines are measured as a space so they still add a line's height.
                    Vector2 measured = label.CalcSize(new GUIContent(lines[line].Length == 0 ? " " : lines[line]));
                    if (measured.x > textWidth) textWidth = measured.x;
                    textHeight += measured.y;
                }
                Vector2 size = new Vector2(textWidth, textHeight);
                // Screen points count y from the bottom and GUI from the top: with a height of
                // 1080, a screen y of 700 and an offset of 10, the anchor sits at 390.
                float centerY = Screen.height - screen.y + data.espOffset;
                // Labels with a detail list put their top edge at the anchor; others are centred
                // on it. Both get 8 pixels of extra width and 2 of height.
                var bounds = wide
                    ? new Rect(screen.x - (size.x + 8f) / 2, centerY, size.x + 8f, size.y + 2f)
                    : LabelBounds(screen.x, centerY, size.x + 8f, size.y + 2f, 0);
                var expanded = LabelBounds(bounds.center.x, bounds.center.y, bounds.width, bounds.height, data.espSpacing);
                // Rectangles are recorded even with overlap avoidance off but only consulted when
                // it is on; because entries come nearest first, a farther label that touches a
                // nearer one is skipped whole.
                if (data.espAvoidOverlap && OverlapsOccupied(expanded)) continue;
                occupied.Add(expanded);
                if (data.espBackground)
                {
                    GUI.color = new Color(0.025f, 0.040f, 0.045f, data.espOpacity);
                    GUI.DrawTexture(bounds, Texture2D.whiteTexture);
                }
                if (data.espOutline)
                {
                    GUI.color = new Color(0, 0, 0, 0.85f);
                    // The text is drawn four times in near-black at one-pixel offsets, then in
                    // colour on top.
                    for (int o = 0; o < OutlineOffsets.Length; o++)
                        GUI.Label(new Rect(bounds.position + OutlineOffsets[o], bounds.size), text, label);
                }
                // data.colors is indexed by kind, so it needs one entry per kind, which
                // RebuildColors restores.
                GUI.color = data.colors[(int)entry.Category];
                GUI.Label(bounds, text, label);
                // Only labels actually drawn count toward the cap; with MaxLabels 0 or less the
                // loop still stops after one label.
                if (++drawn >= MaxLabels) break;
            }
            }
            finally
            {
                GUI.color = saved;
                GUI.contentColor = savedContent;
                GUI.backgroundColor = savedBackground;
            }
        }

        private static readonly Vector2[] OutlineOffsets = { new Vector2(-1, 0), new Vector2(1, 0), new Vector2(0, -1), new Vector2(0, 1) };

        private bool OverlapsOccupied(Rect bounds)
        {
            for (int i = 0; i < occupied.Count; i++)
                if (occupied[i].Overlaps(bounds)) return true;
            return false;
        }

        /// <summary>
        /// Drops cached labels and forces a rescan on the next Tick; pins and filters are left as
        /// they are.
        /// </summary>
        internal void Clear()
        {
            entries.Clear();
            occupied.Clear();
            pinMap = null;
            nextScan = 0;
        }

        /// <summary>
        /// Entries from the last scan, including ones Draw would skip.
        /// </summary>
        internal int CachedCount => entries.Count;

        /// <summary>
        /// Rejects destroyed objects, empty names, hidden prefabs, objects outside
        /// WorldTools.Nearby, additions once 4000 entries exist, and GameObjects already added this
        /// scan. Because seen.Add is tested last, an object is only marked seen when it is actually
        /// added. The label is localized once here, and the distance is measured from the scan
        /// centre.
        /// </summary>
        private void Add(Component obj, string name, Kind kind, string detail, Vector3 center, HashSet<int> seen)
        {
            if (!obj || string.IsNullOrEmpty(name) || Hidden(kind, PrefabId(obj.gameObject)) ||
                !WorldTools.Nearby(obj, center, Radius) || entries.Count >= 4000 || !seen.Add(obj.gameObject.GetInstanceID())) return;
            entries.Add(new Entry
            {
                Object = obj,
                Label = Name(name),
                Detail = detail,
                Category = kind,
                Distance = Vector3.Distance(center, obj.transform.position)
            });
        }

        /// <summary>
        /// The live set of hidden prefab ids of one kind; Plugin.OnEspFiltersChanged saves it.
        /// </summary>
        internal ISet<string> HiddenIn(Kind kind)
        {
            // The set is cached per kind and returned again until the filters array is replaced;
            // then SyncFilters clears the cache and the next call builds a new set. Hidden reads
            // the separate ignored set, not these sets.
            SyncFilters();
            if (!hiddenSets.TryGetValue(kind, out var set))
                hiddenSets[kind] = set = new HashSet<string>(loadedFilters
                    .Where(f => f != null && f.prefab != null && f.category == (int)kind).Select(f => f.prefab), StringComparer.Ordinal);
            return set;
        }
        private readonly Dictionary<Kind, HashSet<string>> hiddenSets = new Dictionary<Kind, HashSet<string>>();

        /// <summary>
        /// Gives the saved colours one entry per kind again, filling missing ones with defaults.
        /// </summary>
        internal void RebuildColors()
        {
            SettingsData data = app.Settings.Data;
            // Draw indexes the colours by (int)Kind, so a saved array shorter than the number of
            // kinds must be completed before drawing.
            data.colors = SettingsData.Complete(data.colors, SettingsData.DefaultColors());
        }

        /// <summary>
        /// Points Categories at the saved switches (Settings.Load gives them one per kind);
        /// Enabled, Radius, MaxLabels and AutoPin read and write the saved settings directly.
        /// </summary>
        internal void RelinkSettings()
        {
            // Categories shares the settings array reference, so this must run again whenever the
            // settings replace espCategories, or the switches stay bound to the old array.
            Categories = app.Settings.Data.espCategories;
        }
    }
}
