using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace ValheimAdminMenu
{
    /// <summary>
    /// While the open menu holds the input (Plugin.Capturing), every button and key the game
    /// reads through ZInput is up, so typing and clicking in the menu don't move or act. The
    /// menu and the hotkeys read UnityEngine.Input and keep working.
    /// </summary>
    [HarmonyPatch]
    internal static class BlockGameInputPatch
    {
        private static IEnumerable<MethodBase> TargetMethods() =>
            typeof(ZInput).GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Where(m => m.ReturnType == typeof(bool) && m.Name.StartsWith("Get", StringComparison.Ordinal));

        private static void Postfix(ref bool __result)
        {
            if (Plugin.Capturing) __result = false;
        }
    }
}
