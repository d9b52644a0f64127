/*
 * Holds toggles and one-off actions for the local player, plus Harmony patches that read those
 * toggles. PlayerFeatures saves the god, ghost, fly, no-cost and interact-distance state of each
 * new player it sees in Tick. It rolls back only the settings it changed when the player switches
 * or Restore is called. Tick also refills health in god mode, plus stamina and eitr, every 0.2 s
 * and applies the distance override. Actions get the player through app.RequirePlayer and report
 * through app.Report.
 */
using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;
namespace ValheimAdminMenu
{
    internal sealed class PlayerFeatures
    {
        /// <summary>
        /// The touched flags record which settings were changed, so Restore rolls back only those.
        /// The original values are captured when Tick sees a new player.
        /// </summary>
        readonly Plugin app;Player player;bool originalGod,originalGhost,originalFly,originalCost,touchedGod,touchedGhost,touchedFly,touchedCost,touchedDistance;float refillAt,originalDistance;
        internal bool Stamina,Eitr,Weight,FastCraft,PortalItems,DistanceEnabled;internal float Distance=10f;
        internal PlayerFeatures(Plugin app){this.app=app;}
        /// <summary>
        /// For a new player, the old one is restored before the new state is saved. Refills happen
        /// at most every 0.2 unscaled seconds, so time scale does not affect them. Distance is
        /// clamped to 1–50; for example, 80 becomes 50.
        /// </summary>
        internal void Tick(Player current){if(!current)return;if(player!=current){Restore();player=current;originalGod=current.InGodMode();originalGhost=current.InGhostMode();originalFly=current.IsDebugFlying();originalCost=current.PlacementCostDisabled;originalDistance=current.m_maxInteractDistance;}if(!current.IsDead()&&Time.unscaledTime>=refillAt){refillAt=Time.unscaledTime+.2f;if(current.InGodMode())current.Heal(current.GetMaxHealth(),true);if(Stamina)current.AddStamina(current.GetMaxStamina());if(Eitr)current.AddEitr(current.GetMaxEitr());}if(DistanceEnabled){touchedDistance=true;current.m_maxInteractDistance=Mathf.Clamp(Distance,1f,50f);}else if(touchedDistance){current.m_maxInteractDistance=originalDistance;touchedDistance=false;}}
        internal void God(bool value){app.RequirePlayer().SetGodMode(value);touchedGod=true;}
        internal void Ghost(bool value){app.RequirePlayer().SetGhostMode(value);touchedGhost=true;}
        /// <summary>
        /// ToggleDebugFly only flips the state, so it is called only when the current state differs
        /// from the one requested.
        /// </summary>
        internal void Fly(bool value){Player selected=app.RequirePlayer();if(selected.IsDebugFlying()!=value)selected.ToggleDebugFly();touchedFly=true;}
        internal void NoCost(bool value){app.RequirePlayer().SetNoPlacementCost(value);touchedCost=true;}
        /// <summary>
        /// Fly is rolled back only when this client owns the player's network view. Restore also
        /// turns off every toggle, so a new player starts with all features off.
        /// </summary>
        internal void Restore(){if(player){if(touchedGod)player.SetGodMode(originalGod);if(touchedGhost)player.SetGhostMode(originalGhost);if(touchedCost)player.SetNoPlacementCost(originalCost);if(touchedDistance)player.m_maxInteractDistance=originalDistance;ZNetView view=player.GetComponent<ZNetView>();if(touchedFly&&view&&view.IsValid()&&view.IsOwner()&&player.IsDebugFlying()!=originalFly)player.ToggleDebugFly();}player=null;touchedGod=touchedGhost=touchedFly=touchedCost=touchedDistance=false;Stamina=Eitr=Weight=FastCraft=PortalItems=DistanceEnabled=false;}
        internal void Heal(){Player player=app.RequirePlayer();player.Heal(player.GetMaxHealth(),true);app.Report(L.T("ui.local_player_healed"));}
        /// <summary>
        /// Finds the status effect by the stable hash of the equipped power's name and applies it
        /// to the player.
        /// </summary>
        internal void Power(){Player player=app.RequirePlayer();string effectName=player.GetGuardianPowerName();if(string.IsNullOrEmpty(effectName))throw new InvalidOperationException("Equip a Guardian Power first.");StatusEffect effect=ObjectDB.instance.GetStatusEffect(effectName.GetStableHashCode());if(!effect)throw new InvalidOperationException("The equipped Guardian Power has no status effect.");player.GetSEMan().AddStatusEffect(effect.NameHash(),true,0,0f,-1);app.Report(L.T("ui.equipped_guardian_power_applied_to"));}
        /// <summary>
        /// The skill must be a single defined type other than None or All, and the level must be
        /// finite and from 0 to 100. The matching entry in GetSkillList is then given that base
        /// level.
        /// </summary>
        internal void SetSkill(Skills.SkillType skill,float level){if(skill==Skills.SkillType.None||skill==Skills.SkillType.All||!Enum.IsDefined(typeof(Skills.SkillType),skill))throw new ArgumentException("Select an individual skill.");Skills skills=app.RequirePlayer().GetSkills();if(!Rules.Finite(level)||level<0f||level>100f)throw new ArgumentException("Skill level must be between 0 and 100.");skills.GetSkillLevel(skill);foreach(Skills.Skill entry in skills.GetSkillList())if(entry.m_info!=null&&entry.m_info.m_skill==skill){SetBaseSkill(entry,level);app.Report(skill+" base level set to "+level.ToString("0.##")+".");return;}throw new InvalidOperationException("This character does not have a definition for the selected skill.");}
        /// <summary>
        /// changed counts only definitions that had a matching list entry. None and All are
        /// skipped.
        /// </summary>
        internal void SetAllSkills(float level){if(!Rules.Finite(level)||level<0f||level>100f)throw new ArgumentException("Skill level must be between 0 and 100.");Skills skills=app.RequirePlayer().GetSkills();int changed=0;foreach(Skills.SkillDef definition in skills.m_skills){if(definition==null||definition.m_skill==Skills.SkillType.None||definition.m_skill==Skills.SkillType.All)continue;
                                                skills.GetSkillLevel(definition.m_skill);
                                                foreach(Skills.Skill entry in skills.GetSkillList())if(entry.m_info!=null&&entry.m_info.m_skill==definition.m_skill){SetBaseSkill(entry,level);changed++;break;}}app.Report("Set "+changed+" skills to base level "+level.ToString("0.##")+".");}
        /// <summary>
        /// The accumulator is reset to zero, so progress toward the next level starts from nothing.
        /// </summary>
        internal static void SetBaseSkill(Skills.Skill entry,float level){if(entry==null||!Rules.Finite(level)||level<0f||level>100f)throw new ArgumentException("Skill level must be between 0 and 100.");entry.m_level=level;entry.m_accumulator=0f;}
        /// <summary>
        /// The menu closes only after the game accepts the teleport.
        /// </summary>
        internal void Teleport(Vector3 position){if(!Rules.ValidPosition(position))throw new ArgumentException("Coordinates must be finite and within +/- 20,000 on X/Z and +/- 10,000 on Y.");Player player=app.RequirePlayer();if(!player.TeleportTo(position,player.transform.rotation,true))throw new InvalidOperationException("Game rejected teleport. Finish your current action and retry.");app.SetOpen(false);app.Report("Teleport started to "+position+".");}
        internal void Explore(){app.RequirePlayer();Minimap.instance.ExploreAll();Minimap.instance.SaveMapData();app.Report(L.T("ui.full_map_explored_and_staged"));}
        /// <summary>
        /// Damage is clamped to 0–100000 and cannot be dodged or blocked. In god mode, the patches
        /// below drop it.
        /// </summary>
        internal void Damage(float amount){Player player=app.RequirePlayer();HitData hit=new HitData{m_ignorePVP=true,m_point=player.transform.position,m_dodgeable=false,m_blockable=false};hit.m_damage.m_damage=Mathf.Clamp(amount,0f,100000f);player.Damage(hit);}
        /// <summary>
        /// Health is set to zero, then CheckDeath is invoked by reflection so the game runs its
        /// death handling.
        /// </summary>
        internal void Kill(){Player player=app.RequirePlayer();player.SetHealth(0f);Reflection.Method(typeof(Character),"CheckDeath").Invoke(player,null);}
    }
    /// <summary>
    /// While the local player is in god mode, incoming damage RPCs and applied damage are skipped.
    /// </summary>
    [HarmonyPatch(typeof(Character),"RPC_Damage")]internal static class GodDamageRpcPatch{static bool Prefix(Character __instance){if(Plugin.Instance&&__instance is Player player&&player==Player.m_localPlayer)return!player.InGodMode();return true;}}
    [HarmonyPatch(typeof(Character),"ApplyDamage")]internal static class GodApplyDamagePatch{static bool Prefix(Character __instance){if(Plugin.Instance&&__instance is Player player&&player==Player.m_localPlayer)return!player.InGodMode();return true;}}
    /// <summary>
    /// The prefix skips stamina use only for the local player, and only while Stamina is on. The
    /// eitr patches below follow the same rule.
    /// </summary>
    [HarmonyPatch(typeof(Player),"UseStamina")]internal static class StaminaPatch{static bool Prefix(Player __instance){return!Plugin.Instance||__instance!=Player.m_localPlayer||!Plugin.Instance.Features.Stamina;}}
    [HarmonyPatch(typeof(Player),"RPC_UseStamina")]internal static class StaminaRpcPatch{static bool Prefix(Player __instance){return!Plugin.Instance||__instance!=Player.m_localPlayer||!Plugin.Instance.Features.Stamina;}}
    /// <summary>
    /// While Stamina is on, the local player always counts as having enough stamina.
    /// </summary>
    [HarmonyPatch(typeof(Player),"HaveStamina")]internal static class HaveStaminaPatch{static void Postfix(Player __instance,ref bool __result){if(Plugin.Instance&&__instance==Player.m_localPlayer&&Plugin.Instance.Features.Stamina)__result=true;}}
    [HarmonyPatch(typeof(Player),"UseEitr")]internal static class EitrPatch{static bool Prefix(Player __instance){return!Plugin.Instance||__instance!=Player.m_localPlayer||!Plugin.Instance.Features.Eitr;}}
    [HarmonyPatch(typeof(Player),"RPC_UseEitr")]internal static class EitrRpcPatch{static bool Prefix(Player __instance){return!Plugin.Instance||__instance!=Player.m_localPlayer||!Plugin.Instance.Features.Eitr;}}
    [HarmonyPatch(typeof(Player),"HaveEitr")]internal static class HaveEitrPatch{static void Postfix(Player __instance,ref bool __result){if(Plugin.Instance&&__instance==Player.m_localPlayer&&Plugin.Instance.Features.Eitr)__result=true;}}
    /// <summary>
    /// Unlimited carry weight lifts the local player's limit altogether; teleport with any item
    /// lets the local player through portals whatever the bag holds.
    /// </summary>
    [HarmonyPatch(typeof(Player),nameof(Player.GetMaxCarryWeight))]internal static class WeightPatch{static void Postfix(Player __instance,ref float __result){if(Plugin.Instance&&__instance==Player.m_localPlayer&&Plugin.Instance.Features.Weight)__result=float.PositiveInfinity;}}
    [HarmonyPatch(typeof(Humanoid),nameof(Humanoid.IsTeleportable))]internal static class PortalItemsPatch{static void Postfix(Humanoid __instance,ref bool __result){if(Plugin.Instance&&__instance==Player.m_localPlayer&&Plugin.Instance.Features.PortalItems)__result=true;}}
    /// <summary>
    /// Fast crafting: the craft time is zero while the window updates, so a started craft finishes
    /// on the next frame. The Finalizer puts the time back even if the update throws.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui),"Update")]internal static class FastCraftPatch{static void Prefix(InventoryGui __instance,out float __state){__state=__instance.m_craftDuration;if(Plugin.Instance&&Plugin.Instance.Features.FastCraft)__instance.m_craftDuration=0f;}static void Finalizer(InventoryGui __instance,float __state){__instance.m_craftDuration=__state;}}
}
