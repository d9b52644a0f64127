using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace ValheimAdminMenu
{
    internal sealed partial class PhaseFeatures
    {
        /// <summary>The player whose collider noclip switched off.</summary>
        private Player noclipBody;

        /// <summary>
        /// Per frame (Plugin.Update) for the local player: noclip's collider, endless food buffs,
        /// the guardian power's cooldown and effect, and the flying mount's lift (Jump held).
        /// </summary>
        internal void Tick(Player player)
        {
            if (noclipBody && (noclipBody != player || !Noclip)) Restore();
            if (!player) return;
            if (Noclip && !noclipBody)
            {
                noclipBody = player;
                SetColliders(player, false);
            }
            SEMan effects = player.GetSEMan();
            if (InfFoodBuff && ObjectDB.instance)
                foreach (StatusEffect se in effects.GetStatusEffects())
                    if (se && ObjectDB.instance.m_items.Any(i => i && i.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_consumeStatusEffect?.name == se.name)) se.ResetTime();
            if (InstantGuardianCooldown) player.m_guardianPowerCooldown = 0f;
            string power = player.GetGuardianPowerName();
            if (HoldGuardianPower && !string.IsNullOrEmpty(power)) effects.GetStatusEffect(power.GetStableHashCode())?.ResetTime();
            Character mount = player.GetRidingCreature();
            if (FlyingMount && mount) Reflection.Set(mount, "m_flyUp", ZInput.GetButton("Jump"));
        }

        /// <summary>Gives the noclip player its collider back (unload, another player, noclip off).</summary>
        internal void Restore()
        {
            if (noclipBody) SetColliders(noclipBody, true);
            noclipBody = null;
        }

        private static void SetColliders(Player player, bool on)
        {
            foreach (Collider c in player.GetComponents<Collider>()) c.enabled = on;
        }

        internal static bool IsLocal(Character c) => Plugin.Instance && c && c == Player.m_localPlayer;
    }

    /// <summary>
    /// A creature the local player hits dies of the hit while one-hit kill is on. Players are
    /// spared, and so is everything the local player did not hit.
    /// </summary>
    [HarmonyPatch(typeof(Character), "ApplyDamage")]
    internal static class OneHitKillPatch
    {
        private static void Postfix(Character __instance, HitData hit)
        {
            PhaseFeatures ph = Plugin.Instance?.Phase;
            if (ph == null || !ph.OneHitKill && !ph.OneHitCreatures || __instance is Player || __instance.IsDead() || !PhaseFeatures.IsLocal(hit?.GetAttacker())) return;
            __instance.SetHealth(0f);
            Reflection.Method(typeof(Character), "CheckDeath").Invoke(__instance, null);
        }
    }

    /// <summary>A building piece the local player hits takes its whole health as extra damage.</summary>
    [HarmonyPatch(typeof(WearNTear), "Damage")]
    internal static class OneHitStructurePatch
    {
        private static void Prefix(WearNTear __instance, HitData hit)
        {
            if (Plugin.Instance?.Phase.OneHitStructures == true && PhaseFeatures.IsLocal(hit?.GetAttacker())) hit.m_damage.m_damage += __instance.GetHealth();
        }
    }

    /// <summary>
    /// Before the local player's swing, the view turns to the locked creature: the last one kept
    /// while alive and in reach, else the nearest untamed creature in reach.
    /// </summary>
    [HarmonyPatch(typeof(Attack), "DoMeleeAttack")]
    internal static class MeleeTargetLockPatch
    {
        private static Character locked;

        private static void Prefix(Attack __instance)
        {
            Player player = Player.m_localPlayer;
            if (Plugin.Instance?.Phase.MeleeTargetLock != true || !player || !GameCamera.instance || Reflection.Get<Humanoid>(__instance, "m_character") != player) return;
            Vector3 eye = player.m_eye ? player.m_eye.position : player.transform.position;
            float reach = __instance.m_attackRange + 0.5f;
            bool InReach(Character c) => c && !c.IsDead() && !(c is Player) && !c.IsTamed() && c != player.GetRidingCreature() && Vector3.Distance(c.GetCenterPoint(), eye) <= reach;
            if (!InReach(locked)) locked = Character.GetAllCharacters().Where(InReach).OrderBy(c => Vector3.Distance(c.GetCenterPoint(), eye)).FirstOrDefault();
            if (!locked) return;
            Transform view = GameCamera.instance.transform;
            Vector3 dir = locked.GetCenterPoint() - view.position;
            view.rotation = Quaternion.LookRotation(dir);
            player.SetLookDir(dir);
        }
    }

    /// <summary>Under water the local player walks (and sinks to the bottom) instead of swimming at the surface.</summary>
    [HarmonyPatch(typeof(Character), "UpdateSwimming")]
    internal static class MoveUnderwaterPatch
    {
        private static bool Prefix(Character __instance, object[] __args)
        {
            if (Plugin.Instance?.Phase.MoveUnderwater != true || !PhaseFeatures.IsLocal(__instance)) return true;
            Reflection.Method(typeof(Character), "UpdateWalking", typeof(float)).Invoke(__instance, __args);
            return false;
        }
    }

    /// <summary>Swimming costs the local player no stamina, and running out of it does not drown them.</summary>
    [HarmonyPatch(typeof(Player), "UseStamina")]
    internal static class SwimStaminaPatch
    {
        internal static bool Spared(Character c) => Plugin.Instance?.Phase.NoWaterStaminaDamage == true && PhaseFeatures.IsLocal(c) && c.IsSwimming();

        private static bool Prefix(Player __instance) => !Spared(__instance);
    }

    [HarmonyPatch(typeof(Character), "Damage")]
    internal static class DrowningPatch
    {
        private static bool Prefix(Character __instance, HitData hit) => hit?.m_hitType != HitData.HitType.Drowning || !SwimStaminaPatch.Spared(__instance);
    }

    /// <summary>
    /// Infinite food: the eaten food (not a potion) stays in the inventory. The stack gets one
    /// more before the consuming call takes one after the meal, so its slot is never emptied;
    /// the old count is put back afterwards.
    /// </summary>
    [HarmonyPatch(typeof(Player), "ConsumeItem")]
    internal static class InfiniteFoodPatch
    {
        private static void Prefix(Player __instance, ItemDrop.ItemData item, out int __state)
        {
            __state = 0;
            if (Plugin.Instance?.Phase.InfFood != true || !PhaseFeatures.IsLocal(__instance) || item == null || !__instance.GetInventory().ContainsItem(item)) return;
            if (item.m_shared.m_food <= 0f && item.m_shared.m_foodStamina <= 0f && item.m_shared.m_foodEitr <= 0f) return;
            __state = item.m_stack++;
        }

        private static void Finalizer(ItemDrop.ItemData item, int __state)
        {
            if (__state > 0) item.m_stack = __state;
        }
    }

    /// <summary>No food decay: the local player's foods do not burn down.</summary>
    [HarmonyPatch(typeof(Player), "UpdateFood")]
    internal static class NoFoodDecayPatch
    {
        private static void Prefix(Player __instance, ref float dt)
        {
            if (Plugin.Instance?.Phase.NoFoodDecay == true && PhaseFeatures.IsLocal(__instance)) dt = 0f;
        }
    }

    /// <summary>The creature the local player rides flies (Tick lifts it while Jump is held).</summary>
    [HarmonyPatch(typeof(Character), "IsDebugFlying")]
    internal static class FlyingMountPatch
    {
        private static void Postfix(Character __instance, ref bool __result)
        {
            Player player = Player.m_localPlayer;
            if (Plugin.Instance?.Phase.FlyingMount == true && player && player.GetRidingCreature() == __instance) __result = true;
        }
    }

    /// <summary>
    /// Using a creature mounts it while "mount any creature" is on, or once when "mount next" is
    /// armed (which it disarms); using the ridden one again dismounts.
    /// </summary>
    [HarmonyPatch(typeof(Player), "Interact")]
    internal static class MountCreaturePatch
    {
        private static bool Prefix(Player __instance, GameObject go, bool hold, ref bool __result)
        {
            if (hold || !go || Plugin.Instance?.Phase.MountAnyCreature != true && !Release250.MountNextArmed || !PhaseFeatures.IsLocal(__instance)) return true;
            Character mount = go.GetComponentInParent<Character>();
            if (!mount || mount is Player || mount.IsDead()) return true;
            if (__instance.GetRidingCreature() == mount) __instance.StopRiding();
            else if (!__instance.StartRiding(mount)) return true;
            else Release250.MountNextArmed = false;
            __result = true;
            return false;
        }
    }

    /// <summary>The wind blows the way the ship the local player steers points.</summary>
    [HarmonyPatch(typeof(EnvMan), "GetWindDir")]
    internal static class ForceWindPatch
    {
        private static void Postfix(ref Vector3 __result)
        {
            Ship ship = Player.m_localPlayer ? Player.m_localPlayer.GetControlledShip() : null;
            if (Plugin.Instance?.Phase.ForceWind != true || !ship) return;
            Vector3 forward = ship.transform.forward;
            forward.y = 0f;
            if (forward.sqrMagnitude > 1e-4f) __result = forward.normalized;
        }
    }

    /// <summary>A cart the local player pulls weighs CartEase (0.1..1) of its mass while EasyCart is on.</summary>
    [HarmonyPatch(typeof(Vagon), "GetMass")]
    internal static class EasyCartPatch
    {
        private static void Postfix(Vagon __instance, ref float __result)
        {
            PhaseFeatures ph = Plugin.Instance?.Phase;
            if (ph == null || !ph.EasyCart || !Player.m_localPlayer || !__instance.IsAttached() || Reflection.Get<GameObject>(__instance, "m_attachedObject") != Player.m_localPlayer.gameObject) return;
            __result *= Mathf.Clamp(ph.CartEase, 0.1f, 1f);
        }
    }
}
