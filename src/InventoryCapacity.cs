/*
 * Resizes the local player's inventory grid, adds rows to containers and scales the max stack size
 * of stackable items, with Harmony patches re-applying each change whenever the game spawns the
 * player, syncs the inventory size, wakes or opens a chest, or builds the item database. The
 * player resize clamps the wanted rows and columns, writes the row count as a unique key, and sets
 * the width by reflection. If the EquipmentAndQuickSlots type can be found, the height goes
 * through its reflected methods; otherwise it is set on the inventory directly. The GUI is then
 * resized, and items are dropped if the grid shrank. Chests and stack sizes both remember their
 * original values, so repeated applies start from those rather than from already edited numbers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace ValheimAdminMenu
{
    // Personal inventory size, extra chest rows and item stack sizes.
    internal static class InventoryCapacity
    {
        internal const int DefaultRows = 4;
        internal const int DefaultCols = 8;
        internal const int MinRows = 4;
        internal const int MaxRows = 12;
        internal const int MaxExtraCols = 4;
        internal const int MaxChestBonusRows = 8;
        internal const float MaxStackMult = 50f;
        internal const int MaxStackOverride = 9999;

        /// <summary>
        /// Gates all personal inventory resizing: while false, ApplyPlayerInventory returns at
        /// once, the spawn and size-sync patches skip it, and StatusLine reports the "off" form.
        /// </summary>
        internal static bool OverrideBagSize;
        internal static int PlayerExtraCols;
        internal static int ChestBonusRows;
        /// <summary>
        /// Any value above zero takes precedence over StackMult in both ApplyStackSizes and
        /// StatusLine.
        /// </summary>
        internal static int StackOverride;

        internal static int PlayerRows = DefaultRows;
        internal static float StackMult = 1f;

        /// <summary>
        /// Reflection handle on the inventory's width field; if the lookup comes back null,
        /// SetInventoryWidth does nothing.
        /// </summary>
        private static readonly FieldInfo InvWidthField = AccessTools.Field(typeof(Inventory), "m_width");

        /// <summary>
        /// Holds the max stack first seen for each shared item data, so a new multiplier scales
        /// from the original: original 20 at 2x gives 40, and switching to 3x then gives 60, not
        /// 120.
        /// </summary>
        private static readonly Dictionary<ItemDrop.ItemData.SharedData, int> OriginalStacks =
            new Dictionary<ItemDrop.ItemData.SharedData, int>();

        /// <summary>
        /// Weak-keyed, so an entry goes away with its container; it stores the height seen before
        /// any bonus was added.
        /// </summary>
        private static readonly ConditionalWeakTable<Container, ChestBase> ChestBases =
            new ConditionalWeakTable<Container, ChestBase>();

        private sealed class ChestBase
        {
            internal int Height;
        }

        private static void SetInventoryWidth(Inventory inv, int width)
        {
            if (inv == null || InvWidthField == null) return;
            // Skips the reflection write when the width already matches.
            if (inv.GetWidth() == width) return;
            InvWidthField.SetValue(inv, width);
        }

        // Only stack sizes are restored; the personal inventory size stays as it is.
        internal static void Reset()
        {
            RestoreStackSizes();
        }

        // Push current values into the game right now, with a status line.
        internal static void ApplyAll(bool notify = false)
        {
            ApplyStackSizes();
            if (OverrideBagSize) ApplyPlayerInventory();
            if (notify && Plugin.Instance)
                Plugin.Instance.Report(StatusLine());
        }

        internal static string StatusLine()
        {
            // The same clamps the apply methods use, so the line shows what is actually in effect:
            // ChestBonusRows 12 is shown as 8.
            int chests = Mathf.Clamp(ChestBonusRows, 0, MaxChestBonusRows);
            // Example: override 0 and StackMult 2.5 gives "2.5x", while StackMult 1.004 gives
            // "vanilla".
            string stack = StackOverride > 0
                ? "override " + StackOverride
                : Mathf.Abs(StackMult - 1f) < 0.01f ? "vanilla" : StackMult.ToString("0.##") + "x";
            if (!OverrideBagSize)
                return L.Tf("build.capacity_status_off", chests, stack);
            int cols = DefaultCols + Mathf.Clamp(PlayerExtraCols, 0, MaxExtraCols);
            int rows = Mathf.Clamp(PlayerRows, MinRows, MaxRows);
            return L.Tf("build.capacity_status", rows, cols, chests, stack);
        }

        internal static bool HasPlayerCustomSize { get { return OverrideBagSize; } }

        // EquipmentAndQuickSlots keeps rows of its own in the player inventory;
        // leave them out when comparing the grid size before and after.
        private const int EqsHiddenRows = 3;

        private static MethodInfo eqsSetBaseRows;
        private static MethodInfo eqsUpdateSlots;
        private static PropertyInfo eqsExtraRows;
        private static PropertyInfo eqsVisibleRows;

        /// <summary>
        /// Re-entry guard: a nested call made while an apply is running, such as from a size-sync
        /// postfix, returns without doing anything.
        /// </summary>
        private static int applyDepth;

        internal static void ApplyPlayerInventory(bool force = false)
        {
            if (!OverrideBagSize || applyDepth > 0) return;
            Player player = Player.m_localPlayer;
            if (player == null || player.IsDead()) return;
            Inventory inv = player.GetInventory();
            if (inv == null) return;

            applyDepth++;
            try
            {
                // Example: PlayerRows 20 and PlayerExtraCols 6 clamp to 12 rows and 8 + 4 = 12
                // columns.
                int wantRows = Mathf.Clamp(PlayerRows, MinRows, MaxRows);
                int wantCols = DefaultCols + Mathf.Clamp(PlayerExtraCols, 0, MaxExtraCols);
                int oldRows = inv.GetHeight();
                int oldCols = inv.GetWidth();

                bool eqsActive = EnsureEquipmentSlots();
                // With the extra mod active and 7 rows reported, the vanilla grid counts as 4; at
                // 3 rows or fewer the raw count is kept.
                int vanillaGridBefore = (eqsActive && oldRows > EqsHiddenRows) ? oldRows - EqsHiddenRows : oldRows;

                int equipmentExtra = 0;
                if (eqsActive && eqsExtraRows != null)
                {
                    try { equipmentExtra = Mathf.Max(0, (int)eqsExtraRows.GetValue(null, null)); }
                    catch { equipmentExtra = 0; }
                }

                // The extra mod adds its own rows on top, so only the remainder is requested as
                // base rows: want 6 with 2 extra gives 4, never fewer than 1.
                int baseRows = eqsActive
                    ? Mathf.Clamp(wantRows - equipmentExtra, 1, MaxRows)
                    : wantRows;

                // The stored key only holds 1 to 9 rows, so larger counts are capped here.
                WriteInvRows(player, Mathf.Min(baseRows, 9));
                SetInventoryWidth(inv, wantCols);

                int desiredVisibleRows = wantRows;
                if (eqsActive)
                {
                    // A failure is reported, but the width, GUI and drop steps still run.
                    try { eqsSetBaseRows.Invoke(null, new object[] { baseRows }); }
                    catch (Exception e) { Plugin.Instance?.Report("Equipment slot rows were not updated. " + e.Message); }

                    // The slot grid is repositioned only when the column count changed.
                    if (wantCols != oldCols && eqsUpdateSlots != null)
                    {
                        try { eqsUpdateSlots.Invoke(null, new object[] { true }); } catch { /* ignore */ }
                    }

                    if (eqsVisibleRows != null)
                    {
                        // If the property cannot be read, the visible rows are taken as base plus
                        // extra rows.
                        try { desiredVisibleRows = (int)eqsVisibleRows.GetValue(null, null); }
                        catch { desiredVisibleRows = baseRows + equipmentExtra; }
                    }
                    else
                        desiredVisibleRows = baseRows + equipmentExtra;
                }
                else if (oldRows != wantRows)
                    inv.SetHeight(wantRows);

                var gui = InventoryGui.instance;
                if (gui != null)
                {
                    // The GUI is resized only when the visible size differs from before, or when
                    // forced by the patches, and never below 4 rows.
                    bool sizeChanged = desiredVisibleRows != vanillaGridBefore || (!eqsActive && oldRows != wantRows);
                    if (force || sizeChanged)
                        gui.SetInventorySize(Mathf.Max(DefaultRows, desiredVisibleRows));
                }

                // A smaller grid drops the items that no longer have a slot.
                if (desiredVisibleRows < vanillaGridBefore || wantCols < oldCols)
                    player.DropInvalidItems();
            }
            finally
            {
                applyDepth--;
            }
        }

        private static bool EnsureEquipmentSlots()
        {
            // Lookups are cached after the first success; while the type is not found, the search
            // repeats on every call.
            if (eqsSetBaseRows != null) return true;
            Type eqs = AccessTools.TypeByName("EquipmentAndQuickSlots.Slots");
            if (eqs == null) return false;
            eqsSetBaseRows = AccessTools.Method(eqs, "SetBaseRows");
            eqsUpdateSlots = AccessTools.Method(eqs, "UpdateSlotsGridPosition");
            eqsExtraRows = AccessTools.Property(eqs, "ExtraRows");
            eqsVisibleRows = AccessTools.Property(eqs, "VisibleRows");
            return eqsSetBaseRows != null;
        }

        private static void WriteInvRows(Player player, int rows)
        {
            // Clamped to 1 to 9 and stored as text; no write happens when the saved value already
            // matches.
            string value = Mathf.Clamp(rows, 1, 9).ToString();
            try
            {
                if (player.TryGetUniqueKeyValue("invrows", out string existing) && existing == value)
                    return;
                player.AddUniqueKeyValue("invrows", value);
            }
            catch { /* key syncing is best-effort */ }
        }

        // Keep the extra rows whenever a chest wakes, refreshes its rows or is opened.
        internal static void EnsureChest(Container container)
        {
            if (container == null) return;
            int bonus = Mathf.Clamp(ChestBonusRows, 0, MaxChestBonusRows);
            // With no bonus, containers are left entirely as they are.
            if (bonus <= 0) return;
            if (!ChestBases.TryGetValue(container, out ChestBase baseInfo))
            {
                // The base is recorded only the first time a container is seen, so later calls
                // never add the bonus twice: base 2 with bonus 3 stays at 5 however often this
                // runs.
                baseInfo = new ChestBase { Height = Math.Max(1, container.m_height) };
                ChestBases.Add(container, baseInfo);
            }
            int want = baseInfo.Height + bonus;
            if (container.m_height != want) container.m_height = want;
            Inventory inv = container.GetInventory();
            if (inv == null) return;
            // The inventory height only ever grows here; a height already above the target is
            // kept.
            int grid = Math.Max(want, inv.GetHeight());
            if (inv.GetHeight() < grid) inv.SetHeight(grid);
        }

        // Scales or fixes the max stack size of every stackable item, remembering the originals.
        internal static void ApplyStackSizes()
        {
            // Example: StackMult 0.5 clamps to 1; with no override this restores the originals
            // instead of scaling.
            float mult = Mathf.Clamp(StackMult, 1f, MaxStackMult);
            int fixedMax = Mathf.Clamp(StackOverride, 0, MaxStackOverride);
            if (Mathf.Abs(mult - 1f) < 0.01f && fixedMax <= 0) { RestoreStackSizes(); return; }
            ObjectDB db = ObjectDB.instance;
            // Without a loaded item database nothing is scaled, and the database patches retry
            // once it exists.
            if (!db || db.m_items == null) return;
            foreach (GameObject go in db.m_items)
            {
                if (!go) continue;
                ItemDrop drop = go.GetComponent<ItemDrop>();
                ItemDrop.ItemData.SharedData shared = drop?.m_itemData?.m_shared;
                if (shared == null) continue;
                // Items whose original max stack is 1 are never scaled or recorded.
                int original = OriginalStacks.TryGetValue(shared, out int seen) ? seen : shared.m_maxStackSize;
                if (original <= 1) continue; // weapons stay 1
                OriginalStacks[shared] = original;
                // Example: original 50 at 2x gives 100, while an override of 500 sets every
                // stackable item to 500.
                int desired = fixedMax > 0
                    ? Mathf.Clamp(fixedMax, 1, MaxStackOverride)
                    : Mathf.Clamp(Mathf.RoundToInt(original * mult), 1, MaxStackOverride);
                if (shared.m_maxStackSize != desired) shared.m_maxStackSize = desired;
            }
        }

        internal static void RestoreStackSizes()
        {
            // Entries are kept after restoring, so a later apply still scales from the recorded
            // originals.
            if (OriginalStacks.Count == 0) return;
            foreach (KeyValuePair<ItemDrop.ItemData.SharedData, int> kv in OriginalStacks)
                if (kv.Key != null) kv.Key.m_maxStackSize = kv.Value;
        }
    }

    // The size edit has to run again whenever the inventory is (re)created
    // or resized: on spawn and on size sync.

    // Spawn: Valheim creates the inventory before OnSpawned, then we re-apply.
    [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
    internal static class InventoryCapacityOnSpawnPatch
    {
        /// <summary>
        /// Runs after other postfixes on spawn, so the custom size wins over theirs.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(Player __instance)
        {
            // Other players' spawns are ignored, so only the local inventory is touched.
            if (!Plugin.Instance || __instance != Player.m_localPlayer) return;
            InventoryCapacity.ApplyStackSizes();
            if (InventoryCapacity.HasPlayerCustomSize)
                InventoryCapacity.ApplyPlayerInventory(true);
        }
    }

    // Size sync: Valheim/EquipmentAndQuickSlots may write their own rows,
    // so re-assert ours right after the game processes it.
    [HarmonyPatch(typeof(Player), nameof(Player.SetInventorySize))]
    internal static class InventoryCapacitySetSizePatch
    {
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(Player __instance)
        {
            if (!Plugin.Instance || __instance != Player.m_localPlayer) return;
            if (InventoryCapacity.HasPlayerCustomSize)
                InventoryCapacity.ApplyPlayerInventory(true);
        }
    }

    // Chest height/stack patches.

    // Re-enlarge chests whenever they wake, refresh their rows or are opened.
    [HarmonyPatch(typeof(Container), "Awake")]
    internal static class InventoryCapacityContainerAwakePatch
    {
        /// <summary>
        /// Applied both before and after Awake, so the bonus holds whether Awake reads or resets
        /// the height.
        /// </summary>
        private static void Prefix(Container __instance) { if (__instance == null || InventoryCapacity.ChestBonusRows <= 0) return; InventoryCapacity.EnsureChest(__instance); }
        private static void Postfix(Container __instance) { if (__instance == null || InventoryCapacity.ChestBonusRows <= 0) return; InventoryCapacity.EnsureChest(__instance); }
    }

    [HarmonyPatch(typeof(Container), nameof(Container.UpdateRows))]
    internal static class InventoryCapacityContainerRowsPatch
    {
        /// <summary>
        /// Row refreshes recompute the height, so the bonus is re-asserted afterwards.
        /// </summary>
        private static void Postfix(Container __instance) { if (__instance == null || InventoryCapacity.ChestBonusRows <= 0) return; InventoryCapacity.EnsureChest(__instance); }
    }

    [HarmonyPatch(typeof(Container), nameof(Container.Interact))]
    internal static class InventoryCapacityContainerInteractPatch
    {
        /// <summary>
        /// Runs before opening, so the chest shows the enlarged grid.
        /// </summary>
        private static void Prefix(Container __instance) { if (__instance == null || InventoryCapacity.ChestBonusRows <= 0) return; InventoryCapacity.EnsureChest(__instance); }
    }

    // Stack size: re-apply whenever the item database is built or copied.
    [HarmonyPatch]
    internal static class InventoryCapacityObjectDbPatch
    {
        /// <summary>
        /// Both database setup paths are patched, so stack sizes follow whichever one built the
        /// items.
        /// </summary>
        private static IEnumerable<MethodBase> TargetMethods() => new[] { AccessTools.Method(typeof(ObjectDB), "Awake"), AccessTools.Method(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB)) };

        private static void Postfix() { if (!Plugin.Instance) return; InventoryCapacity.ApplyStackSizes(); }
    }
}
