using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ValheimAdminMenu
{
    /// <summary>
    /// Stat overrides stored on an item's custom data under SpawnPresets.EditsKey, as ItemEdits
    /// JSON. The custom data dictionary is always replaced, never changed in place, because
    /// clones may share it.
    /// </summary>
    internal static class ItemEditor
    {
        /// <summary>
        /// Null when the item carries no overrides or they don't parse or validate.
        /// </summary>
        internal static ItemEdits Read(ItemDrop.ItemData item)
        {
            if (item?.m_customData == null || !item.m_customData.TryGetValue(SpawnPresets.EditsKey, out string json) ||
                string.IsNullOrWhiteSpace(json))
                return null;
            try
            {
                ItemEdits edits = JsonUtility.FromJson<ItemEdits>(json);
                return edits != null && edits.Valid() ? edits : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Durability is applied last and clamped to the new maximum, so it follows the new quality
        /// and a maximum durability override.
        /// </summary>
        internal static void Apply(ItemDrop.ItemData item, ItemEdits edits, float durability, int quality)
        {
            if (item == null) throw new ArgumentException("Choose an item first.");
            if (edits == null || !edits.Valid()) throw new ArgumentException("Invalid item stat overrides.");
            if (quality < 1 || quality > 99999) throw new ArgumentException("Quality must be between 1 and 99999.");
            if (!Rules.Finite(durability) || durability < 0f) throw new ArgumentException("Durability must be 0 or more.");
            var data = new Dictionary<string, string>(item.m_customData ?? new Dictionary<string, string>());
            data[SpawnPresets.EditsKey] = JsonUtility.ToJson(edits);
            item.m_customData = data;
            item.m_quality = quality;
            SpawnPresets.ApplyShared(item);
            item.m_durability = Mathf.Clamp(durability, 0f, item.GetMaxDurability());
            if (Plugin.Instance) Plugin.Instance.Report("Saved item changes.");
        }

        /// <summary>
        /// Removes every override and keeps the quality; durability is clamped to the restored
        /// maximum.
        /// </summary>
        internal static void Reset(ItemDrop.ItemData item)
        {
            if (item == null) throw new ArgumentException("Choose an item first.");
            var data = new Dictionary<string, string>(item.m_customData ?? new Dictionary<string, string>());
            data.Remove(SpawnPresets.EditsKey);
            item.m_customData = data;
            SpawnPresets.ApplyShared(item);
            item.m_durability = Mathf.Clamp(item.m_durability, 0f, item.GetMaxDurability());
            if (Plugin.Instance) Plugin.Instance.Report("Restored the original stats.");
        }
    }

    /// <summary>
    /// An item's stat overrides take effect where the game reads its stats. Explicit values stay
    /// fixed whatever the quality; weight is per item, so a stack weighs it times the stack.
    /// </summary>
    internal static class ItemEditStatPatches
    {
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetWeight)), HarmonyPostfix]
        static void Weight(ItemDrop.ItemData __instance, ref float __result)
        {
            if (ItemEditor.Read(__instance) is { weight: >= 0f } e) __result = e.weight * __instance.m_stack;
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetArmor)), HarmonyPostfix]
        static void Armor(ItemDrop.ItemData __instance, ref float __result)
        {
            if (ItemEditor.Read(__instance) is { armor: >= 0f } e) __result = e.armor;
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetBlockPower)), HarmonyPostfix]
        static void Block(ItemDrop.ItemData __instance, ref float __result)
        {
            if (ItemEditor.Read(__instance) is { block: >= 0f } e) __result = e.block;
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetMaxDurability), new[] { typeof(int) }), HarmonyPostfix]
        static void MaxDurability(ItemDrop.ItemData __instance, ref float __result)
        {
            if (ItemEditor.Read(__instance) is { maxDurability: >= 0f } e) __result = e.maxDurability;
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetDamage), new[] { typeof(int) }), HarmonyPostfix]
        static void Damage(ItemDrop.ItemData __instance, ref HitData.DamageTypes __result)
        {
            if (ItemEditor.Read(__instance) is ItemEdits e) __result = SpawnPresets.MergeDamage(__result, e);
        }
    }
}
