/*
 * Applies local-player cheats and host-side world overrides: forced daytime, forced weather, full
 * durability, faster skill gain, higher jumps, instant harvesting, eating food on demand,
 * unlocking all recipes, equipping guardian powers and finding or teleporting to world locations.
 * ExpansionFeatures holds the toggle flags and the saved engine state, and each Tick call
 * re-applies or expires the time, weather, durability and location overrides. The one-shot actions
 * check the world first and throw exceptions with user-facing messages when it is not ready. They
 * report success through the plugin. The Harmony patches below read the same flags through
 * Plugin.Instance.Expansion. LocationResponsePatch passes discovery responses back into
 * ReceiveLocation, which matches them against the token stored by TeleportToLocation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ValheimAdminMenu
{
    /// <summary>
    /// One instance is reached from the patches through Plugin.Instance.Expansion. Engine fields
    /// are only overwritten after their previous values are saved, so they can be restored later.
    /// </summary>
    internal sealed class ExpansionFeatures
    {
        private readonly Plugin app;
        /// <summary>
        /// These flags are read by the Harmony patches below. Durability is also used by Tick's
        /// inventory pass.
        /// </summary>
        internal bool FastTraining, SuperJump, Durability, InstantHarvest;
        /// <summary>
        /// FastTrainingPatch clamps this value to between 1 and 25. At 24.5 or above it stops
        /// multiplying and computes an exact level-up factor instead.
        /// </summary>
        internal float SkillXpMult = 1f;
        /// <summary>
        /// Non-null while always-day owns the time override of this EnvMan. Tick compares it with
        /// EnvMan.instance to detect when that instance has been replaced.
        /// </summary>
        private EnvMan environment;
        /// <summary>
        /// These hold the debug time values that were in place before always-day took over.
        /// RestoreDay writes them back.
        /// </summary>
        private bool originalDebugTimeOfDay;
        private float originalDebugTime;

        /// <summary>
        /// True while m_debugEnv is forced by this class. originalDebugEnv is captured only when
        /// this turns true, so repeated ApplyWeather calls keep the value from before the first
        /// override.
        /// </summary>
        private bool weatherOwned;
        private string originalDebugEnv = "";
        /// <summary>
        /// Unscaled time at which forced weather ends. Zero means it has no expiry.
        /// </summary>
        private float weatherUntil;
        internal string SelectedWeather = "";
        /// <summary>
        /// Holds the last duration after clamping. Zero means the weather lasts until it is
        /// cleared.
        /// </summary>
        internal float WeatherDuration;

        /// <summary>
        /// Token of an outstanding DiscoverClosestLocation request, or null when there is none.
        /// pendingWorld records which ZNet the request belongs to, so a world change cancels it.
        /// </summary>
        private string pendingLocation;
        private ZNet pendingWorld;
        private float locationDeadline;
        /// <summary>
        /// Next unscaled time at which the durability pass may run. This limits the pass to once
        /// every 0.5 seconds.
        /// </summary>
        private float durabilityAt;
        private bool dayApplied;

        internal ExpansionFeatures(Plugin app) { this.app = app; }

        internal void Tick()
        {
            EnvMan current = EnvMan.instance;
            // The saved time values are released when the tracked EnvMan is no longer current,
            // when the setting is off, or when there is no local player. Dropping environment lets
            // the block below capture fresh values from a new instance.
            if (environment && (environment != current || !app.Settings.Data.alwaysDay || !Player.m_localPlayer))
            {
                RestoreDay();
                dayApplied = false;
            }
            if (current && Player.m_localPlayer && app.Settings.Data.alwaysDay)
            {
                // On first use with this instance, the current values are saved before anything is
                // overwritten.
                if (!environment)
                {
                    environment = current;
                    originalDebugTimeOfDay = current.m_debugTimeOfDay;
                    originalDebugTime = current.m_debugTime;
                    dayApplied = false;
                }
                // Re-apply the debug-time override whenever something else has changed it.
                if (!dayApplied || !current.m_debugTimeOfDay || Mathf.Abs(current.m_debugTime - 0.5f) > 0.001f)
                {
                    // The check above accepts anything within 0.001 of 0.5. Any other value, or a
                    // cleared flag, is rewritten on the next Tick.
                    current.m_debugTimeOfDay = true;
                    current.m_debugTime = 0.5f;
                    dayApplied = true;
                }
            }

            if (weatherOwned)
            {
                // With no environment manager there is nothing to restore into. Ownership is
                // simply dropped, and originalDebugEnv is left for the next ApplyWeather to
                // overwrite.
                if (!current)
                {
                    weatherOwned = false;
                    weatherUntil = 0f;
                }
                else
                {
                    // A weatherUntil of zero never expires. For example, applying 60 s at unscaled
                    // time 100 sets it to 160, and the first Tick at or after 160 clears the
                    // weather and reports it.
                    if (weatherUntil > 0f && Time.unscaledTime >= weatherUntil)
                    {
                        ClearWeather(true);
                    }
                    else if (!string.IsNullOrEmpty(SelectedWeather) && !string.Equals(current.m_debugEnv, SelectedWeather, StringComparison.Ordinal))
                    {
                        // Keep the chosen weather locked until the duration ends or the user clears it.
                        current.m_debugEnv = SelectedWeather;
                    }
                }
            }

            // Every 0.5 s, each inventory item that uses durability is set back to its maximum.
            // Items without durability are left unchanged.
            if (Durability && Player.m_localPlayer && Time.unscaledTime >= durabilityAt)
            {
                durabilityAt = Time.unscaledTime + 0.5f;
                List<ItemDrop.ItemData> items = Player.m_localPlayer.GetInventory().GetAllItems();
                for (int i = 0; i < items.Count; i++)
                {
                    ItemDrop.ItemData item = items[i];
                    if (item != null && item.m_shared.m_useDurability) item.m_durability = item.GetMaxDurability();
                }
            }
            // A location request is abandoned when the world session changes or 12 s pass without
            // a response. Clearing the token makes any later response fall through to the original
            // game handler.
            if (pendingLocation != null && (ZNet.instance != pendingWorld || Time.unscaledTime > locationDeadline))
            {
                pendingLocation = null;
                app.Report(L.T("ui.no_location_response_try_another"));
            }
        }

        /// <summary>
        /// The saved values are written back only if the tracked instance still exists. Either way,
        /// the tracked state is cleared.
        /// </summary>
        private void RestoreDay()
        {
            if (environment)
            {
                environment.m_debugTimeOfDay = originalDebugTimeOfDay;
                environment.m_debugTime = originalDebugTime;
            }
            environment = null;
            dayApplied = false;
        }

        /// <summary>
        /// The alwaysDay setting is not changed here. If that setting is still true, the next Tick
        /// captures the time fields again and re-applies the override, which is why ApplyWeather
        /// turns the setting off first.
        /// </summary>
        internal void ClearAlwaysDay() { RestoreDay(); }

        /// <summary>
        /// Weather is cleared without a report. All toggles and the pending request are dropped, so
        /// any later location response is passed to the original handler.
        /// </summary>
        internal void Reset()
        {
            ClearWeather(false);
            RestoreDay();
            FastTraining = SuperJump = Durability = InstantHarvest = false;
            SkillXpMult = 1f;
            pendingLocation = null;
            SelectedWeather = "";
            WeatherDuration = 0f;
        }

        /// <summary>
        /// The checks run in order: world, environment manager, name, host, then a known
        /// environment. Each failure throws before any state is changed.
        /// </summary>
        internal void ApplyWeather(string envName, float durationSeconds, bool instant)
        {
            app.RequireWorld();
            if (!EnvMan.instance)
                throw new InvalidOperationException("Environment manager is not ready.");
            if (string.IsNullOrWhiteSpace(envName))
                throw new ArgumentException("Choose a weather / environment first.");

            if (!HostTools.IsHost())
                throw new InvalidOperationException("Weather override is host-authoritative (same as vanilla env). Host the world, or run singleplayer.");

            EnvSetup setup = FindEnv(envName);
            if (setup == null)
                throw new ArgumentException("Unknown environment \"" + envName + "\". Pick one from the list.");

            // The always-day override locks the sky, so it is turned off before forcing weather.
            if (app.Settings.Data.alwaysDay)
            {
                app.Settings.Data.alwaysDay = false;
                ClearAlwaysDay();
            }

            EnvMan env = EnvMan.instance;
            // The original environment is saved only when this class does not already own the
            // override. Switching from Rain to Snow and then clearing therefore restores the value
            // from before Rain.
            if (!weatherOwned)
            {
                originalDebugEnv = env.m_debugEnv ?? "";
                weatherOwned = true;
            }

            // setup.m_name is used instead of envName because FindEnv ignores case. The stored
            // name then matches the list exactly, which keeps Tick's ordinal comparison from
            // rewriting it every frame.
            env.m_debugEnv = setup.m_name;
            SelectedWeather = setup.m_name;
            // Negative durations become 0, which means until cleared. Values above 3600 are capped
            // at one hour.
            durationSeconds = Mathf.Clamp(durationSeconds, 0f, 3600f);
            WeatherDuration = durationSeconds;
            weatherUntil = durationSeconds > 0f ? Time.unscaledTime + durationSeconds : 0f;

            // ForceInstantEnvironmentSwitch is called only when an instant switch is requested.
            if (instant)
                env.ForceInstantEnvironmentSwitch();

            string forMsg = durationSeconds > 0f ? " for " + durationSeconds.ToString("0") + "s" : " until cleared";
            app.Report("Weather set to " + setup.m_name + forMsg + ". Host only; other players keep their own weather.");
        }

        /// <summary>
        /// The previous environment is written back only if this class owns the override and a
        /// manager exists. SelectedWeather is kept, but Tick enforces it only while weatherOwned is
        /// true, so the kept value has no effect.
        /// </summary>
        internal void ClearWeather(bool notify)
        {
            weatherUntil = 0f;
            if (weatherOwned && EnvMan.instance)
                EnvMan.instance.m_debugEnv = originalDebugEnv ?? "";
            weatherOwned = false;
            originalDebugEnv = "";
            if (notify) app.Report(L.T("ui.weather_override_cleared"));
        }

        /// <summary>
        /// Names that differ only by case collapse to the first one seen. The result is sorted
        /// alphabetically, ignoring case. An empty sequence is returned while the manager or its
        /// list is missing.
        /// </summary>
        internal IEnumerable<string> EnvironmentNames()
        {
            if (!EnvMan.instance || EnvMan.instance.m_environments == null)
                return Array.Empty<string>();
            return EnvMan.instance.m_environments
                .Where(e => e != null && !string.IsNullOrWhiteSpace(e.m_name))
                .Select(e => e.m_name)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Returns the first entry whose name matches ignoring case, or null when nothing matches
        /// or the input is blank.
        /// </summary>
        private static EnvSetup FindEnv(string name)
        {
            if (!EnvMan.instance || EnvMan.instance.m_environments == null || string.IsNullOrWhiteSpace(name))
                return null;
            foreach (EnvSetup e in EnvMan.instance.m_environments)
            {
                if (e == null) continue;
                if (string.Equals(e.m_name, name, StringComparison.OrdinalIgnoreCase))
                    return e;
            }
            return null;
        }

        /// <summary>
        /// These are suggestions only. ApplyWeather validates any choice through FindEnv and throws
        /// for a name that is not in the loaded list.
        /// </summary>
        internal static readonly string[] WeatherPresets = new[]
        {
            "Clear", "Rain", "LightRain", "ThunderStorm", "Snow", "SnowStorm", "Misty",
            "Twilight_Clear", "Twilight_Snow", "Twilight_SnowStorm"
        };

        /// <summary>
        /// A stack is matched by the item's shared name, not its prefab name. If the player has
        /// none, one unit is created. Any unit created here is removed again when the eat attempt
        /// fails, so a failure leaves the inventory as it was.
        /// </summary>
        internal void EatFoodByName(string prefabName)
        {
            Player player = app.RequirePlayer();
            if (string.IsNullOrWhiteSpace(prefabName))
                throw new ArgumentException("Choose a food first.");
            if (!ObjectDB.instance)
                throw new InvalidOperationException("ObjectDB is not ready.");

            GameObject prefab = ObjectDB.instance.GetItemPrefab(prefabName);
            ItemDrop drop = prefab ? prefab.GetComponent<ItemDrop>() : null;
            // An item counts as food only if it has a positive m_food value.
            if (!drop || drop.m_itemData?.m_shared == null || drop.m_itemData.m_shared.m_food <= 0f)
                throw new ArgumentException("That item is not eatable food.");

            string sharedName = drop.m_itemData.m_shared.m_name;
            Inventory inv = player.GetInventory();
            ItemDrop.ItemData eatItem = null, created = null;
            foreach (ItemDrop.ItemData item in inv.GetAllItems())
            {
                if (item?.m_shared == null) continue;
                if (item.m_shared.m_name != sharedName || item.m_stack <= 0) continue;
                eatItem = item;
                break;
            }

            if (eatItem == null)
            {
                // The new unit is a single, quality 1, full-durability item attributed to the
                // current player.
                ItemDrop.ItemData clone = drop.m_itemData.Clone();
                clone.m_dropPrefab = prefab;
                clone.m_stack = 1;
                clone.m_quality = 1;
                clone.m_variant = 0;
                clone.m_durability = clone.GetMaxDurability();
                clone.m_crafterID = player.GetPlayerID();
                clone.m_crafterName = player.GetPlayerName();
                clone.m_worldLevel = (byte)Game.m_worldLevel;
                clone.m_cheated = false;
                clone.m_pickedUp = true;
                // Either check failing throws before anything is eaten, so nothing needs to be
                // rolled back.
                if (!inv.CanAddItem(clone, 1) || !inv.AddItem(clone))
                    throw new InvalidOperationException("Inventory is full.");
                // The created unit is looked up in the inventory, and the clone is used only if it
                // is not found. Eating and rollback then act on the inventory's own entry.
                eatItem = created = inv.GetAllItems().LastOrDefault(i => i != null && i.m_shared != null && i.m_shared.m_name == sharedName && i.m_stack > 0) ?? clone;
            }

            eatItem.m_cheated = false;
            // AlwaysCanEat bypasses only this pre-check. EatFood can still refuse, which is
            // reported separately. A unit created above is taken back when the food isn't eaten.
            if (!player.CanEat(eatItem, false) && !app.Phase.AlwaysCanEat)
            {
                if (created != null) inv.RemoveOneItem(created);
                throw new InvalidOperationException("Cannot eat that right now. Enable Always can eat, or free a food slot.");
            }
            if (!player.EatFood(eatItem))
            {
                if (created != null) inv.RemoveOneItem(created);
                throw new InvalidOperationException("Eat failed. Try Always can eat / No food cooldown.");
            }
            app.Report("Ate " + Localization.instance.Localize(sharedName) + ".");
        }

        /// <summary>
        /// The player's private known-recipe, known-material and known-station collections are read
        /// through Reflection and filled in place. Their sizes before and after give the counts
        /// that are reported.
        /// </summary>
        internal void UnlockRecipes()
        {
            Player player = app.RequirePlayer();
            if (!ObjectDB.instance)
                throw new InvalidOperationException("ObjectDB is not ready.");

            HashSet<string> known = Reflection.Get<HashSet<string>>(player, "m_knownRecipes");
            HashSet<string> materials = Reflection.Get<HashSet<string>>(player, "m_knownMaterial");
            Dictionary<string, int> stations = Reflection.Get<Dictionary<string, int>>(player, "m_knownStations");
            int beforeKnown = known.Count, beforeMaterials = materials.Count, beforeStations = stations.Count;

            void RememberStation(CraftingStation station)
            {
                if (!station || string.IsNullOrEmpty(station.m_name)) return;
                // The station level is raised to at least 10 and never lowered. For example, a
                // station known at 3 becomes 10, and one at 12 stays at 12.
                stations[station.m_name] = Math.Max(stations.TryGetValue(station.m_name, out int level) ? level : 0, 10);
            }

            void RememberPiece(Piece piece)
            {
                if (!piece || string.IsNullOrEmpty(piece.m_name)) return;
                // Enabled build pieces are marked known by their Piece.m_name.
                if (piece.m_enabled) known.Add(piece.m_name);
                RememberStation(piece.m_craftingStation);
                if (piece.m_resources == null) return;
                foreach (Piece.Requirement requirement in piece.m_resources)
                {
                    ItemDrop.ItemData.SharedData shared = requirement?.m_resItem?.m_itemData?.m_shared;
                    if (shared != null && !string.IsNullOrEmpty(shared.m_name)) materials.Add(shared.m_name);
                }
            }

            // ObjectDB crafting recipes.
            foreach (Recipe recipe in ObjectDB.instance.m_recipes)
            {
                if (!recipe || !recipe.m_item || recipe.m_item.m_itemData?.m_shared == null) continue;
                // Crafting recipes are recorded under the crafted item's shared name.
                known.Add(recipe.m_item.m_itemData.m_shared.m_name);
                RememberStation(recipe.m_craftingStation);
                RememberStation(recipe.m_repairStation);
                if (recipe.m_resources == null) continue;
                foreach (Piece.Requirement requirement in recipe.m_resources)
                {
                    ItemDrop.ItemData.SharedData shared = requirement?.m_resItem?.m_itemData?.m_shared;
                    if (shared != null && !string.IsNullOrEmpty(shared.m_name)) materials.Add(shared.m_name);
                }
            }
            // ObjectDB items and the build-piece tables of tools.
            foreach (GameObject itemPrefab in ObjectDB.instance.m_items)
            {
                if (!itemPrefab) continue;
                ItemDrop drop = itemPrefab.GetComponent<ItemDrop>();
                if (!drop || drop.m_itemData?.m_shared == null) continue;
                // Every item with shared data is recorded as a known material, whether or not any
                // recipe uses it.
                materials.Add(drop.m_itemData.m_shared.m_name);
                PieceTable pieces = drop.m_itemData.m_shared.m_buildPieces;
                if (!pieces || pieces.m_pieces == null) continue;
                foreach (GameObject piecePrefab in pieces.m_pieces)
                    if (piecePrefab) RememberPiece(piecePrefab.GetComponent<Piece>());
            }
            // Scene prefabs also expose every loaded piece/station.
            if (ZNetScene.instance)
                foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
                    if (prefab) { RememberPiece(prefab.GetComponent<Piece>()); RememberStation(prefab.GetComponent<CraftingStation>()); }

            // Vanilla's own refresh also rebuilds the live build menu from player-known pieces.
            Reflection.Method(typeof(Player), "UpdateAvailablePiecesList").Invoke(player, null);
            // Any failure to find or call the crafting panel refresh is ignored, so the unlock
            // still reports its counts.
            try { if (InventoryGui.instance) Reflection.Method(typeof(InventoryGui), "UpdateCraftingPanel", typeof(bool)).Invoke(InventoryGui.instance, new object[] { true }); } catch { }
            // Only new keys are counted. Raising an already known station's level adds nothing.
            // For example, 5 new recipes, 2 new materials and 0 new stations give 7.
            int changed = (known.Count - beforeKnown) + (materials.Count - beforeMaterials) + (stations.Count - beforeStations);
            app.Report("Discovered " + changed + " entries (" + (known.Count - beforeKnown) + " recipes/pieces, " + (materials.Count - beforeMaterials) + " materials, " + (stations.Count - beforeStations) + " stations). Re-open the craft UI or stand at a station to see them.");
        }

        /// <summary>
        /// The name must match a loaded status effect and also start with "GP_". The cooldown is
        /// reset so the power can be used right away.
        /// </summary>
        internal void EquipPower(string name)
        {
            Player player = app.RequirePlayer();
            if (!ObjectDB.instance.m_StatusEffects.Any(s => s && s.name == name && name.StartsWith("GP_", StringComparison.Ordinal)))
                throw new ArgumentException("Choose a Guardian Power.");
            player.SetGuardianPower(name);
            player.m_guardianPowerCooldown = 0f;
            app.Report(L.T("ui.guardian_power_equipped"));
        }

        internal void TeleportToLocation(string name)
        {
            Player player = app.RequirePlayer();
            if (!ZoneSystem.instance || string.IsNullOrWhiteSpace(name)) throw new ArgumentException("Choose a world location.");
            // Location instances the zone system already knows are used directly. The player lands
            // 2 m above the location's position.
            if (ZoneSystem.instance.FindClosestLocation(name, player.transform.position, out ZoneSystem.LocationInstance target))
            {
                app.Features.Teleport(target.m_position + Vector3.up * 2f);
                return;
            }
            // A fresh token replaces any earlier one, so a response to an older request no longer
            // matches in ReceiveLocation. The response is expected within the 12 s deadline that
            // Tick checks.
            pendingLocation = "valheaven:" + Guid.NewGuid().ToString("N");
            pendingWorld = ZNet.instance;
            locationDeadline = Time.unscaledTime + 12f;
            Game.instance.DiscoverClosestLocation(name, player.transform.position, pendingLocation, 0, false, false);
            app.Report("Finding nearest " + name + ".");
        }

        /// <summary>
        /// Each name is resolved separately, and names that cannot be resolved are skipped without
        /// a message. Two names whose labels from MenuView.LocationLabel are equal, ignoring case,
        /// are revealed only once.
        /// </summary>
        internal void DiscoverNamedLocations(params string[] names)
        {
            if (names == null || names.Length == 0) throw new ArgumentException("No location names provided.");
            Player player = app.RequirePlayer();
            if (!ZoneSystem.instance || !Game.instance) throw new InvalidOperationException("Wait for the world to finish loading.");
            var labels = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string requested in names)
            {
                string real = ResolveLocationName(new[] { requested });
                if (real == null) continue;
                string label = MenuView.LocationLabel(real);
                if (!labels.Add(label)) continue;
                // Each distinct label is revealed once.
                Game.instance.DiscoverClosestLocation(real, player.transform.position, label, 3, false, false);
            }
        }

        /// <summary>
        /// All the names together resolve to a single location. TeleportToLocation may already have
        /// reported its own message before the "Teleporting toward" report.
        /// </summary>
        internal void TeleportToNamedLocations(params string[] names)
        {
            if (names == null || names.Length == 0) throw new ArgumentException("No location names provided.");
            app.RequirePlayer();
            if (!ZoneSystem.instance) throw new InvalidOperationException("Wait for the world to finish loading.");
            string real = ResolveLocationName(names);
            if (real == null) throw new InvalidOperationException("None of those locations exist in this world's location list yet.");
            TeleportToLocation(real);
            app.Report("Teleporting toward " + real + ".");
        }

        /// <summary>
        /// Every enabled location whose prefab name passes IsForgeLocationName is passed on, and
        /// each distinct label is revealed.
        /// </summary>
        internal void DiscoverForgeOfPotential()
        {
            app.RequirePlayer();
            if (!ZoneSystem.instance || !Game.instance) throw new InvalidOperationException("Wait for the world to finish loading.");
            string[] candidates = ZoneSystem.instance.m_locations
                .Where(location => location != null && location.m_enable && !string.IsNullOrEmpty(location.m_prefabName))
                .Select(location => location.m_prefabName)
                .Where(IsForgeLocationName)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
            if (candidates.Length == 0)
                throw new InvalidOperationException("The Forge of Potential is not in this world's location list yet.");
            // Reveal every matching location root.
            DiscoverNamedLocations(candidates);
        }

        /// <summary>
        /// Matching location names are tried first. Only when none exist does this search loaded
        /// crafting stations.
        /// </summary>
        internal void TeleportToForgeOfPotential()
        {
            Player player = app.RequirePlayer();
            if (!ZoneSystem.instance) throw new InvalidOperationException("Wait for the world to finish loading.");
            string[] candidates = ZoneSystem.instance.m_locations
                .Where(location => location != null && location.m_enable && !string.IsNullOrEmpty(location.m_prefabName))
                .Select(location => location.m_prefabName)
                .Where(IsForgeLocationName)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
            if (candidates.Length > 0)
            {
                TeleportToNamedLocations(candidates);
                return;
            }
            // Fallback: the nearest loaded CraftingStation that is an upgrader.
            CraftingStation nearest = null;
            float nearestDistance = float.MaxValue;
            // Only loaded stations flagged m_upgrader are considered, and the one closest in
            // straight-line distance to the player is chosen.
            foreach (CraftingStation station in UnityEngine.Object.FindObjectsByType<CraftingStation>(FindObjectsSortMode.None))
            {
                if (!station || !station.m_upgrader) continue;
                float distance = Vector3.Distance(player.transform.position, station.transform.position);
                if (distance >= nearestDistance) continue;
                nearest = station;
                nearestDistance = distance;
            }
            if (nearest)
            {
                app.Features.Teleport(nearest.transform.position + Vector3.up * 2f);
                app.Report(L.T("ui.teleported_to_a_loaded_forge"));
                return;
            }
            throw new InvalidOperationException("No Forge of Potential location is known yet. Explore Mountains or generate new terrain, then retry.");
        }

        /// <summary>
        /// The match is a case-insensitive substring test against three fragments, so a name such
        /// as "Some_Upgrader" matches.
        /// </summary>
        private static bool IsForgeLocationName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && (name.IndexOf("upgrad", StringComparison.OrdinalIgnoreCase) >= 0
                    || name.IndexOf("potential", StringComparison.OrdinalIgnoreCase) >= 0
                    || name.IndexOf("refinement", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// The whole candidate list is checked for an exact match before any substring match is
        /// tried. With candidates "Dolmen" and "WoodHut_Hunter", an exact "WoodHut_Hunter" wins
        /// even though "Dolmen" comes first and would match "Dolmen_chest02" as a substring.
        /// </summary>
        private static string ResolveLocationName(IEnumerable<string> candidates)
        {
            if (!ZoneSystem.instance) return null;
            // Match against full prefab names; many valid roots contain underscores (`WoodHut_Hunter`, `Dolmen_chest02`, `BlueCave_ShiftingHead`).
            List<string> names = ZoneSystem.instance.m_locations
                .Where(location => location != null && location.m_enable && !string.IsNullOrEmpty(location.m_prefabName))
                .Select(location => location.m_prefabName)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            foreach (string want in candidates)
            {
                if (string.IsNullOrWhiteSpace(want)) continue;
                string exact = names.FirstOrDefault(n => string.Equals(n, want, StringComparison.OrdinalIgnoreCase));
                if (exact != null) return exact;
            }
            // Substring matching is tried only after no exact candidate matched.
            foreach (string want in candidates)
            {
                if (string.IsNullOrWhiteSpace(want)) continue;
                string contains = names.FirstOrDefault(n => n.IndexOf(want, StringComparison.OrdinalIgnoreCase) >= 0);
                if (contains != null) return contains;
            }
            return null;
        }

        /// <summary>
        /// Returns true only for the current token in the same world, which tells the patch to skip
        /// the original handler. The teleport is queued through app.Enqueue instead of running
        /// inside the RPC call.
        /// </summary>
        internal bool ReceiveLocation(string token, Vector3 position)
        {
            if (token != pendingLocation || pendingLocation == null || ZNet.instance != pendingWorld) return false;
            pendingLocation = null;
            app.Enqueue(() => app.Features.Teleport(position + Vector3.up * 2f));
            return true;
        }
        /// <summary>
        /// Returns a skill gain factor that fills the accumulator to the next level. For level 10,
        /// progress 2, step 1 and rate 1: floor(11)^1.5 * 0.5 + 0.5 ≈ 18.74, and (18.74 - 2) / 1 +
        /// 1 ≈ 17.74. The factor never falls below the original, is capped at 1e8, and is returned
        /// unchanged at level 100 or when any input is zero or below.
        /// </summary>
        internal static float TrainingFactor(float level, float progress, float step, float rate, float original)
        {
            if (level >= 100f || original <= 0f || step <= 0f || rate <= 0f) return original;
            double next = Math.Pow(Math.Floor(level + 1f), 1.5) * 0.5 + 0.5;
            // Vanilla increment is factor * increseStep * rate. Solving S(next) - progress = factor * step * rate.
            return (float)Math.Max(original, Math.Min(100000000d, (next - progress) / (step * rate) + 1d));
        }
    }

    [HarmonyPatch(typeof(Skills), nameof(Skills.RaiseSkill))]
    internal static class FastTrainingPatch
    {
        /// <summary>
        /// Only the local player's own skills with a positive factor are changed. FastTraining
        /// overrides the multiplier with 25.
        /// </summary>
        static void Prefix(Skills __instance, Skills.SkillType skillType, ref float factor)
        {
            ExpansionFeatures features = Plugin.Instance?.Expansion;
            if (features == null || Player.m_localPlayer == null || Player.m_localPlayer.GetSkills() != __instance || skillType == Skills.SkillType.None || factor <= 0f) return;
            float scalar = Mathf.Clamp(features.SkillXpMult, 1f, 25f);
            if (features.FastTraining) scalar = 25f;
            // A multiplier of about 1 leaves the factor untouched.
            if (scalar <= 1.001f) return;
            // For example, a multiplier of 3 simply triples the factor, while 25 switches to the
            // exact level-up computation.
            if (scalar >= 24.5f)
            {
                // Accumulator can stop exactly at `floor(level+1)^1.5/2+1/2` before increasing an integer level.
                __instance.GetSkillLevel(skillType);
                Skills.Skill skill = __instance.GetSkillList().FirstOrDefault(s => s.m_info != null && s.m_info.m_skill == skillType);
                // If no skill entry is found, the factor is left as it was and not multiplied.
                if (skill != null) factor = ExpansionFeatures.TrainingFactor(skill.m_level, skill.m_accumulator, skill.m_info.m_increseStep, Game.m_skillGainRate, factor);
            }
            else factor *= scalar;
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.Jump))]
    internal static class SuperJumpPatch
    {
        /// <summary>
        /// The original jump force is stored in __state only when the multiplier is applied. A null
        /// state tells the Finalizer there is nothing to restore.
        /// </summary>
        static void Prefix(Character __instance, out float? __state)
        {
            __state = null;
            if (!(Plugin.Instance?.Expansion.SuperJump ?? false) || __instance != Player.m_localPlayer) return;
            __state = __instance.m_jumpForce;
            __instance.m_jumpForce *= Plugin.Instance.Settings.Data.jumpMultiplier;
        }

        /// <summary>
        /// The Finalizer runs even if Jump throws, so the multiplied force never persists.
        /// Returning __exception unchanged keeps the original error.
        /// </summary>
        static Exception Finalizer(Character __instance, float? __state, Exception __exception)
        {
            if (__state.HasValue) __instance.m_jumpForce = __state.Value;
            return __exception;
        }
    }

    [HarmonyPatch(typeof(Humanoid), "DrainEquipedItemDurability")]
    internal static class DurabilityDrainPatch
    {
        /// <summary>
        /// Returning false skips the original drain for the local player, and the item is refilled
        /// to its maximum durability.
        /// </summary>
        static bool Prefix(Humanoid __instance, ItemDrop.ItemData item)
        {
            if (Plugin.Instance?.Expansion.Durability != true || __instance != Player.m_localPlayer) return true;
            item.m_durability = item.GetMaxDurability();
            return false;
        }
    }

    [HarmonyPatch]
    internal static class AttackDurabilityPatch
    {
        /// <summary>
        /// Every attack path the Postfix covers is listed here: melee, area, non-attack and
        /// projectile bursts.
        /// </summary>
        static IEnumerable<System.Reflection.MethodBase> TargetMethods()
        {
            foreach (string name in new[] { "DoMeleeAttack", "DoAreaAttack", "DoNonAttack", "FireProjectileBurst" })
                yield return Reflection.Method(typeof(Attack), name);
        }

        static void Postfix(Attack __instance)
        {
            // After each attack by the local player, a weapon that uses durability is refilled to
            // its maximum.
            if (Plugin.Instance?.Expansion.Durability != true || Reflection.Get<Humanoid>(__instance, "m_character") != Player.m_localPlayer) return;
            ItemDrop.ItemData weapon = Reflection.Get<ItemDrop.ItemData>(__instance, "m_weapon");
            if (weapon != null && weapon.m_shared.m_useDurability) weapon.m_durability = weapon.GetMaxDurability();
        }
    }

    // Directly changes the local player's HitData against rocks and trees.
    [HarmonyPatch]
    internal static class InstantHarvestPatch
    {
        /// <summary>
        /// Each of the four resource types is patched on its own Damage(HitData) overload.
        /// </summary>
        static IEnumerable<System.Reflection.MethodBase> TargetMethods()
        {
            foreach (Type type in new[] { typeof(MineRock), typeof(MineRock5), typeof(TreeBase), typeof(TreeLog) })
                yield return Reflection.Method(type, nameof(Destructible.Damage), typeof(HitData));
        }

        static void Prefix(ref HitData hit)
        {
            if (Plugin.Instance?.Expansion.InstantHarvest != true || hit == null || !Player.m_localPlayer || hit.GetAttacker() != Player.m_localPlayer) return;
            // The edited clone is passed on through the ref parameter with the highest tool tier
            // and very large chop and pickaxe damage.
            hit = hit.Clone();
            hit.m_toolTier = 100;
            hit.m_damage.m_chop = 1000000f;
            hit.m_damage.m_pickaxe = 1000000f;
        }
    }

    // Responses to this tool's own pending location request are consumed and turned into a teleport.
    [HarmonyPatch(typeof(Game), "RPC_DiscoverLocationResponse")]
    internal static class LocationResponsePatch
    {
        /// <summary>
        /// Returning false skips the game's handler only when ReceiveLocation used the response. If
        /// the plugin is missing, the original handler runs.
        /// </summary>
        static bool Prefix(string pinName, Vector3 pos) { return Plugin.Instance?.Expansion.ReceiveLocation(pinName, pos) != true; }
    }
}
