/*
 * Reports the listed key items as present in the local player's inventory while the
 * bypassDungeonGates setting is on, so HaveItem checks for those keys pass without them. Other
 * inventories, other names and the setting being off all fall through to the original HaveItem.
 */
using System;
using HarmonyLib;
namespace ValheimAdminMenu
{
    [HarmonyPatch]
    internal static class GateBypass
    {
        [HarmonyPatch(typeof(Inventory), nameof(Inventory.HaveItem), new[] { typeof(string), typeof(bool) })]
        [HarmonyPrefix]
        private static bool BypassKeyRequirement(string name, ref bool __result, Inventory __instance)
        {
            if (!Plugin.Instance || !Plugin.Instance.Settings.Data.bypassDungeonGates) return true;
            if (Player.m_localPlayer && __instance == Player.m_localPlayer.GetInventory() && IsBypassKey(name))
            {
                __result = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Matches case-insensitively against both prefab names and their $-prefixed localization
        /// tokens.
        /// </summary>
        internal static bool IsBypassKey(string name)
        {
            return !string.IsNullOrEmpty(name) && BypassKeys.Contains(name);
        }

        private static readonly System.Collections.Generic.HashSet<string> BypassKeys = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "CryptKey", "$item_cryptkey", "Sealbreaker", "$item_sealbreaker"
        };
    }
}
