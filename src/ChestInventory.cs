/*
 * Lets the player deposit bag items into nearby chests, withdraw from them, and count and consume
 * crafting materials held in them. Every operation starts from NearbyAccessible, which keeps
 * loaded containers within range that pass CanUse. CanUse may also claim network ownership of a
 * chest, so later calls work only on chests this client owns. Moves and removals go through the
 * game's Inventory methods, and each chest they change is then passed to Touch. The static fields
 * hold settings for deposit and withdraw, and crafting checks take their range from CraftRadius.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ValheimAdminMenu
{
    internal static class ChestInventory
    {
        /// <summary>
        /// Range for deposit and withdraw, and for crafting when no Phase is present. It is clamped
        /// at each use, so 80 acts as 50 and 0 acts as 1.
        /// </summary>
        internal static float Radius = 15f;
        /// <summary>
        /// When set, deposit leaves equipped items in the bag and counts them as skipped.
        /// </summary>
        internal static bool DepositSkipEquipped = true;
        /// <summary>
        /// When set, deposit moves only items whose type is Material and counts the others as
        /// skipped.
        /// </summary>
        internal static bool DepositMaterialsOnly;
        /// <summary>
        /// Text for withdraw, trimmed at use. Null or blank matches every item.
        /// </summary>
        internal static string WithdrawSearch = "";

        /// <summary>
        /// Returns chests in the order WorldTools.Loaded yields them. A missing player gives an
        /// empty list.
        /// </summary>
        internal static List<Container> NearbyAccessible(Player player, float radius)
        {
            var list = new List<Container>();
            if (!player) return list;
            long pid = player.GetPlayerID();
            Vector3 pos = player.transform.position;
            foreach (Container c in WorldTools.Loaded<Container>())
            {
                if (!c || !WorldTools.Nearby(c, pos, radius)) continue;
                // Distance is checked first, so ownership claims in CanUse reach only chests in
                // range.
                if (!CanUse(c, pid)) continue;
                list.Add(c);
            }
            return list;
        }

        /// <summary>
        /// Three gates in order: the guard stone check when the container asks for it, the
        /// container's CheckAccess for this player, then a valid network view owned by this client.
        /// </summary>
        internal static bool CanUse(Container container, long playerId)
        {
            if (!container) return false;
            if (container.m_checkGuardStone &&
                !PrivateArea.CheckAccess(container.transform.position, 0f, true, false))
                return false;
            // CheckAccess is reached by reflection, so the call is looked up by name and its
            // result is unboxed to a bool.
            try
            {
                var check = Reflection.Method(typeof(Container), "CheckAccess",
                    new[] { typeof(long) });
                bool ok = (bool)check.Invoke(container, new object[] { playerId });
                if (!ok) return false;
            }
            catch
            {
                // A failed lookup or call denies access rather than skipping the check.
                return false;
            }
            var nview = container.GetComponent<ZNetView>();
            if (!nview || !nview.IsValid()) return false;
            // Calling this has a side effect: it asks for network ownership of the chest, and
            // access is granted only if this client holds ownership afterwards. A chest that
            // another player has open (its owner marks it in use) is not taken from them.
            if (!nview.IsOwner() && nview.GetZDO().GetInt(ZDOVars.s_inUse) == 0) nview.ClaimOwnership();
            return nview.IsOwner();
        }

        /// <summary>
        /// Calls the inventory's Changed method with (true, false) so the game's change handling
        /// runs for a chest edited from outside. Errors are ignored, and the move already made
        /// stays in place.
        /// </summary>
        private static void Touch(Container container)
        {
            try
            {
                var inv = container.GetInventory();
                if (inv != null)
                    Reflection.Method(typeof(Inventory), "Changed",
                        new[] { typeof(bool), typeof(bool) }).Invoke(
                            inv, new object[] { true, false });
            }
            catch { }
        }

        /// <summary>
        /// Sums matching items over every accessible chest. A chest whose inventory throws adds
        /// nothing.
        /// </summary>
        internal static int CountNearby(Player player, string sharedName, int quality,
            float radius)
        {
            int n = 0;
            foreach (var c in NearbyAccessible(player, radius))
            {
                try
                {
                    Inventory inv = c.GetInventory();
                    if (inv != null) n += inv.CountItems(sharedName, quality, true);
                }
                catch { }
            }
            return n;
        }

        /// <summary>
        /// Takes from chests in list order until the amount is met. For example, asking for 10 from
        /// chests holding 4 and 8 takes 4, then 6, and returns 10.
        /// </summary>
        internal static int RemoveNearby(Player player, string sharedName, int amount,
            int quality, float radius)
        {
            // Zero or negative requests remove nothing and return 0.
            if (amount <= 0) return 0;
            int remaining = amount;
            foreach (var c in NearbyAccessible(player, radius))
            {
                if (remaining <= 0) break;
                try
                {
                    Inventory inv = c.GetInventory();
                    if (inv == null) continue;
                    int have = inv.CountItems(sharedName, quality, true);
                    if (have <= 0) continue;
                    int take = Math.Min(remaining, have);
                    inv.RemoveItem(sharedName, take, quality, true);
                    // Progress is measured by recounting after the removal, not by trusting take,
                    // so the total reflects what actually left the chest.
                    int after = inv.CountItems(sharedName, quality, true);
                    // Clamped so a count that did not drop is never treated as a negative removal.
                    int removed = Math.Max(0, have - after);
                    remaining -= removed;
                    Touch(c);
                }
                catch { }
            }
            // The amount actually removed, which is less than requested when the chests run short.
            return amount - remaining;
        }

        /// <summary>Moves the bag's items (only those <paramref name="only"/> accepts, when given) into the nearby chests.</summary>
        internal static void DepositNearby(Plugin app, Func<ItemDrop.ItemData, bool> only = null)
        {
            Player player = app.RequirePlayer();
            app.RequireWorld();
            // The clamped radius is used for the search and shown in every report.
            float r = Mathf.Clamp(Radius, 1f, 50f);
            var chests = NearbyAccessible(player, r);
            if (chests.Count == 0)
            {
                app.Report("No accessible nearby chests within " + r.ToString("0.#") + " m.");
                return;
            }
            Inventory src = player.GetInventory();
            // A copy is iterated because moving an item takes it out of the bag's own list.
            var items = src.GetAllItems().ToList();
            int moved = 0, stacks = 0, skipped = 0;
            foreach (ItemDrop.ItemData item in items)
            {
                if (item == null || item.m_shared == null) continue;
                if (only != null && !only(item)) continue;
                if (DepositSkipEquipped && player.IsItemEquiped(item)) { skipped++; continue; }
                if (DepositMaterialsOnly && item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Material)
                {
                    skipped++;
                    continue;
                }
                // Recorded before the move, since the item leaves the bag when it is moved.
                int before = item.m_stack;
                // Two passes per item. The first tries chests that already hold that item or have
                // free stack space for it, and the second tries any chest with room. Only whole
                // stacks move, so a stack no chest can fully take stays in the bag uncounted.
                if (TryMoveToChests(src, item, chests, true) ||
                    TryMoveToChests(src, item, chests, false))
                {
                    moved += before;
                    stacks++;
                }
            }
            app.Report("Deposited " + moved + " items (" + stacks + " stacks) into " +
                chests.Count + " chest(s) within " + r.ToString("0.#") + " m" +
                (skipped > 0 ? "; skipped " + skipped + "." : "."));
        }

        /// <summary>
        /// Moves whole matching stacks from each chest into the bag while they fit. A stack that
        /// cannot be added whole is left in its chest.
        /// </summary>
        internal static void WithdrawNearby(Plugin app)
        {
            Player player = app.RequirePlayer();
            app.RequireWorld();
            float r = Mathf.Clamp(Radius, 1f, 50f);
            var chests = NearbyAccessible(player, r);
            if (chests.Count == 0)
            {
                app.Report("No accessible nearby chests within " + r.ToString("0.#") + " m.");
                return;
            }
            Inventory dst = player.GetInventory();
            string filter = (WithdrawSearch ?? "").Trim();
            int moved = 0, stacks = 0;
            foreach (Container c in chests)
            {
                Inventory inv;
                try { inv = c.GetInventory(); } catch { continue; }
                if (inv == null) continue;
                // A copy is iterated because each move takes the item out of this chest's list.
                var items = inv.GetAllItems().ToList();
                foreach (ItemDrop.ItemData item in items)
                {
                    if (item == null || item.m_shared == null) continue;
                    if (!MatchesFilter(item, filter)) continue;
                    if (!dst.CanAddItem(item, item.m_stack)) continue;
                    int count = item.m_stack;
                    dst.MoveItemToThis(inv, item);
                    moved += count;
                    stacks++;
                }
                // Runs for each chest visited, even if nothing was moved from it.
                Touch(c);
            }
            app.Report("Withdrew " + moved + " items (" + stacks + " stacks) from " +
                chests.Count + " chest(s) within " + r.ToString("0.#") + " m" +
                (!string.IsNullOrEmpty(filter) ? " matching \"" + Rules.Text(filter, 240) + "\"." : "."));
        }

        /// <summary>
        /// Case-insensitive substring match against the raw shared name, the drop prefab's name,
        /// and the localized name. The localized name falls back to the raw name when no
        /// Localization instance exists.
        /// </summary>
        private static bool MatchesFilter(ItemDrop.ItemData item, string filter)
        {
            if (string.IsNullOrEmpty(filter)) return true;
            string name = item.m_shared.m_name ?? "";
            string prefab = item.m_dropPrefab ? item.m_dropPrefab.name : "";
            string localized = Localization.instance != null
                ? Localization.instance.Localize(name) : name;
            return name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 ||
                prefab.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 ||
                localized.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Gives the whole stack to the first chest that accepts it and returns true after that
        /// single move. An empty stack or no taker returns false.
        /// </summary>
        private static bool TryMoveToChests(Inventory from, ItemDrop.ItemData item,
            List<Container> chests, bool preferExisting)
        {
            if (item == null || item.m_stack <= 0) return false;
            foreach (Container c in chests)
            {
                Inventory to;
                try { to = c.GetInventory(); } catch { continue; }
                if (to == null) continue;
                if (preferExisting)
                {
                    // With preferExisting, a chest holding none of this name and quality and with
                    // no free stack space for it is passed over.
                    int existing = to.CountItems(item.m_shared.m_name, item.m_quality, true);
                    int space = to.FindFreeStackSpace(item.m_shared.m_name, item.m_worldLevel);
                    if (existing <= 0 && space <= 0) continue;
                }
                if (!to.CanAddItem(item, item.m_stack)) continue;
                to.MoveItemToThis(from, item);
                Touch(c);
                return true;
            }
            return false;
        }

        /// <summary>
        /// For each included requirement, the need is the per-craft amount times the craft count.
        /// For example, 5 per craft with amount 3 needs 15. The need is compared with the bag's
        /// count from CountQuality plus the chest count. Normal recipes need every requirement
        /// covered, while require-one-ingredient recipes need just one.
        /// </summary>
        internal static bool HaveRecipeMaterials(Player player, Recipe recipe,
            int qualityLevel, int amount)
        {
            if (!player || recipe == null || recipe.m_resources == null) return false;
            float r = CraftRadius();
            CraftingStation station = player.GetCurrentCraftingStation();
            foreach (Piece.Requirement req in recipe.m_resources)
            {
                if (!IncludeRequirement(req, station)) continue;
                string name = req.m_resItem.m_itemData.m_shared.m_name;
                int need = req.GetAmount(qualityLevel) * Math.Max(1, amount);
                if (need <= 0) continue;
                int have = CountQuality(player.GetInventory(), name) +
                    CountNearby(player, name, -1, r);
                if (recipe.m_requireOnlyOneIngredient)
                {
                    if (have >= need) return true;
                    continue;
                }
                if (have < need) return false;
            }
            // Reached only when the loop ends. A normal recipe has then passed every requirement,
            // including the case of none included, while a one-ingredient recipe has found none
            // sufficient.
            return !recipe.m_requireOnlyOneIngredient;
        }

        /// <summary>
        /// Checks the flat m_amount of each requirement against the bag plus the chests. Invalid
        /// requirements or non-positive amounts are skipped.
        /// </summary>
        internal static bool HavePieceMaterials(Player player, Piece piece)
        {
            if (!player || piece == null || piece.m_resources == null) return false;
            float r = CraftRadius();
            foreach (Piece.Requirement req in piece.m_resources)
            {
                if (req == null || req.m_resItem?.m_itemData?.m_shared == null || req.m_amount <= 0)
                    continue;
                string name = req.m_resItem.m_itemData.m_shared.m_name;
                int have = player.GetInventory().CountItems(name, -1, true) +
                    CountNearby(player, name, -1, r);
                if (have < req.m_amount) return false;
            }
            return true;
        }

        /// <summary>
        /// Takes each requirement from the bag first and from the chests only for the remainder,
        /// matching itemQuality in both. Sufficiency is not checked, so a shortfall simply leaves
        /// less removed.
        /// </summary>
        internal static void ConsumeCraftMaterials(Player player,
            Piece.Requirement[] requirements, int qualityLevel, int itemQuality, int multiplier)
        {
            if (!player || requirements == null) return;
            float r = CraftRadius();
            CraftingStation station = player.GetCurrentCraftingStation();
            Inventory playerInv = player.GetInventory();
            int chestUsed = 0;
            foreach (Piece.Requirement req in requirements)
            {
                if (!IncludeRequirement(req, station)) continue;
                string name = req.m_resItem.m_itemData.m_shared.m_name;
                int need = req.GetAmount(qualityLevel) * Math.Max(1, multiplier);
                if (need <= 0) continue;
                int fromPlayer = playerInv.CountItems(name, itemQuality, true);
                int take = Math.Min(need, fromPlayer);
                if (take > 0) playerInv.RemoveItem(name, take, itemQuality, true);
                // For example, a need of 8 with 3 in the bag takes 3 and asks the chests for 5.
                int still = need - take;
                if (still > 0)
                    chestUsed += RemoveNearby(player, name, still, itemQuality, r);
            }
            // A report is made only when the chests supplied something and a plugin instance
            // exists.
            if (chestUsed > 0 && Plugin.Instance)
                Plugin.Instance.Report("Craft used " + chestUsed + " material(s) from nearby chests.");
        }

        /// <summary>
        /// At a crafting station, a requirement counts only when its upgrader flag equals the
        /// station's. Away from a station, upgrader resources are excluded.
        /// </summary>
        private static bool IncludeRequirement(Piece.Requirement req, CraftingStation station)
        {
            if (req?.m_resItem?.m_itemData?.m_shared == null) return false;
            if (station && station.m_upgrader != req.m_upgraderResource) return false;
            if (!station && req.m_upgraderResource) return false;
            return true;
        }

        /// <summary>
        /// Returns the larger of two figures: the highest single-quality count for qualities 1 to
        /// 19, and the count made with quality -1.
        /// </summary>
        private static int CountQuality(Inventory inv, string name)
        {
            if (inv == null) return 0;
            int best = 0;
            for (int q = 1; q < 20; q++)
            {
                int c = inv.CountItems(name, q, true);
                if (c > best) best = c;
            }
            int any = inv.CountItems(name, -1, true);
            return Math.Max(best, any);
        }

        private static float CraftRadius()
        {
            PhaseFeatures p = Plugin.Instance?.Phase;
            // CraftChestRadius overrides Radius when present; either way the value is clamped to
            // 1–50 m.
            return Mathf.Clamp(p != null ? p.CraftChestRadius : Radius, 1f, 50f);
        }
    }
}
