/*
 * Changes game behaviour for the local player with Harmony patches, reading flags and multipliers
 * from Plugin.Instance.Phase on every call. Most patches return early unless Phase exists and the
 * patched instance is Player.m_localPlayer. Postfixes overwrite __result, and prefixes that return
 * false skip the game method. Several patches change fields in a Prefix and restore them in a
 * Finalizer, using per-call __state or a static list, so the changed values exist only while the
 * original method runs. Private fields go through the Reflection helper, often inside try/catch
 * blocks that swallow failures, and ship flight keeps static state about which ship's gravity it
 * turned off.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ValheimAdminMenu
{
    // ── Multi-hit melee (re-entry guarded) ────────────────────────────────────────
    [HarmonyPatch(typeof(Attack), "DoMeleeAttack")]
    internal static class MeleeMultiHitPatch
    {
        /// <summary>
        /// Non-zero while this postfix is calling DoMeleeAttack itself. Those nested calls trigger
        /// this same postfix, and the guard keeps them from recursing.
        /// </summary>
        private static int reentry;
        private static void Postfix(Attack __instance)
        {
            // Reached from the nested invocations below, which must not start their own extra
            // hits.
            if (reentry > 0) return;
            var f = Plugin.Instance?.Phase;
            if (f == null || !f.MeleeMultiHit) return;
            if (Reflection.Get<Humanoid>(__instance, "m_character") != Player.m_localPlayer) return;
            // MeleeHits is rounded and clamped to 2..10 total hits. For example, 3.6 rounds to 4,
            // so the loop makes 3 extra calls because the original already ran once. Any value
            // below 2 still yields one extra call.
            int hits = Mathf.Clamp(Mathf.RoundToInt(f.MeleeHits), 2, 10);
            // Looks up the parameterless overload on every postfix run.
            var m = Reflection.Method(typeof(Attack), "DoMeleeAttack", Type.EmptyTypes);
            // The finally block resets the guard even when an invoked attack throws; otherwise
            // every later attack would skip the multi-hit.
            reentry = 1;
            try { for (int i = 1; i < hits; i++) m.Invoke(__instance, null); }
            finally { reentry = 0; }
        }
    }

    // ── Long/spell bow: also bump the draw-time field on start ─────────────────────
    [HarmonyPatch(typeof(Attack), "StartDraw")]
    internal static class InstantBowDrawStartPatch
    {
        /// <summary>
        /// Harmony binds character to StartDraw's parameter of that name, and __result is its
        /// return value, so this acts only after a draw really started.
        /// </summary>
        private static void Postfix(Humanoid character, bool __result)
        {
            // With a null Plugin.Instance, the null-conditional yields null, which is not equal to
            // true, so the patch returns.
            if (!__result || Plugin.Instance?.Phase.DrawBowImmediate != true) return;
            if (character != Player.m_localPlayer) return;
            // Writes 100 into the character's m_attackDrawTime. Any reflection failure is
            // swallowed and the draw stays vanilla.
            try { Reflection.Set(character, "m_attackDrawTime", 100f); } catch { }
        }
    }

    // ── Long/spell bow: report the draw as complete the instant you click. ─────────
    [HarmonyPatch(typeof(Humanoid), "GetAttackDrawPercentage")]
    internal static class InstantBowDrawPercentPatch
    {
        private static void Postfix(Humanoid __instance, ref float __result)
        {
            if (Plugin.Instance?.Phase.DrawBowImmediate != true) return;
            if (__instance != Player.m_localPlayer) return;
            // Only a draw already in progress is promoted. For example, 0.2 becomes 1, while 0
            // (not drawing) stays 0, so an idle bow is never reported as fully drawn.
            if (__result > 0f) __result = 1f;
        }
    }

    // ── Infinite jumps (always allow jump by resetting last-ground time) ───────────
    [HarmonyPatch(typeof(Character), "Jump")]
    [HarmonyPriority(Priority.High)]
    internal static class InfiniteJumpPatch
    {
        // Resetting the last ground touch before Jump runs lets the jump fire while airborne.
        private static void Prefix(Character __instance)
        {
            // A null Plugin.Instance compares unequal to true, so the patch returns.
            if (Plugin.Instance?.Phase.InfiniteJumps != true) return;
            if (__instance != Player.m_localPlayer) return;
            // Writes 0 into the last ground touch time. A failed write is swallowed and leaves the
            // jump vanilla.
            try { Reflection.Set(__instance, "m_lastGroundTouch", 0f); } catch { }
        }
    }

    // ── Always can eat (and no food-time cooldown).
    //    • Always can eat → if all 3 food slots are full, overwrite the slot with the least
    //                       time left with the new food instead of rejecting it.
    //    • No food cooldown → refresh the burn time so you can eat again right away. ─────
    [HarmonyPatch(typeof(Player), "CanEat")]
    internal static class AlwaysEatPatch
    {
        /// <summary>
        /// Only forces the answer to true when either flag is set. The food slots themselves are
        /// changed by EatFoodPatch.
        /// </summary>
        private static void Postfix(Player __instance, ItemDrop.ItemData item, ref bool __result)
        {
            var f = Plugin.Instance?.Phase;
            if (f == null || __instance != Player.m_localPlayer || item == null) return;
            if (f.NoFoodCooldown || f.AlwaysCanEat) __result = true;
        }
    }

    /// <summary>
    /// EatFood is handled entirely in the Prefix when either food flag is set. The Prefix sets
    /// __result itself and returns false so the original does not run.
    /// </summary>
    [HarmonyPatch(typeof(Player), "EatFood")]
    internal static class EatFoodPatch
    {
        // Returns true → run original EatFood; false → we handled it (with modified state).
        private static bool Prefix(Player __instance, ItemDrop.ItemData item, ref bool __result)
        {
            var f = Plugin.Instance?.Phase;
            if (f == null || __instance != Player.m_localPlayer || item == null) return true;
            if (!f.AlwaysCanEat && !f.NoFoodCooldown) return true;

            // Read as a non-generic IList because the slot fields are reached only by reflection
            // on their names. A missing list falls back to vanilla.
            var foods = Reflection.Get<System.Collections.IList>(__instance, "m_foods");
            if (foods == null) return true;

            // Reset burn time on the slot that already has this food.
            foreach (var slot in foods)
            {
                if (slot == null) continue;
                var st = slot.GetType();
                // Slots match by the item's shared m_name, and the first matching slot wins.
                var currItem = st.GetField("m_item")?.GetValue(slot) as ItemDrop.ItemData;
                if (currItem != null && currItem.m_shared.m_name == item.m_shared.m_name)
                {
                    if (f.NoFoodCooldown || f.AlwaysCanEat)
                    {
                        // Refills the matched slot's burn time and its health, stamina and eitr
                        // values from the eaten item's shared data.
                        st.GetField("m_time")?.SetValue(slot, item.m_shared.m_foodBurnTime);
                        st.GetField("m_health")?.SetValue(slot, item.m_shared.m_food);
                        st.GetField("m_stamina")?.SetValue(slot, item.m_shared.m_foodStamina);
                        st.GetField("m_eitr")?.SetValue(slot, item.m_shared.m_foodEitr);
                        // Calls UpdateFood with a zero time step and true after the direct field
                        // writes. The same call follows the slot overwrite below.
                        Reflection.Method(typeof(Player), "UpdateFood",
                            new[] { typeof(float), typeof(bool) }).Invoke(__instance, new object[] { 0f, true });
                        __result = true;
                        return false;
                    }
                }
            }

            // Overwrite the food slot with the least time left.
            if (!f.AlwaysCanEat || foods.Count < 3) return true;
            // Reached only with AlwaysCanEat and at least three slots. With fewer slots, or with
            // only NoFoodCooldown and no matching slot, vanilla EatFood runs.
            object slotToReplace = null; float best = float.MaxValue;
            foreach (var slot in foods)
            {
                if (slot == null) continue;
                // A missing m_time reads as 0, which makes that slot the first choice. Strict
                // less-than keeps the earliest slot on ties; for times 300, 120, 120 the second
                // slot is replaced.
                float timeLeft = (float)(slot.GetType().GetField("m_time")?.GetValue(slot) ?? 0f);
                if (timeLeft < best) { best = timeLeft; slotToReplace = slot; }
            }
            if (slotToReplace == null) return true;

            var t = slotToReplace.GetType();
            // Uses the drop prefab's name when the item has a prefab (Unity object truth test),
            // and otherwise the shared display name.
            t.GetField("m_name")?.SetValue(slotToReplace, item.m_dropPrefab ? item.m_dropPrefab.name : item.m_shared.m_name);
            t.GetField("m_item")?.SetValue(slotToReplace, item);
            t.GetField("m_time")?.SetValue(slotToReplace, item.m_shared.m_foodBurnTime);
            t.GetField("m_health")?.SetValue(slotToReplace, item.m_shared.m_food);
            t.GetField("m_stamina")?.SetValue(slotToReplace, item.m_shared.m_foodStamina);
            t.GetField("m_eitr")?.SetValue(slotToReplace, item.m_shared.m_foodEitr);
            Reflection.Method(typeof(Player), "UpdateFood",
                new[] { typeof(float), typeof(bool) }).Invoke(__instance, new object[] { 0f, true });
            __result = true;
            return false;
        }
    }

    // ── Keep inventory on death (suppresses tombstone) ────────────────────────────
    [HarmonyPatch(typeof(Player), "CreateTombStone")]
    internal static class KeepInventoryPatch
    {
        /// <summary>
        /// Returns false, skipping CreateTombStone, only when KeepInventory is true and the player
        /// is the local one. Every other player keeps the vanilla path.
        /// </summary>
        private static bool Prefix(Player __instance) =>
            Plugin.Instance?.Phase.KeepInventory != true || __instance != Player.m_localPlayer;
    }

    // ── No encumbrance ────────────────────────────────────────────────────────────
    [HarmonyPatch(typeof(Player), "IsEncumbered")]
    internal static class NoEncumberPatch
    {
        private static void Postfix(Player __instance, ref bool __result)
        {
            // Tests Plugin.Instance through its bool conversion before reading Phase.
            if (Plugin.Instance && __instance == Player.m_localPlayer && Plugin.Instance.Phase.NoEncumber)
                __result = false;
        }
    }

    // ── Build anywhere: bypass OverlapsOtherPiece / MysticalForce / NoBuildArea / Unstable ──
    // Placement uses m_placementStatus.
    [HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
    internal static class BuildEverywherePatch
    {
        private static void Postfix(Player __instance)
        {
            var f = Plugin.Instance?.Phase;
            if (f == null || __instance != Player.m_localPlayer) return;
            if (!f.BuildEverywhere && !f.IgnoreUnstable && !f.IgnorePlayerBlock &&
                !f.IgnoreMysticalForce && !f.AllowOverlap) return;
            // Any one of the five flags overwrites the status with 0 after each ghost update. The
            // flags are not told apart, so each one has the same effect.
            try { Reflection.Set(__instance, "m_placementStatus", 0); } catch { }
        }
    }

    // ── Free craft (bypass resource subtraction) ──────────────────────────────────
    [HarmonyPatch(typeof(Player), "HaveRequirements", typeof(Piece), typeof(Player.RequirementMode))]
    internal static class FreeCraftPiecePatch
    {
        /// <summary>
        /// Acts only when vanilla said no and the mode is CanBuild. FreeCraft forces true;
        /// otherwise CraftFromChests lets ChestInventory decide from nearby materials.
        /// </summary>
        private static void Postfix(Player __instance, Piece piece, Player.RequirementMode mode, ref bool __result)
        {
            if (__result) return;
            if (mode != Player.RequirementMode.CanBuild) return;
            if (!Plugin.Instance || __instance != Player.m_localPlayer) return;
            var ph = Plugin.Instance.Phase;
            if (ph.FreeCraft) { __result = true; return; }
            if (ph.CraftFromChests) __result = ChestInventory.HavePieceMaterials(__instance, piece);
        }
    }
    /// <summary>
    /// The Recipe overload. Discovery checks are left alone, so free craft does not reveal recipes.
    /// </summary>
    [HarmonyPatch(typeof(Player), "HaveRequirements", typeof(Recipe), typeof(bool), typeof(int), typeof(int))]
    internal static class FreeCraftRecipePatch
    {
        private static void Postfix(Player __instance, bool discover, ref bool __result)
        {
            if (__result || discover) return;
            if (!Plugin.Instance || __instance != Player.m_localPlayer) return;
            if (Plugin.Instance.Phase.FreeCraft) __result = true;
        }
    }

    // Craft From Containers: when the player's own items fall short, count materials
    // from nearby containers. Never grant when FreeCraft is on.
    [HarmonyPatch(typeof(Player), "HaveRequirementItems")]
    internal static class CraftFromChestsHaveItemsPatch
    {
        /// <summary>
        /// Leaves discovery checks and successful checks untouched. With FreeCraft on, the recipe
        /// answer already comes from FreeCraftRecipePatch.
        /// </summary>
        private static void Postfix(Player __instance, Recipe piece, bool discover,
            int qualityLevel, int amount, ref bool __result)
        {
            if (__result || discover) return;
            if (!Plugin.Instance || __instance != Player.m_localPlayer) return;
            var ph = Plugin.Instance.Phase;
            if (ph.FreeCraft || !ph.CraftFromChests) return;
            __result = ChestInventory.HaveRecipeMaterials(__instance, piece, qualityLevel, amount);
        }
    }
    [HarmonyPatch(typeof(Player), "ConsumeResources")]
    internal static class CraftFromChestsConsumePatch
    {
        // Free Craft takes precedence: when on, consume nothing and skip Craft-From-Containers entirely.
        private static bool Prefix(Player __instance, Piece.Requirement[] requirements,
            int qualityLevel, int itemQuality, int multiplier)
        {
            if (!Plugin.Instance || __instance != Player.m_localPlayer) return true;
            var ph = Plugin.Instance.Phase;
            // PlacementCostDisabled also skips consumption for the local player even without
            // FreeCraft. Returning false stops the original from subtracting anything.
            if (ph.FreeCraft || __instance.PlacementCostDisabled) return false;          // free: consume nothing
            if (!ph.CraftFromChests) return true;                  // controller off: vanilla
            // ChestInventory takes the materials, and the original is skipped so they are not
            // subtracted a second time.
            ChestInventory.ConsumeCraftMaterials(__instance, requirements, qualityLevel, itemQuality, multiplier);
            return false;                                          // we consumed materials ourselves
        }
    }

    // Free craft also reports the no-cost cheat as active for the local player.
    [HarmonyPatch(typeof(Player), "NoCostCheat")]
    internal static class FreeCraftNoCostPatch
    {
        private static void Postfix(Player __instance, ref bool __result)
        {
            // Only upgrades false to true, and only for the local player.
            if (Plugin.Instance && __instance == Player.m_localPlayer && Plugin.Instance.Phase.FreeCraft)
                __result = true;
        }
    }

    // Crafting panel pre-filter:
    // - FreeCraft: remove recipes whose item the player doesn't know from the available list
    //   before the UI builds rows, so they simply don't appear.
    [HarmonyPatch(typeof(Player), "GetAvailableRecipes")]
    internal static class FreeCraftRecipeListPatch
    {
        /// <summary>
        /// Edits the caller's list argument in place, after GetAvailableRecipes filled it.
        /// </summary>
        private static void Postfix(Player __instance, List<Recipe> available)
        {
            if (!Plugin.Instance || __instance != Player.m_localPlayer || !Plugin.Instance.Phase.FreeCraft) return;
            if (__instance.PlacementCostDisabled) return; // Build menu: show every building
            if (available == null) return;
            // Removes recipes that are null or lack item shared data, as well as recipes whose
            // item name the player does not know. The conditional maps a null recipe to null, so
            // it is removed without dereferencing r.m_item.
            available.RemoveAll(r =>
                (r == null ? null : r.m_item?.m_itemData?.m_shared) == null ||
                !__instance.IsRecipeKnown(r.m_item.m_itemData.m_shared.m_name));
        }
    }

    // ── Forge of Potential (no upgrade failure / no break) ────────────────────────
    // Temporarily pin the upgrade/break chances of the upgrader resources while the
    // vanilla craft completes, then restore the cached values.
    [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
    internal static class ForgeOfPotentialPatch
    {
        /// <summary>
        /// One entry per upgrader resource changed, holding the shared data reference and its
        /// chances from before the change.
        /// </summary>
        private struct ChanceState { internal ItemDrop.ItemData.SharedData shared; internal float upgrade, breakChance; }
        /// <summary>
        /// Static and shared between Prefix and Finalizer of one DoCrafting call. It is cleared at
        /// both ends.
        /// </summary>
        private static readonly List<ChanceState> restored = new List<ChanceState>();

        private static void Prefix(InventoryGui __instance)
        {
            // Cleared before any early return, so the Finalizer never restores entries from an
            // earlier call.
            restored.Clear();
            var f = Plugin.Instance?.Phase;
            if (f == null || !(f.ForgeAlwaysSucceed || f.ForgeNeverBreak)) return;
            if (!Player.m_localPlayer) return;
            var station = Player.m_localPlayer.GetCurrentCraftingStation();
            // Only stations with m_upgrader set are affected.
            if (!station || !station.m_upgrader) return;

            var recipe = Reflection.Get<Recipe>(__instance, "m_craftRecipe");
            if (recipe?.m_resources == null) return;
            foreach (var req in recipe.m_resources)
            {
                if (req == null || !req.m_upgraderResource) continue;
                if (req.m_resItem?.m_itemData?.m_shared == null) continue;
                var shared = req.m_resItem.m_itemData.m_shared;
                // The original chances are captured before either is pinned.
                restored.Add(new ChanceState { shared = shared, upgrade = shared.m_upgradeChance, breakChance = shared.m_breakChance });
                // Success chance is pinned to 1 and break chance to 0, each under its own flag.
                if (f.ForgeAlwaysSucceed) shared.m_upgradeChance = 1f;
                if (f.ForgeNeverBreak)    shared.m_breakChance = 0f;
            }
        }

        /// <summary>
        /// A Harmony finalizer runs whether or not DoCrafting throws, so the pinned chances are
        /// always put back.
        /// </summary>
        private static void Finalizer()
        {
            foreach (var r in restored)
            {
                if (r.shared == null) continue;
                r.shared.m_upgradeChance = r.upgrade;
                r.shared.m_breakChance = r.breakChance;
            }
            restored.Clear();
        }
    }

    // ── Workbench & forge: no roof needed ──────────────────────────────────────────
    [HarmonyPatch(typeof(CraftingStation), "CheckUsable")]
    internal static class WorkbenchNoRoofPatch
    {
        private static void Postfix(Player player, ref bool __result)
        {
            // The ?? false covers a null Plugin.Instance.
            if (!(Plugin.Instance?.Phase.WorkbenchNoRoof ?? false)) return;
            // Harmony binds player to CheckUsable's parameter, so only the local player's
            // usability check is forced true.
            if (player == Player.m_localPlayer) __result = true;
        }
    }

    // ── Workbench & forge: always level 10 ────────────────────────────────────────
    [HarmonyPatch(typeof(CraftingStation), "GetLevel")]
    internal static class StationLevelPatch
    {
        private static void Postfix(ref int __result)
        {
            // Raises the level to at least 10 and never lowers it: 3 becomes 10, and 12 stays 12.
            // It applies to every station, not only the local player's.
            if (Plugin.Instance?.Phase.StationLevel10?? false)
                __result = Math.Max(__result, 10);
        }
    }

    // ── Ship movement / stability / fly ───────────────────────────────────────────
    // Force and damping values are scaled in Prefix for the duration of the original
    // method and restored in Finalizer from the captured per-call state.
    [HarmonyPatch(typeof(Ship), "CustomFixedUpdate")]
    internal static class ShipMovementBoostPatch
    {
        /// <summary>
        /// Per-call snapshot handed from Prefix to Finalizer through Harmony's __state. When active
        /// is false, nothing was changed.
        /// </summary>
        private struct State
        {
            public bool active;
            public float sail, back, stear, stearVel,
                         angular, damp, side, forward;
        }

        private static void Prefix(Ship __instance, out State __state)
        {
            // The default value leaves active false, so the Finalizer does nothing after any early
            // return.
            __state = default;
            var f = Plugin.Instance?.Phase;
            var player = Player.m_localPlayer;
            if (f == null || !player || !__instance) return;
            if (!f.BoatBoost && !f.BoatStable) return;
            // Only the ship the local player is controlling is scaled.
            if (player.GetControlledShip() != __instance) return;

            __state.active = true;
            __state.sail = __instance.m_sailForceFactor;
            __state.back = __instance.m_backwardForce;
            __state.stear = __instance.m_stearForce;
            __state.stearVel = __instance.m_stearVelForceFactor;
            __state.angular = __instance.m_angularDamping;
            __state.damp = __instance.m_damping;
            __state.side = __instance.m_dampingSideway;
            __state.forward = __instance.m_dampingForward;

            if (f.BoatBoost)
            {
                // Multiplier clamped to 1..8. For example, with 4 the sail and backward forces are
                // ×4, steering force ×Lerp(1,4,0.65)=2.95, and steering velocity factor
                // ×Lerp(1,4,0.45)=2.35.
                float mult = Mathf.Clamp(f.BoatSpeedMult, 1f, 8f);
                __instance.m_sailForceFactor = __state.sail * mult;
                __instance.m_backwardForce = __state.back * mult;
                __instance.m_stearForce = __state.stear * Mathf.Lerp(1f, mult, 0.65f);
                __instance.m_stearVelForceFactor = __state.stearVel * Mathf.Lerp(1f, mult, 0.45f);
            }
            if (f.BoatStable)
            {
                // Each damping value takes the larger of a multiplicative and an additive bump.
                // For example, angular 0.5 becomes max(1.5, 2.0)=2.0, and angular 2 becomes max(6,
                // 3.5)=6.
                __instance.m_angularDamping = Mathf.Max(__state.angular * 3f, __state.angular + 1.5f);
                __instance.m_damping = Mathf.Max(__state.damp * 1.8f, __state.damp + 0.5f);
                __instance.m_dampingSideway = Mathf.Max(__state.side * 2f, __state.side + 0.5f);
                // Forward damping is raised only without BoatBoost.
                if (!f.BoatBoost)
                    __instance.m_dampingForward = Mathf.Max(__state.forward * 1.5f, __state.forward + 0.3f);
            }
        }

        /// <summary>
        /// Restores all eight captured fields whenever the Prefix marked the state active.
        /// </summary>
        private static void Finalizer(Ship __instance, State __state)
        {
            if (!__state.active || !__instance) return;
            __instance.m_sailForceFactor = __state.sail;
            __instance.m_backwardForce = __state.back;
            __instance.m_stearForce = __state.stear;
            __instance.m_stearVelForceFactor = __state.stearVel;
            __instance.m_angularDamping = __state.angular;
            __instance.m_damping = __state.damp;
            __instance.m_dampingSideway = __state.side;
            __instance.m_dampingForward = __state.forward;
        }
    }

    // Boat Fly: while steering a ship, clear the jump control on the local player so the
    // helm stays active and Space lifts the ship instead of jumping off.
    [HarmonyPatch(typeof(Player), "SetControls")]
    internal static class BoatFlyKeepHelmPatch
    {
        /// <summary>
        /// jump is passed by ref, so clearing it changes what SetControls receives.
        /// </summary>
        private static void Prefix(Player __instance, ref bool jump)
        {
            if (!jump) return;
            if (Plugin.Instance?.Phase?.BoatFly != true) return;
            if (__instance != Player.m_localPlayer) return;
            // A null controlled ship fails the Unity truth test, and the jump stays vanilla.
            if (!__instance.GetControlledShip()) return; // on foot - vanilla jump
            jump = false; // stay on boat; keyboard still passed for ship Jump/Crouch vertical
        }
    }
    [HarmonyPatch(typeof(Ship), "CustomFixedUpdate")]
    internal static class ShipBoatFlyPatch
    {
        /// <summary>
        /// The ship whose rigidbody gravity this patch has turned off. GravityOwnedValue holds that
        /// body's useGravity value from before.
        /// </summary>
        private static Ship GravityOwnedShip;
        private static bool GravityOwnedValue = true;

        /// <summary>
        /// Returns null for a missing ship or a failed reflection read.
        /// </summary>
        private static Rigidbody Body(Ship ship)
        {
            if (!ship) return null;
            try { return Reflection.Get<Rigidbody>(ship, "m_body"); }
            catch { return null; }
        }

        /// <summary>
        /// Puts back the captured gravity value and forgets the owner. If the body is already gone,
        /// it only forgets.
        /// </summary>
        private static void RestoreGravity()
        {
            var body = Body(GravityOwnedShip);
            if (!body) { GravityOwnedShip = null; return; }
            body.useGravity = GravityOwnedValue;
            GravityOwnedShip = null;
        }

        /// <summary>
        /// Maps the speed setting to a signed share of fly speed; Back is negative, which reverses
        /// direction. For example, Half at 22 gives 12.1.
        /// </summary>
        private static float ThrustFactor(Ship.Speed speed)
        {
            switch (speed)
            {
                case Ship.Speed.Full: return 1f;
                case Ship.Speed.Half: return 0.55f;
                case Ship.Speed.Slow: return 0.35f;
                case Ship.Speed.Back: return -0.5f;
                default: return 0f;
            }
        }

        // Runs after the ship's own physics update on the owning client each tick.
        private static void Postfix(Ship __instance)
        {
            var f = Plugin.Instance?.Phase;
            var player = Player.m_localPlayer;
            // Excludes the Capturing state, ships the player is not steering, and ships this
            // client does not own.
            bool flyOwned = f != null && f.BoatFly && player && __instance
                && !Plugin.Capturing
                && player.GetControlledShip() == __instance
                && __instance.IsOwner();
            if (!flyOwned)
            {
                // The postfix runs for every ship, so only the ship holding gravity restores it.
                // Other ships do not disturb it.
                if (GravityOwnedShip == __instance) RestoreGravity();
                return;
            }

            Rigidbody body = Body(__instance);
            if (!body) return;

            // Switching ships restores the previous ship first, so at most one ship's gravity is
            // held.
            if (GravityOwnedShip != __instance)
            {
                if (GravityOwnedShip) RestoreGravity();
                GravityOwnedShip = __instance;
                GravityOwnedValue = body.useGravity;
            }

            // Base 22. With BoatBoost and multiplier 4, the speed is 22×Lerp(1,4,0.5)=55.
            float flySpeed = 22f;
            if (f.BoatBoost)
                flySpeed *= Mathf.Lerp(1f, Mathf.Clamp(f.BoatSpeedMult, 1f, 8f), 0.5f);

            bool jump = false;
            bool crouch = false;
            // Input failures leave both jump and crouch false.
            try
            {
                jump = ZInput.GetButton("Jump") || ZInput.GetButton("JoyJump");
                crouch = ZInput.GetKey(KeyCode.LeftControl, true)
                    || ZInput.GetButtonPressedTimer("JoyCrouch") > 0.33f;
            }
            catch { }

            Vector3 vel = body.linearVelocity;
            // Jump climbs and crouch sinks at fly speed. With neither pressed, vertical speed
            // eases 28% toward zero each tick, so 10 becomes 7.2.
            float verticalTarget = vel.y;
            if (jump)
                verticalTarget = flySpeed;
            else if (crouch)
                verticalTarget = -flySpeed;
            else
                verticalTarget = Mathf.Lerp(vel.y, 0f, 0.28f);

            float horizSpeed = ThrustFactor(__instance.GetSpeedSetting()) * flySpeed;
            Vector3 horizDir = __instance.transform.forward;
            horizDir.y = 0f;
            // If the ship's forward vector points almost straight up or down, its flattened
            // direction falls back to world forward.
            if (horizDir.sqrMagnitude > 0.0001f) horizDir.Normalize();
            else horizDir = Vector3.forward;
            Vector3 targetHoriz = horizDir * horizSpeed;

            // Horizontal velocity blends halfway to the target while thrusting. At zero thrust it
            // blends only 14%, so the ship coasts to a stop.
            Vector3 horiz = Vector3.Lerp(new Vector3(vel.x, 0f, vel.z), targetHoriz,
                horizSpeed == 0f ? 0.14f : 0.5f);

            body.linearVelocity = new Vector3(horiz.x, verticalTarget, horiz.z);

            float rudder = __instance.GetRudderValue();
            const float turnStrength = 1.25f;
            Vector3 angular = body.angularVelocity;
            // Pitch and roll spin decay 45% per tick, and yaw is set directly from the rudder;
            // rudder 1 gives -1.25.
            body.angularVelocity = new Vector3(
                Mathf.Lerp(angular.x, 0f, 0.45f),
                -rudder * turnStrength,
                Mathf.Lerp(angular.z, 0f, 0.45f));

            Quaternion rot = body.rotation;
            Vector3 euler = rot.eulerAngles;
            Quaternion upright = Quaternion.Euler(0f, euler.y, 0f);
            // When tilted more than 0.35 degrees, the ship levels 18% per tick toward upright and
            // keeps its heading.
            if (Quaternion.Angle(rot, upright) > 0.35f)
                body.MoveRotation(Quaternion.Slerp(rot, upright, 0.18f));

            // Gravity is turned off on every flown tick and is restored only through
            // RestoreGravity.
            body.useGravity = false;
        }
    }

    // ── Walk / run / swim / sneak speed multipliers ───────────────────────────────
    // Scales m_speed / m_walkSpeed / m_runSpeed / m_crouchSpeed / m_swimSpeed for the
    // duration of UpdateWalking/UpdateSwimming and restores the vanilla values afterwards.
    [HarmonyPatch(typeof(Character), "UpdateWalking")]
    internal static class PlayerMoveSpeedWalkPatch
    {
        /// <summary>
        /// Snapshot of the four speeds for the Finalizer. When active is false, nothing was
        /// changed.
        /// </summary>
        private struct State
        {
            public bool active;
            public float speed, walk, run, crouch;
        }

        private static void Prefix(Character __instance, out State __state)
        {
            __state = default;
            var f = Plugin.Instance?.Phase;
            if (f == null || __instance != Player.m_localPlayer) return;
            // Leaves debug flying untouched.
            if (__instance is Player player && player.IsDebugFlying()) return;

            float walkM = Mathf.Clamp(f.WalkSpeedMult, 0.1f, 10f);
            float runM = Mathf.Clamp(f.RunSpeedMult, 0.1f, 10f);
            float sneakM = Mathf.Clamp(f.SneakSpeedMult, 0.1f, 10f);
            // If all three multipliers are within 0.001 of 1, nothing is changed and the Finalizer
            // has nothing to restore.
            if (Mathf.Abs(walkM - 1f) < 0.001f && Mathf.Abs(runM - 1f) < 0.001f
                && Mathf.Abs(sneakM - 1f) < 0.001f) return;

            __state.active = true;
            __state.speed = __instance.m_speed;
            __state.walk = __instance.m_walkSpeed;
            __state.run = __instance.m_runSpeed;
            __state.crouch = __instance.m_crouchSpeed;

            // m_speed follows the walk multiplier, not the run one. For example, with walk 2 and
            // run 1.5, a run speed of 7 becomes 10.5.
            __instance.m_speed = __state.speed * walkM;
            __instance.m_walkSpeed = __state.walk * walkM;
            __instance.m_runSpeed = __state.run * runM;
            __instance.m_crouchSpeed = __state.crouch * sneakM;
        }

        private static void Finalizer(Character __instance, State __state)
        {
            if (!__state.active || !__instance) return;
            __instance.m_speed = __state.speed;
            __instance.m_walkSpeed = __state.walk;
            __instance.m_runSpeed = __state.run;
            __instance.m_crouchSpeed = __state.crouch;
        }
    }

    [HarmonyPatch(typeof(Character), "UpdateSwimming")]
    internal static class PlayerMoveSpeedSwimPatch
    {
        /// <summary>
        /// A null state means the swim speed was not changed.
        /// </summary>
        private static void Prefix(Character __instance, out float? __state)
        {
            __state = null;
            var f = Plugin.Instance?.Phase;
            if (f == null || __instance != Player.m_localPlayer) return;
            if (__instance is Player player && player.IsDebugFlying()) return;

            float m = Mathf.Clamp(f.SwimSpeedMult, 0.1f, 10f);
            if (Mathf.Abs(m - 1f) < 0.001f) return;
            __state = __instance.m_swimSpeed;
            __instance.m_swimSpeed = __state.Value * m;
        }

        private static void Finalizer(Character __instance, float? __state)
        {
            if (!__state.HasValue || !__instance) return;
            __instance.m_swimSpeed = __state.Value;
        }
    }

    // ── Building / structures: Indestructible buildings (also local boat / attached cart) ─
    [HarmonyPatch(typeof(WearNTear), "Damage")]
    internal static class IndestructibleHitPatch
    {
        /// <summary>
        /// Returning false skips Damage whenever ShouldBlock says so.
        /// </summary>
        private static bool Prefix(WearNTear __instance) =>
            !WearNTearInvuln.ShouldBlock(__instance);
    }

    [HarmonyPatch(typeof(WearNTear), "ApplyDamage")]
    internal static class IndestructibleWearPatch
    {
        private static bool Prefix(WearNTear __instance) =>
            !WearNTearInvuln.ShouldBlock(__instance);
    }

    internal static class WearNTearInvuln
    {
        /// <summary>
        /// IndestructibleBuildings blocks every piece. The boat and cart flags block only pieces of
        /// the local player's controlled ship or attached cart.
        /// </summary>
        internal static bool ShouldBlock(WearNTear wear)
        {
            var ph = Plugin.Instance?.Phase;
            if (ph == null || !wear) return false;
            if (ph.IndestructibleBuildings) return true;
            if (ph.BoatInfHealth && IsLocalControlledShip(wear)) return true;
            if (ph.CartInfHealth && IsLocalAttachedCart(wear)) return true;
            return false;
        }

        private static bool IsLocalControlledShip(WearNTear wear)
        {
            var player = Player.m_localPlayer;
            if (!player) return false;
            Ship ship = player.GetControlledShip();
            if (!ship) return false;
            // The piece counts as part of the ship when a Ship component sits on it or on one of
            // its parents.
            Ship owner = wear.GetComponentInParent<Ship>();
            return owner && owner == ship;
        }

        private static bool IsLocalAttachedCart(WearNTear wear)
        {
            var player = Player.m_localPlayer;
            if (!player) return false;
            Vagon vagon = wear.GetComponentInParent<Vagon>();
            if (!vagon || !vagon.IsAttached()) return false;
            GameObject attached = null;
            try { attached = Reflection.Get<GameObject>(vagon, "m_attachedObject"); }
            catch { }
            // Compares the cart's attached object with the player's GameObject. A failed
            // reflection read leaves null, which does not match.
            return attached == player.gameObject;
        }
    }

    // ── Building & structures: no wear/damage in rain / offshore water ────────────
    [HarmonyPatch(typeof(WearNTear), "IsWet")]
    internal static class BuildingWetWearPatch
    {
        private static void Postfix(ref bool __result)
        {
            var f = Plugin.Instance?.Phase;
            // Only turns true into false, and either flag has the same effect on every WearNTear,
            // not only the local player's.
            if (f != null && __result && (f.NoRainDamage || f.NoUnderwaterBuildingDamage))
                __result = false; // treat building as dry for weather wear
        }
    }

    // ── Stations don't need fuel ──────────────────────────────────────────────────
    // The ZDO writes happen in a Prefix, before the original reads the fuel value, and
    // only on the ZDO owner.
    [HarmonyPatch(typeof(Smelter), "UpdateSmelter")]
    internal static class SmelterFuelPatch
    {
        private static void Prefix(Smelter __instance)
        {
            var f = Plugin.Instance?.Phase;
            if (f == null || !(f.InfStationFuel || f.StationAlwaysOn || f.StationSlots999)) return;
            var nview = __instance.GetComponent<ZNetView>();
            // Only the ZDO owner writes, so other clients do not write conflicting values.
            if (!nview || !nview.IsValid() || !nview.IsOwner()) return;
            // Any failure skips the remaining writes for this tick, and UpdateSmelter still runs.
            try
            {
                if (f.InfStationFuel && __instance.m_maxFuel > 0)
                {
                    // Fuel is set to at least 10: a max of 5 gives 10, and a max of 20 gives 20.
                    // Stations with no fuel capacity are skipped.
                    nview.GetZDO().Set(ZDOVars.s_fuel, Mathf.Max(10f, __instance.m_maxFuel));
                }
                if (f.StationAlwaysOn)
                {
                    // Both fields are overwritten before the original reads them on each update.
                    Reflection.Set(__instance, "m_haveRoof", true);
                    Reflection.Set(__instance, "m_blockedSmoke", false);
                }
                if (f.StationSlots999)
                {
                    // When nothing is queued, queue the first conversion's input item.
                    if (__instance.m_conversion != null && __instance.m_conversion.Count > 0
                        && nview.GetZDO().GetInt(ZDOVars.s_queued, 0) <= 0)
                    {
                        var from = __instance.m_conversion[0].m_from;
                        if (from != null && !string.IsNullOrEmpty(from.m_itemData?.m_shared?.m_name))
                        {
                            // Writes the input prefab's name under "item0", sets the queue count
                            // to 1 and clears the cheated-queue flag.
                            nview.GetZDO().Set("item0", from.gameObject.name);
                            nview.GetZDO().Set(ZDOVars.s_queued, 1, false);
                            nview.GetZDO().Set(ZDOVars.s_cheatedQueued, false);
                        }
                    }
                }
            }
            catch { }
        }
    }

    [HarmonyPatch(typeof(Fireplace), "UpdateFireplace")]
    internal static class FireplaceFuelPatch
    {
        private static void Prefix(Fireplace __instance)
        {
            var f = Plugin.Instance?.Phase;
            if (f == null || !(f.InfStationFuel || f.FireplaceNoWet)) return;
            var nview = __instance.GetComponent<ZNetView>();
            // Owner-only, like the smelter patch, and failures inside are swallowed.
            if (!nview || !nview.IsValid() || !nview.IsOwner()) return;
            try
            {
                if (f.InfStationFuel)
                {
                    // Refills fuel to exactly the maximum before each update.
                    nview.GetZDO().Set(ZDOVars.s_fuel, __instance.m_maxFuel);
                }
                if (f.FireplaceNoWet)
                {
                    // Cleared before the update; FireplaceWetPatch also clears it after CheckWet.
                    Reflection.Set(__instance, "m_wet", false);
                }
            }
            catch { }
        }
    }

    [HarmonyPatch(typeof(Fireplace), "CheckWet")]
    internal static class FireplaceWetPatch
    {
        private static void Postfix(Fireplace __instance)
        {
            if (Plugin.Instance?.Phase.FireplaceNoWet == true)
            {
                // Overrides whatever CheckWet just decided, and failures are swallowed.
                try { Reflection.Set(__instance, "m_wet", false); } catch { }
            }
        }
    }
}
