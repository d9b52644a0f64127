/*
 * Builds the rows of the character sub-tabs, with the sub number choosing which block is drawn.
 * Each toggle and slider gets a getter and a setter lambda over PlayerFeatures or PhaseFeatures
 * taken from app, so the controls read the current value whenever they are drawn and write
 * straight back when changed. Text and slider values kept on the view, the skill level and the
 * damage amount, are only read when their action runs. Sub 2 has no case, so that sub-tab draws
 * nothing here.
 */
using System.Globalization;

namespace ValheimAdminMenu
{
    internal sealed partial class MenuView
    {
        /// <summary>
        /// Held on the view, not in the phase or feature state. It starts at 10, the slider keeps
        /// it within 1 to 500, and the damage-self action reads whatever it holds at click time.
        /// </summary>
        float damageAmount = 10f;

        /// <summary>
        /// The character sub-tab's rows that PlayerPage does not build, after its groups: skills
        /// and combat rules; survival; sitting; the equipped power.
        /// </summary>
        void CharacterPage(int sub)
        {
            PlayerFeatures f = app.Features; PhaseFeatures p = app.Phase;
            switch (sub)
            {
                case 0:
                    // Text that is no number gives NaN, which SetSkill refuses with its range message.
                    System.Func<float> level = () => float.TryParse(skillLevel, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : float.NaN;
                    TextField("character.skill_level", skillLevel, v => skillLevel = v);
                    Action("character.set_skill", () => f.SetSkill(selectedSkill, level()));
                    Action("character.set_all_skills", () => f.SetAllSkills(level()));
                    Section(rectPage, L.T("character.combat"));
                    // One switch drives two flags. It shows on when either flag is set and writes
                    // the same value to both, so switching it off clears both even if only one was
                    // on.
                    Toggle("hotkey.oneHitKill", () => p.OneHitKill || p.OneHitCreatures, v => p.OneHitKill = p.OneHitCreatures = v);
                    Toggle("hotkey.oneHitStructures", () => p.OneHitStructures, v => p.OneHitStructures = v);
                    Toggle("hotkey.meleeTargetLock", () => p.MeleeTargetLock, v => p.MeleeTargetLock = v);
                    Toggle("character.multi_hit", () => p.MeleeMultiHit, v => p.MeleeMultiHit = v);
                    // The hit count is stored whether or not multi-hit is on; the slider allows 2
                    // to 10.
                    Slider("character.melee_hits", () => p.MeleeHits, 2f, 10f, v => p.MeleeHits = v);
                    Toggle("character.instant_bow", () => p.DrawBowImmediate, v => p.DrawBowImmediate = v);
                    Toggle("character.stagger", () => p.StaggerProtection, v => p.StaggerProtection = v);
                    Slider("character.damage_dealt", () => p.OutgoingDamageMult, 0f, 50f, v => p.OutgoingDamageMult = v);
                    Slider("character.damage_taken", () => p.IncomingDamageMult, 0f, 10f, v => p.IncomingDamageMult = v);
                    Slider("character.hit_push", () => p.HitPushMult, 0f, 20f, v => p.HitPushMult = v);
                    Slider("character.projectile_speed", () => p.ProjectileSpeedMult, 1f, 10f, v => p.ProjectileSpeedMult = v);
                    break;
                case 1:
                    Action("character.remove_all_status", FeatureSuite.RemoveAllStatusEffects);
                    Section(rectPage, L.T("sub.character.survival"));
                    Toggle("character.keep_rested", () => p.KeepRested, v => p.KeepRested = v);
                    Toggle("hotkey.stamina", () => f.Stamina, v => f.Stamina = v);
                    Toggle("hotkey.eitr", () => f.Eitr, v => f.Eitr = v);
                    Toggle("hotkey.noFallDamage", () => p.NoFallDamage, v => p.NoFallDamage = v);
                    Toggle("search.keep_inventory", () => p.KeepInventory, v => p.KeepInventory = v);
                    Toggle("character.no_skill_loss", () => p.PreventSkillLoss, v => p.PreventSkillLoss = v);
                    Action("hotkey.heal", () => f.Heal());
                    Action("hotkey.revealMap", () => f.Explore());
                    // The slider only sets the amount. The next action passes its current value,
                    // e.g. moving the slider to 120 makes the next self-damage 120.
                    Slider("character.damage_amount", () => damageAmount, 1f, 500f, v => damageAmount = v);
                    Action("character.damage_self", () => f.Damage(damageAmount));
                    Action("character.kill_self", () => f.Kill());
                    Action("hotkey.tpTombstone", Release250.TeleportToTombstone);
                    break;
                // Sub 2 and any number without a case fall through the switch and add no rows.
                case 3:
                    Action("hotkey.sitAnywhere", Release250.SitAnywhere);
                    break;
                case 4:
                    Action("character.use_power", () => f.Power());
                    break;
            }
        }
    }
}
