/*
 * Implements gameplay helpers and Harmony patches for the admin menu. The helpers apply or clear
 * status effects, keep Rested active, teleport to the crosshair and scale hit damage. The patches
 * read flags and multipliers from Plugin.Instance.Phase on each patched game call. Most patches
 * act only on the local player's objects, or, for production stations, only when this peer owns
 * the network view; otherwise they fall through to the game's code. Patches that change a
 * component field for one call save the old value in __state in the Prefix and restore it in a
 * Finalizer, which Harmony runs even when the original throws. Multipliers are clamped to fixed
 * ranges and count as off within a small tolerance of 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ValheimAdminMenu
{
    internal static class FeatureSuite
    {
        /// <summary>
        /// The hash is computed once with the game's stable string hash, the same key SEMan uses to
        /// find the effect by name.
        /// </summary>
        private static readonly int RestedHash = StringExtensionMethods.GetStableHashCode("Rested");

        /// <summary>
        /// Adds Rested when it is absent and restarts its timer either way, so the effect stays up
        /// only while this keeps being called before it runs out. It returns quietly when the
        /// player or its status manager is missing.
        /// </summary>
        internal static void MaintainRested(Player player)
        {
            if (!player) return;
            SEMan se = player.GetSEMan();
            if (se == null) return;
            var rested = se.GetStatusEffect(RestedHash);
            if (rested == null)
            {
                // The effect is fetched again after adding, because the add call's result is not
                // used here.
                se.AddStatusEffect(RestedHash, resetTime: true);
                rested = se.GetStatusEffect(RestedHash);
            }
            // The second lookup can still come back null, so the timer reset is null-guarded
            // rather than assumed.
            rested?.ResetTime();
        }

        /// <summary>
        /// Throws ArgumentException for a blank or unknown name and InvalidOperationException
        /// before ObjectDB exists, leaving the caller to show the error. The name's stable hash
        /// must match a registered effect; the effect is then added by its own NameHash.
        /// </summary>
        internal static void ApplyStatusEffect(string name)
        {
            Player p = Plugin.Instance.RequirePlayer();
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("Choose a status effect.");
            if (!ObjectDB.instance) throw new InvalidOperationException("ObjectDB is not ready.");
            int hash = name.GetStableHashCode();
            StatusEffect se = ObjectDB.instance.GetStatusEffect(hash);
            if (!se) throw new ArgumentException("Unknown status effect \"" + name + "\".");
            p.GetSEMan().AddStatusEffect(se.NameHash(), resetTime: true);
            Plugin.Instance.Report("Applied " + StatusLabel(se) + ".");
        }

        /// <summary>
        /// The name is hashed directly with no ObjectDB lookup, so the report is printed whether or
        /// not a matching effect was active.
        /// </summary>
        internal static void RemoveStatusEffect(string name)
        {
            Player p = Plugin.Instance.RequirePlayer();
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("Choose a status effect.");
            p.GetSEMan().RemoveStatusEffect(name.GetStableHashCode(), true);
            Plugin.Instance.Report("Removed status effect " + name + ".");
        }

        internal static void RemoveAllStatusEffects()
        {
            Player p = Plugin.Instance.RequirePlayer();
            p.GetSEMan().RemoveAllStatusEffects(true);
            Plugin.Instance.Report(L.T("ui.cleared_active_status_effects"));
        }

        /// <summary>
        /// Builds a menu label of the form "localized name (prefab name)". For example, a localized
        /// name of "Wet" on prefab "Wet" gives "Wet (Wet)". It falls back to the bare prefab name
        /// when localization yields nothing or an unresolved token starting with "$" or "??", and
        /// returns "" for a null or destroyed effect.
        /// </summary>
        internal static string StatusLabel(StatusEffect se)
        {
            if (!se) return "";
            string label = Localization.instance != null ? Localization.instance.Localize(se.m_name) : se.m_name;
            if (string.IsNullOrWhiteSpace(label) || label.StartsWith("$", StringComparison.Ordinal) || label.StartsWith("??", StringComparison.Ordinal)) return se.name;
            return label + " (" + se.name + ")";
        }

        /// <summary>
        /// RequirePlayer is called only for its check; its return value is unused.
        /// </summary>
        internal static void TeleportToCrosshair()
        {
            Plugin.Instance.RequirePlayer();
            // Prefers the game camera and falls back to Unity's main camera, so teleporting still
            // works when GameCamera is not set.
            Transform cam = GameCamera.instance ? GameCamera.instance.transform : (Camera.main != null ? Camera.main.transform : null);
            if (!cam) throw new InvalidOperationException("Camera is not ready.");
            Vector3 origin = cam.position;
            Vector3 dir = cam.forward;
            // The ray hits terrain, building pieces, characters and items, and ignores triggers,
            // so it stops at what the crosshair visibly points at.
            int mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "vehicle", "character_trigger", "character", "item");
            if (Physics.Raycast(origin, dir, out RaycastHit hit, 400f, mask, QueryTriggerInteraction.Ignore))
            {
                // Lifts the landing point 0.35 m off the surface along its normal plus 0.15 m up,
                // so the player is not placed inside it. On flat ground at y = 30 this gives y =
                // 30.5.
                Vector3 safe = hit.point + hit.normal * 0.35f + Vector3.up * 0.15f;
                Plugin.Instance.Features.Teleport(safe);
                return;
            }
            // When nothing is hit within 400 m, the player is moved 40 m straight ahead along the
            // view direction.
            Plugin.Instance.Features.Teleport(origin + dir.normalized * 40f);
        }

        /// <summary>
        /// Multiplies every damage type in place. The parameter is ref, so the struct stored in
        /// HitData is changed rather than a copy.
        /// </summary>
        private static void ScaleDamage(ref HitData.DamageTypes d, float mult)
        {
            d.m_damage *= mult;
            d.m_blunt *= mult;
            d.m_slash *= mult;
            d.m_pierce *= mult;
            d.m_chop *= mult;
            d.m_pickaxe *= mult;
            d.m_fire *= mult;
            d.m_frost *= mult;
            d.m_lightning *= mult;
            d.m_poison *= mult;
            d.m_spirit *= mult;
        }

        /// <summary>
        /// Only hits whose attacker is the local player are changed. Damage is clamped to 0–50 and
        /// push force to 0–20, and each is skipped when within 0.001 of 1. A multiplier of 2 turns
        /// 30 slash into 60.
        /// </summary>
        internal static void ModifyOutgoingHit(HitData hit)
        {
            PhaseFeatures ph = Plugin.Instance?.Phase;
            if (ph == null || hit == null) return;
            if (hit.GetAttacker() != Player.m_localPlayer) return;
            float dmg = Mathf.Clamp(ph.OutgoingDamageMult, 0f, 50f);
            if (Mathf.Abs(dmg - 1f) > 0.001f) ScaleDamage(ref hit.m_damage, dmg);
            float push = Mathf.Clamp(ph.HitPushMult, 0f, 20f);
            if (Mathf.Abs(push - 1f) > 0.001f) hit.m_pushForce *= push;
        }

        /// <summary>
        /// Only hits on the local player are changed. Fall hits are zeroed when no-fall, freecam
        /// build or flying mount is on. The bool result marks that case, but the prefix below
        /// ignores it. Other damage is scaled by the incoming multiplier, clamped to 0–10.
        /// </summary>
        internal static bool ModifyIncomingHit(Character target, HitData hit)
        {
            PhaseFeatures ph = Plugin.Instance?.Phase;
            if (ph == null || hit == null) return true;
            if (target != Player.m_localPlayer) return true;
            if ((ph.NoFallDamage || ph.FreecamBuild || ph.FlyingMount) && hit.m_hitType == HitData.HitType.Fall)
            {
                hit.m_damage = default(HitData.DamageTypes);
                return false;
            }
            float mult = Mathf.Clamp(ph.IncomingDamageMult, 0f, 10f);
            if (Mathf.Abs(mult - 1f) > 0.001f) ScaleDamage(ref hit.m_damage, mult);
            return true;
        }
    }

    [HarmonyPatch(typeof(Character), "ApplyDamage")]
    internal static class DamageMultApplyPatch
    {
        /// <summary>
        /// Both modifiers run on every ApplyDamage and each checks its own side. A player hit on an
        /// enemy is scaled as outgoing, an enemy hit on the player as incoming, and a hit the
        /// player deals to themself gets both.
        /// </summary>
        private static void Prefix(Character __instance, HitData hit)
        {
            FeatureSuite.ModifyOutgoingHit(hit);
            FeatureSuite.ModifyIncomingHit(__instance, hit);
        }
    }

    [HarmonyPatch(typeof(Character), "AddStaggerDamage")]
    internal static class StaggerProtectPatch
    {
        private static bool Prefix(Character __instance)
        {
            // The != true test treats a missing plugin the same as the flag being off.
            if (Plugin.Instance?.Phase.StaggerProtection != true) return true;
            // Returning false skips the game's stagger damage only for the local player; every
            // other character staggers normally.
            return __instance != Player.m_localPlayer;
        }
    }

    [HarmonyPatch(typeof(Character), "Stagger")]
    internal static class StaggerBlockPatch
    {
        private static bool Prefix(Character __instance)
        {
            if (Plugin.Instance?.Phase.StaggerProtection != true) return true;
            // Same rule as the stagger damage patch, applied to the stagger itself.
            return __instance != Player.m_localPlayer;
        }
    }

    [HarmonyPatch(typeof(Skills), "OnDeath")]
    internal static class PreventSkillLossPatch
    {
        /// <summary>
        /// Skips the death skill penalty only for the local player's Skills object when either
        /// skill-loss flag is on. A missing local player lets the original run.
        /// </summary>
        private static bool Prefix(Skills __instance)
        {
            PhaseFeatures ph = Plugin.Instance?.Phase;
            if (ph == null || (!ph.PreventSkillLoss && !ph.FreezeSkills)) return true;
            Player lp = Player.m_localPlayer;
            return !lp || __instance != lp.GetSkills();
        }
    }

    [HarmonyPatch(typeof(Skills), "LowerAllSkills")]
    internal static class LowerSkillsBlockPatch
    {
        /// <summary>
        /// Blocks the skill-lowering call under the same flags and ownership rule as the death
        /// patch.
        /// </summary>
        private static bool Prefix(Skills __instance)
        {
            PhaseFeatures ph = Plugin.Instance?.Phase;
            if (ph == null || (!ph.PreventSkillLoss && !ph.FreezeSkills)) return true;
            Player lp = Player.m_localPlayer;
            return !lp || __instance != lp.GetSkills();
        }
    }

    [HarmonyPatch(typeof(Skills), "RaiseSkill")]
    internal static class FreezeXpPatch
    {
        /// <summary>
        /// Skipping RaiseSkill freezes skill gains for the local player when either FreezeXp or
        /// FreezeSkills is on.
        /// </summary>
        private static bool Prefix(Skills __instance)
        {
            PhaseFeatures ph = Plugin.Instance?.Phase;
            if (ph == null || (!ph.FreezeXp && !ph.FreezeSkills)) return true;
            Player lp = Player.m_localPlayer;
            return !lp || __instance != lp.GetSkills();
        }
    }

    [HarmonyPatch(typeof(BaseAI), "UpdateAI")]
    internal static class FreezeAiPatch
    {
        /// <summary>
        /// Skips UpdateAI for untamed non-player characters. Global freeze stops all of them.
        /// Nearby freeze stops those within the world radius of the local player, with a minimum of
        /// 8 m. A radius of 5 becomes 8, so a creature 6 m away freezes while one 10 m away keeps
        /// running. Squared distances avoid a square root.
        /// </summary>
        private static bool Prefix(BaseAI __instance)
        {
            PhaseFeatures ph = Plugin.Instance?.Phase;
            if (ph == null || (!ph.FreezeAiGlobal && !ph.FreezeAiNearby)) return true;
            Character c = null;
            try
            {
                c = Reflection.Get<Character>(__instance, "m_character");
            }
            catch { }
            if (!c || c is Player || c.IsTamed()) return true;
            if (ph.FreezeAiGlobal) return false;
            Player lp = Player.m_localPlayer;
            if (!lp) return true;
            float r = Mathf.Max(8f, Plugin.Instance.World.Radius);
            return (lp.transform.position - c.transform.position).sqrMagnitude > r * r;
        }
    }

    [HarmonyPatch(typeof(Player), "UpdatePlacement")]
    internal static class BuildDistancePatch
    {
        private struct State
        {
            public bool active;
            public float max;
        }

        private static void Prefix(Player __instance, out State __state)
        {
            __state = default(State);
            PhaseFeatures ph = Plugin.Instance?.Phase;
            if (ph == null || __instance != Player.m_localPlayer || !ph.ExtendedBuildDistance) return;
            // For example, a base distance of 8 with multiplier 2.5 allows placing at 20 m during
            // this call. Multipliers up to 1.001 are skipped.
            float m = Mathf.Clamp(ph.BuildDistanceMult, 1f, 20f);
            if (m <= 1.001f) return;
            __state.active = true;
            __state.max = __instance.m_maxPlaceDistance;
            __instance.m_maxPlaceDistance = __state.max * m;
        }

        private static void Finalizer(Player __instance, State __state)
        {
            // Puts the original distance back so the boost never stays on the player object.
            if (__state.active) __instance.m_maxPlaceDistance = __state.max;
        }
    }

    [HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
    internal static class FineRotationPatch
    {
        private struct State
        {
            public bool active;
            public float degrees;
        }

        private static void Prefix(Player __instance, out State __state)
        {
            __state = default(State);
            PhaseFeatures ph = Plugin.Instance?.Phase;
            // While the ghost updates, the placement rotation step is set to 1 degree. The saved
            // value is restored afterwards.
            if (ph == null || !ph.FineBuildRotation || __instance != Player.m_localPlayer) return;
            try
            {
                __state.degrees = Reflection.Get<float>(__instance, "m_placeRotationDegrees");
                Reflection.Set(__instance, "m_placeRotationDegrees", 1f);
                __state.active = true;
            }
            catch
            {
                // On any reflection failure the state is cleared, so the Finalizer writes nothing
                // back.
                __state = default(State);
            }
        }

        private static void Finalizer(Player __instance, State __state)
        {
            if (!__state.active) return;
            try
            {
                Reflection.Set(__instance, "m_placeRotationDegrees", __state.degrees);
            }
            catch { }
        }
    }

    [HarmonyPatch(typeof(Smelter), "UpdateSmelter")]
    internal static class SmelterSpeedPatch
    {
        private struct State
        {
            public bool active;
            public float sec;
        }

        private static void Prefix(Smelter __instance, out State __state)
        {
            __state = default(State);
            PhaseFeatures ph = Plugin.Instance?.Phase;
            // Does nothing unless instant smelting is on or the speed multiplier differs from 1 by
            // at least 0.01.
            if (ph == null || (!ph.InstantSmelt && Mathf.Abs(ph.ProductionSpeedMult - 1f) < 0.01f)) return;
            ZNetView nv = __instance.GetComponent<ZNetView>();
            // Only the owning peer changes the timing, since that peer runs the smelter's
            // production.
            if (!nv || !nv.IsValid() || !nv.IsOwner()) return;
            __state.active = true;
            __state.sec = __instance.m_secPerProduct;
            if (ph.InstantSmelt)
                __instance.m_secPerProduct = 0.05f;
            else
                __instance.m_secPerProduct = Mathf.Max(0.05f, __state.sec / Mathf.Clamp(ph.ProductionSpeedMult, 1f, 50f));
        }

        private static void Finalizer(Smelter __instance, State __state)
        {
            if (__state.active) __instance.m_secPerProduct = __state.sec;
        }
    }

    [HarmonyPatch(typeof(Fermenter), "SlowUpdate")]
    internal static class FermenterSpeedPatch
    {
        private struct State
        {
            public bool active;
            public float dur;
        }

        private static void Prefix(Fermenter __instance, out State __state)
        {
            __state = default(State);
            PhaseFeatures ph = Plugin.Instance?.Phase;
            if (ph == null || (!ph.InstantFerment && Mathf.Abs(ph.ProductionSpeedMult - 1f) < 0.01f)) return;
            ZNetView nv = __instance.GetComponent<ZNetView>();
            if (!nv || !nv.IsValid() || !nv.IsOwner()) return;
            __state.active = true;
            __state.dur = __instance.m_fermentationDuration;
            if (ph.InstantFerment)
                __instance.m_fermentationDuration = 1f;
            else
                __instance.m_fermentationDuration = Mathf.Max(1f, __state.dur / Mathf.Clamp(ph.ProductionSpeedMult, 1f, 50f));
        }

        private static void Finalizer(Fermenter __instance, State __state)
        {
            if (__state.active) __instance.m_fermentationDuration = __state.dur;
        }
    }

    [HarmonyPatch(typeof(Plant), "GetGrowTime")]
    internal static class PlantGrowSpeedPatch
    {
        /// <summary>
        /// Changes the returned grow time rather than a field, so nothing needs restoring. This
        /// patch does not check network ownership. Instant growth returns 0.1; otherwise the time
        /// is divided by the clamped multiplier with a 0.1 floor, applied only above 1.01.
        /// </summary>
        private static void Postfix(Plant __instance, ref float __result)
        {
            PhaseFeatures ph = Plugin.Instance?.Phase;
            if (ph == null) return;
            if (ph.InstantPlantGrow)
            {
                __result = 0.1f;
                return;
            }
            float m = Mathf.Clamp(ph.ProductionSpeedMult, 1f, 50f);
            if (m > 1.01f) __result = Mathf.Max(0.1f, __result / m);
        }
    }

    [HarmonyPatch(typeof(CookingStation), "UpdateCooking")]
    internal static class CookingSpeedPatch
    {
        private struct State
        {
            public bool active;
            public float[] times;
        }

        private static void Prefix(CookingStation __instance, out State __state)
        {
            __state = default(State);
            PhaseFeatures ph = Plugin.Instance?.Phase;
            if (ph == null || (!ph.InstantCook && Mathf.Abs(ph.ProductionSpeedMult - 1f) < 0.01f)) return;
            ZNetView nv = __instance.GetComponent<ZNetView>();
            if (!nv || !nv.IsValid() || !nv.IsOwner()) return;
            // Saves each conversion's cook time by index so the Finalizer can match entries. Null
            // entries leave 0 in the array and are skipped both ways.
            var conv = __instance.m_conversion;
            if (conv == null || conv.Count == 0) return;
            __state.active = true;
            __state.times = new float[conv.Count];
            float mult = ph.InstantCook ? 200f : Mathf.Clamp(ph.ProductionSpeedMult, 1f, 50f);
            for (int i = 0; i < conv.Count; i++)
            {
                var item = conv[i];
                if (item == null) continue;
                __state.times[i] = item.m_cookTime;
                // Instant cooking sets 0.05 directly. Otherwise the time is divided by the clamped
                // multiplier, with a 0.05 floor.
                item.m_cookTime = ph.InstantCook ? 0.05f : Mathf.Max(0.05f, item.m_cookTime / mult);
            }
        }

        private static void Finalizer(CookingStation __instance, State __state)
        {
            if (!__state.active || __state.times == null || __instance?.m_conversion == null) return;
            var conv = __instance.m_conversion;
            // Restores only up to the shorter of the list and the saved array, in case the list
            // length changed during the call.
            for (int i = 0; i < conv.Count && i < __state.times.Length; i++)
            {
                var item = conv[i];
                if (item != null) item.m_cookTime = __state.times[i];
            }
        }
    }

    [HarmonyPatch(typeof(Projectile), "Setup")]
    [HarmonyPriority(Priority.Last)]
    internal static class ProjectileSpeedSetupPatch
    {
        /// <summary>
        /// Runs last, after Setup has set the projectile's velocity, and scales it for projectiles
        /// owned by the local player. The multiplier is clamped to 1–10 and skipped up to 1.001.
        /// Reflection failures leave the speed unchanged.
        /// </summary>
        private static void Finalizer(Projectile __instance, Character owner)
        {
            PhaseFeatures ph = Plugin.Instance?.Phase;
            if (ph == null || owner != Player.m_localPlayer || !__instance) return;
            float m = Mathf.Clamp(ph.ProjectileSpeedMult, 1f, 10f);
            if (m <= 1.001f) return;
            try
            {
                Vector3 v = Reflection.Get<Vector3>(__instance, "m_vel");
                Reflection.Set(__instance, "m_vel", v * m);
            }
            catch { }
        }
    }

    [HarmonyPatch(typeof(Character), "UnderWorldCheck")]
    internal static class UnderWorldCheckPatch
    {
        /// <summary>
        /// With noclip on, replaces the game's check for the local player. If the player is below
        /// the ground height at their position, they are lifted onto it and their vertical velocity
        /// is cleared. The original then does not run.
        /// </summary>
        private static bool Prefix(Character __instance)
        {
            if (__instance == Player.m_localPlayer && Plugin.Instance != null)
            {
                PhaseFeatures phase = Plugin.Instance.Phase;
                if (phase != null && phase.Noclip)
                {
                    float groundHeight = ZoneSystem.instance.GetGroundHeight(__instance.transform.position);
                    if (__instance.transform.position.y < groundHeight)
                    {
                        Vector3 position = __instance.transform.position;
                        position.y = groundHeight;
                        __instance.transform.position = position;
                        Rigidbody body = __instance.GetComponent<Rigidbody>();
                        if (body != null)
                        {
                            body.velocity = new Vector3(body.velocity.x, 0f, body.velocity.z);
                        }
                    }
                    return false;
                }
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(GameCamera), "UpdateCamera")]
    internal static class GameCameraWaterPatch
    {
        /// <summary>
        /// While noclip, underwater movement or debug flying is active, the camera's minimum water
        /// distance is set to -10000 so the camera can go below the surface. -10000 in __state
        /// marks that nothing was changed.
        /// </summary>
        private static void Prefix(GameCamera __instance, ref float __state)
        {
            PhaseFeatures phaseFeatures = Plugin.Instance?.Phase;
            if (phaseFeatures != null && (phaseFeatures.Noclip || phaseFeatures.MoveUnderwater || (Player.m_localPlayer != null && Player.m_localPlayer.IsDebugFlying())))
            {
                __state = __instance.m_minWaterDistance;
                __instance.m_minWaterDistance = -10000f;
            }
            else
            {
                __state = -10000f;
            }
        }

        private static void Postfix(GameCamera __instance, float __state)
        {
            // Restores the saved distance only when the Prefix replaced it.
            if (__state != -10000f)
            {
                __instance.m_minWaterDistance = __state;
            }
        }
    }

    [HarmonyPatch(typeof(CharacterDrop), "GenerateDropList")]
    internal static class CharacterDropPatch
    {
        /// <summary>
        /// With ForceTrophy on, adds ForceTrophyCount of each trophy the creature can drop that the
        /// roll did not already include. Trophies are prefab names starting with "Trophy", matched
        /// case-insensitively. Rolled trophies keep their rolled count, and a null result becomes a
        /// new list.
        /// </summary>
        private static void Postfix(CharacterDrop __instance, ref List<KeyValuePair<GameObject, int>> __result)
        {
            PhaseFeatures phase = Plugin.Instance?.Phase;
            if (phase == null || !phase.ForceTrophy) return;
            if (__result == null) __result = new List<KeyValuePair<GameObject, int>>();
            var drops = Reflection.Get<IList>(__instance, "m_drops");
            if (drops == null) return;
            foreach (object d in drops)
            {
                var prefab = Reflection.Get<GameObject>(d, "m_prefab");
                if (!prefab || !prefab.name.StartsWith("Trophy", StringComparison.OrdinalIgnoreCase)) continue;
                bool found = false;
                for (int i = 0; i < __result.Count; i++)
                {
                    if (__result[i].Key == prefab) { found = true; break; }
                }
                if (!found) __result.Add(new KeyValuePair<GameObject, int>(prefab, phase.ForceTrophyCount));
            }
        }
    }

    [HarmonyPatch(typeof(RandEventSystem), "StartRandomEvent")]
    internal static class RandEventSystemPatch
    {
        /// <summary>
        /// Returning false stops every random event from starting while raids are disabled.
        /// </summary>
        private static bool Prefix()
        {
            PhaseFeatures phase = Plugin.Instance?.Phase;
            if (phase != null && phase.DisableRaids) return false;
            return true;
        }
    }

    [HarmonyPatch(typeof(CharacterDrop), "OnDeath")]
    internal static class CharacterDropOnDeathPatch
    {
        /// <summary>
        /// After a creature dies from a hit by the local player, spawns each queued drop 0.5 m
        /// above it. Prefab names missing from ObjectDB are skipped. The queue is emptied
        /// afterwards unless it is marked persistent, so by default it applies to one kill.
        /// </summary>
        private static void Postfix(CharacterDrop __instance)
        {
            PhaseFeatures ph = Plugin.Instance?.Phase;
            if (ph == null || ph.OnKillDrops.Count == 0 || !Player.m_localPlayer) return;
            Character c = __instance.GetComponent<Character>();
            HitData lastHit = c ? Reflection.Get<HitData>(c, "m_lastHit") : null;
            if (lastHit == null || lastHit.GetAttacker() != Player.m_localPlayer) return;
            Vector3 origin = __instance.transform.position + Vector3.up * 0.5f;
            foreach (var q in ph.OnKillDrops)
            {
                var prefab = ObjectDB.instance?.GetItemPrefab(q.Prefab);
                if (prefab) SpawnPresets.Drop(prefab, origin, q.Amount, q.Quality, q.Crafter, q.NoCrafter, q.Edits);
            }
            if (!ph.PersistentOnKillDrops) ph.OnKillDrops.Clear();
        }
    }
}
