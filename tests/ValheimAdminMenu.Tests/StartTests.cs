/*
 * Checks that starting the plugin applies every Harmony patch class in its assembly, and that
 * Plugin reports no failed classes. Declared patch classes are compared with the types that own
 * each applied prefix, postfix, transpiler and finalizer.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Xunit;

namespace ValheimAdminMenu.Tests
{
    public sealed class StartTests
    {
        [Fact]
        public void EveryPatchClassApplies()
        {
            using var host = TestHost.Start();
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            // A type counts when it carries [HarmonyPatch] itself or declares a method that does.
            // DeclaredOnly leaves out inherited methods.
            var patchClasses = typeof(Plugin).Assembly.GetTypes()
                .Where(t => t.IsDefined(typeof(HarmonyPatch), false) || t.GetMethods(all).Any(m => m.IsDefined(typeof(HarmonyPatch), false)))
                .Select(t => t.Name).ToHashSet();
            // Types are compared by simple name only.
            var applied = Harmony.GetAllPatchedMethods()
                .Select(Harmony.GetPatchInfo)
                .SelectMany(i => i.Prefixes.Concat(i.Postfixes).Concat(i.Transpilers).Concat(i.Finalizers))
                .Select(p => p.PatchMethod.DeclaringType.Name).ToHashSet();
            var missing = patchClasses.Where(n => !applied.Contains(n)).OrderBy(n => n).ToList();
            Assert.True(missing.Count == 0, "Not applied: " + string.Join(", ", missing));
            // Even when every class has something applied, none may be listed as failed.
            Assert.Empty(Plugin.Instance.FailedPatchClasses);
        }
    }
}
