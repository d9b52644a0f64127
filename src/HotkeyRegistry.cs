using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ValheimAdminMenu
{
    // All features that can be bound to a key. Toggles are flicked with the
    // bound key; actions (heal, repair...) run on it. Nothing is bound by
    // default, so keys the user never sets do nothing at all.
    internal static class HotkeyRegistry
    {
        /// <summary>
        /// The plugin the list was built for, set only once Plugin.Instance exists, so an early
        /// call before the plugin is up builds nothing and is retried on the next call, and a new
        /// plugin gets features that act on it rather than on the old one.
        /// </summary>
        private static Plugin built;
        /// <summary>
        /// Tracks how many features hold a key other than KeyCode.None; Poll skips all work while
        /// it is zero.
        /// </summary>
        private static int boundCount;

        private static readonly List<HotkeyFeature> features = new List<HotkeyFeature>();

        // Every bindable feature, so the hotkey picker offers everything rather than a hand-picked subset.
        internal static IReadOnlyList<HotkeyFeature> All { get { Ensure(); return features; } }

        internal static void Ensure()
        {
            var app = Plugin.Instance;
            // No flag is set here, so the list is not left empty for good when this runs too
            // early.
            if (app == null || app == built) return;
            built = app;
            features.Clear();
            boundCount = 0;

            // Toggles describe their current state so the picker shows a green state indicator.
            Toggle("god", "hotkey.god",
                () => Player.m_localPlayer && Player.m_localPlayer.InGodMode(), v => Safe(() => app.Features.God(v)));
            Toggle("ghost", "hotkey.ghost",
                () => Player.m_localPlayer && Player.m_localPlayer.InGhostMode(), v => Safe(() => app.Features.Ghost(v)));
            Toggle("fly", "hotkey.fly",
                () => Player.m_localPlayer && Player.m_localPlayer.IsDebugFlying(), v => Safe(() => app.Features.Fly(v)));
            Toggle("noclip", "hotkey.noclip",
                () => app.Phase.Noclip, v => app.Phase.Noclip = v);
            Toggle("stamina", "hotkey.stamina", () => app.Features.Stamina, v => app.Features.Stamina = v);
            Toggle("eitr", "hotkey.eitr", () => app.Features.Eitr, v => app.Features.Eitr = v);
            Toggle("weight", "hotkey.weight", () => app.Features.Weight, v => app.Features.Weight = v);
            Toggle("noCost", "hotkey.noCost",
                () => Player.m_localPlayer && Player.m_localPlayer.PlacementCostDisabled,
                v => Safe(() => app.Features.NoCost(v)));
            Toggle("freeCraft", "hotkey.freeCraft", () => app.Phase.FreeCraft, v => app.Phase.FreeCraft = v);
            Toggle("fastCraft", "hotkey.fastCraft", () => app.Features.FastCraft, v => app.Features.FastCraft = v);
            Toggle("craftFromChests", "hotkey.craftFromChests",
                () => app.Phase.CraftFromChests, v => app.Phase.CraftFromChests = v);
            Toggle("itemMagnet", "hotkey.itemMagnet", () => app.Phase.ItemMagnet, v => app.Phase.ItemMagnet = v);
            // Reads as on if either flag is set, and writing sets both, so one press from a
            // half-on state turns both off.
            Toggle("oneHitKill", "hotkey.oneHitKill",
                () => app.Phase.OneHitKill || app.Phase.OneHitCreatures,
                v => { app.Phase.OneHitCreatures = v; app.Phase.OneHitKill = v; });
            Toggle("oneHitStructures", "hotkey.oneHitStructures",
                () => app.Phase.OneHitStructures, v => app.Phase.OneHitStructures = v);
            Toggle("noFallDamage", "hotkey.noFallDamage", () => app.Phase.NoFallDamage, v => app.Phase.NoFallDamage = v);
            Toggle("boatFly", "hotkey.boatFly", () => app.Phase.BoatFly, v => app.Phase.BoatFly = v);
            Toggle("hideHud", "hotkey.hideHud", () => app.Phase.HideHud, v => app.Phase.HideHud = v);
            Toggle("freecam", "hotkey.freecam",
                () => app.Phase.Freecam || (GameCamera.instance && GameCamera.InFreeFly()),
                v => Safe(() => Release250.SetFreecam(v)));
            Toggle("freecamBuild", "hotkey.freecamBuild", () => app.Phase.FreecamBuild, v => app.Phase.FreecamBuild = v);
            Toggle("meleeTargetLock", "hotkey.meleeTargetLock",
                () => app.Phase.MeleeTargetLock, v => app.Phase.MeleeTargetLock = v);
            Toggle("flyingMount", "hotkey.flyingMount", () => app.Phase.FlyingMount, v => app.Phase.FlyingMount = v);
            Toggle("mountAny", "hotkey.mountAny", () => app.Phase.MountAnyCreature, v => app.Phase.MountAnyCreature = v);
            Toggle("mountNext", "hotkey.mountNext", () => Release250.MountNextArmed, v => Release250.MountNextArmed = v);
            Toggle("photoMode", "hotkey.photoMode", () => app.Phase.PhotoMode, v => Safe(() => Release250.SetPhotoMode(v)));
            Toggle("tpToPing", "hotkey.tpToPing", () => app.Phase.TpToPing, v => app.Phase.TpToPing = v);
            Toggle("autoPickupFilter", "hotkey.autoPickupFilter",
                () => app.Phase.AutoPickupFilter, v => app.Phase.AutoPickupFilter = v);
            Toggle("repairHammerAoe", "hotkey.repairHammerAoe",
                () => app.Phase.RepairHammerAoe, v => app.Phase.RepairHammerAoe = v);
            Toggle("esp", "hotkey.esp", () => app.Overlay.Enabled, v => app.Overlay.Enabled = v);

            Action("heal", "hotkey.heal", () => Safe(() => app.Features.Heal()));
            Action("depositChests", "hotkey.depositChests", () => Safe(() => ChestInventory.DepositNearby(app)));
            Action("withdrawChests", "hotkey.withdrawChests", () => Safe(() => ChestInventory.WithdrawNearby(app)));
            Action("depositJunk", "hotkey.depositJunk", () => Safe(Release250.DepositJunk));
            Action("revealMap", "hotkey.revealMap", () => Safe(() => app.Features.Explore()));
            Action("repairNearby", "hotkey.repairNearby", () => Safe(() => app.Phase.RepairNearby()));
            Action("tpCrosshair", "hotkey.tpCrosshair", () => Safe(FeatureSuite.TeleportToCrosshair));
            Action("tpTombstone", "hotkey.tpTombstone", () => Safe(Release250.TeleportToTombstone));
            Action("sitAnywhere", "hotkey.sitAnywhere", () => Safe(Release250.SitAnywhere));
            Action("copyCornerA", "hotkey.copyCornerA", () => Safe(Release250.SetCornerA));
            Action("copyCornerB", "hotkey.copyCornerB", () => Safe(Release250.SetCornerB));
            Action("copyVolume", "hotkey.copyVolume", () => Safe(Release250.CopyStructureVolume));
            Action("pasteStructure", "hotkey.pasteStructure", () => Safe(() => Release250.PasteStructure(false)));
            Action("clearVfx", "hotkey.clearVfx", () => Safe(() => VfxSuite.ClearAll(true)));
            Action("forceGrow", "hotkey.forceGrow", () => Safe(Release250.GrowNearbyPlants));
        }

        // Toggle with state, so the picker can show green when a feature is active.
        private static void Toggle(string id, string labelKey, Func<bool> get, Action<bool> set)
        {
            features.Add(new HotkeyFeature { Id = id, LabelKey = labelKey, Kind = HotkeyKind.Toggle, Get = get, Set = set, Key = KeyCode.None });
        }

        private static void Action(string id, string labelKey, Action run)
        {
            features.Add(new HotkeyFeature { Id = id, LabelKey = labelKey, Kind = HotkeyKind.Action, Run = run, Key = KeyCode.None });
        }

        /// <summary>
        /// Swallows the exception and reports only the innermost message, so one failing feature
        /// does not stop the caller.
        /// </summary>
        private static void Safe(Action action)
        {
            try { action(); }
            catch (Exception e) { if (Plugin.Instance) Plugin.Instance.Report(e.GetBaseException().Message); }
        }

        internal static HotkeyFeature Find(string id)
        {
            // Going through All builds the list first; returns null for an unknown id or before
            // the plugin exists.
            return All.FirstOrDefault(f => f.Id == id);
        }

        // Take ownership of a key. Returns null when accepted, otherwise a short
        // reason. The menu always owns its own key, so accepting that would
        // silently do nothing.
        internal static string Bind(string id, KeyCode key, KeyCode menuKey)
        {
            Ensure();
            var feature = Find(id);
            if (feature == null) return L.T("toast.unknown_feature");
            if (!Rules.ValidHotkey(key)) return L.T("toast.invalid_key");
            if (key == menuKey) return L.T("toast.conflicts_menu");
            // The feature itself is left out, so binding it again to the key it already holds is
            // accepted.
            var clash = features.FirstOrDefault(f => f.Id != id && f.Key == key);
            if (clash != null) return L.Tf("toast.conflicts_feature", clash.Label);
            // The count changes only when a feature goes from unbound to bound or back; swapping
            // one key for another leaves it unchanged.
            if (feature.Key == KeyCode.None && key != KeyCode.None) boundCount++;
            else if (feature.Key != KeyCode.None && key == KeyCode.None) boundCount = Math.Max(0, boundCount - 1);
            feature.Key = key;
            return null;
        }

        internal static void Clear(string id)
        {
            var feature = Find(id);
            if (feature == null) return;
            if (feature.Key != KeyCode.None) boundCount = Math.Max(0, boundCount - 1);
            feature.Key = KeyCode.None;
        }

        // Restore saved bindings. Replacing the whole set means a feature that
        // is now unbound cannot keep a stale key from before.
        internal static void ApplyBinds(HotkeyBindData[] binds)
        {
            Ensure();
            // Every key and the count are reset before loading, so a null array leaves everything
            // unbound.
            foreach (var feature in features) feature.Key = KeyCode.None;
            boundCount = 0;
            if (binds == null) return;
            foreach (var bind in binds)
            {
                // Entries with no id, an unknown id or a key that fails ValidHotkey are dropped
                // without a report.
                if (bind == null || string.IsNullOrEmpty(bind.id)) continue;
                var feature = Find(bind.id);
                if (feature == null) continue;
                var key = (KeyCode)bind.key;
                if (!Rules.ValidHotkey(key)) continue;
                feature.Key = key;
                boundCount++;
            }
        }

        internal static HotkeyBindData[] CaptureBinds()
        {
            Ensure();
            // Only bound features are saved, with the KeyCode stored as its int value, which
            // ApplyBinds casts back.
            return features.Where(f => f.Key != KeyCode.None)
                .Select(f => new HotkeyBindData { id = f.Id, key = (int)f.Key }).ToArray();
        }

        // Flips a bound toggle or queues a bound action when its key is pressed.
        internal static void Poll(Plugin app)
        {
            Ensure();
            if (boundCount <= 0) return;
            // No hotkeys fire while the menu is capturing a key to bind or text is being edited,
            // so typing does not trigger features.
            if (app.Menu != null && (app.Menu.BindingKey || app.Menu.EditingText)) return;
            for (int i = 0; i < features.Count; i++)
            {
                var feature = features[i];
                if (feature.Key == KeyCode.None) continue;
                // A broken saved bind cannot reach the keyboard, whatever it holds.
                if (!Rules.ValidHotkey(feature.Key)) continue;
                // Checked here as well as in Bind, because ApplyBinds does not compare saved keys
                // against the menu key.
                if (feature.Key == app.Hotkey) continue; // the menu key is claimed by the app
                if (!Input.GetKeyDown(feature.Key)) continue;
                if (feature.Kind == HotkeyKind.Toggle && feature.Get != null && feature.Set != null)
                {
                    // The next state comes from the live getter rather than a stored flag, so a
                    // feature changed elsewhere still flips the right way.
                    bool next = !feature.Get();
                    feature.Set(next);
                    // A setter that failed inside Safe has reported why and changed nothing.
                    if (feature.Get() == next) app.Report(feature.Label + ": " + (next ? "ON" : L.T("ui.off")));
                }
                else if (feature.Kind == HotkeyKind.Action && feature.Run != null)
                    app.Enqueue(feature.Run);
            }
        }
    }
}
