/*
 * Runs after the game's Localization.SetupLanguage so an auto menu language follows the change.
 */
using HarmonyLib;

namespace ValheimAdminMenu
{
    [HarmonyPatch(typeof(Localization), "SetupLanguage")]
    internal static class MenuLanguageValheimPatch
    {
        private static void Postfix()
        {
            MenuLanguage.OnValheimLanguageChanged();
        }
    }
}
