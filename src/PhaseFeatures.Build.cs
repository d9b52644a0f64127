using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace ValheimAdminMenu
{
    internal sealed partial class PhaseFeatures
    {
        /// <summary>Metres per second the item magnet pulls a drop.</summary>
        internal const float MagnetSpeed = 10f;

        /// <summary>
        /// The item magnet pulls drops within MagnetRadius (1–50 m) toward the local player, whose
        /// auto pickup then takes them. Drops the bag can't take, and junk while the pickup filter
        /// is on, stay where they are.
        /// </summary>
        internal void TickLoot(Player player)
        {
            if (!ItemMagnet || !player || player.IsDead()) return;
            Vector3 center = player.transform.position + Vector3.up;
            float radius = Mathf.Clamp(MagnetRadius, 1f, 50f);
            foreach (ItemDrop drop in WorldTools.Loaded<ItemDrop>())
            {
                if (!drop.m_autoPickup || !WorldTools.Nearby(drop, center, radius) || AutoPickupFilter && Release250.IsJunk(drop.m_itemData)) continue;
                if (!player.GetInventory().CanAddItem(drop.m_itemData, 1)) continue;
                drop.transform.position = Vector3.MoveTowards(drop.transform.position, center, MagnetSpeed * Time.deltaTime);
            }
        }
    }

    /// <summary>Unlimited workbench range: the nearest loaded station of the asked kind counts as in range.</summary>
    [HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.HaveBuildStationInRange))]
    internal static class InfWorkbenchRadiusPatch
    {
        private static void Postfix(string name, Vector3 point, ref CraftingStation __result)
        {
            if (__result || Plugin.Instance?.Phase.InfWorkbenchRadius != true) return;
            __result = WorldTools.Loaded<CraftingStation>().Where(s => s.m_name == name)
                .OrderBy(s => (s.transform.position - point).sqrMagnitude).FirstOrDefault();
        }
    }

    /// <summary>The local player's carry limit times CarryMultiplier (1–100).</summary>
    [HarmonyPatch(typeof(Player), nameof(Player.GetMaxCarryWeight))]
    internal static class CarryMultiplierPatch
    {
        private static void Postfix(Player __instance, ref float __result)
        {
            if (Plugin.Instance && __instance == Player.m_localPlayer)
                __result *= Mathf.Clamp(Plugin.Instance.Phase.CarryMultiplier, 1f, 100f);
        }
    }

    /// <summary>
    /// Loot the local player picks up for the first time comes StackPickupMultiplier times over
    /// (1–10, rounded). An item that was carried before (m_pickedUp, e.g. dropped from a bag)
    /// keeps its stack, so dropping and picking up again multiplies nothing; nor does an item
    /// that doesn't stack.
    /// </summary>
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.Pickup))]
    internal static class StackPickupPatch
    {
        private static void Prefix(Humanoid __instance, GameObject go)
        {
            ItemDrop drop = go ? go.GetComponent<ItemDrop>() : null;
            if (!drop || drop.m_itemData.m_pickedUp || drop.m_itemData.m_shared.m_maxStackSize <= 1 || !Plugin.Instance || __instance != Player.m_localPlayer) return;
            float mult = Mathf.Clamp(Plugin.Instance.Phase.StackPickupMultiplier, 1f, 10f);
            drop.m_itemData.m_stack = Mathf.RoundToInt(drop.m_itemData.m_stack * mult);
        }
    }

    /// <summary>
    /// The pickup filter leaves junk (Release250.IsJunk) lying while the local player walks over
    /// it: those drops stop being auto pickup for the length of the call. Using one still picks it up.
    /// </summary>
    [HarmonyPatch(typeof(Player), "AutoPickup")]
    internal static class AutoPickupFilterPatch
    {
        private static void Prefix(Player __instance, out List<ItemDrop> __state)
        {
            __state = null;
            if (!Plugin.Instance || !Plugin.Instance.Phase.AutoPickupFilter || __instance != Player.m_localPlayer) return;
            __state = WorldTools.Loaded<ItemDrop>().Where(d => d.m_autoPickup && Release250.IsJunk(d.m_itemData)).ToList();
            foreach (ItemDrop drop in __state) drop.m_autoPickup = false;
        }

        private static void Finalizer(List<ItemDrop> __state)
        {
            if (__state == null) return;
            foreach (ItemDrop drop in __state)
                if (drop) drop.m_autoPickup = true;
        }
    }

    /// <summary>Unlimited stack split: splitting one of the local player's stacks leaves the source stack whole.</summary>
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.SplitStack))]
    internal static class InfStackSplitPatch
    {
        private static void Prefix(ItemDrop.ItemData item, out int __state)
        {
            __state = item != null ? item.m_stack : 0;
        }

        private static void Postfix(Inventory __instance, ItemDrop.ItemData item, bool __result, int __state)
        {
            if (__result && Plugin.Instance && Plugin.Instance.Phase.InfStackSplit && Player.m_localPlayer && __instance == Player.m_localPlayer.GetInventory())
                item.m_stack = __state;
        }
    }
}
