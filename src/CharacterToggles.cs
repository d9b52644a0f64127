using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace ValheimAdminMenu
{
    /// <summary>
    /// The Character tab's switches that "Remember character switches" keeps: the player's cheats
    /// (god, ghost, fly, no placement cost), then PlayerFeatures' and PhaseFeatures' switches of the
    /// same name in upper camel case (stamina is PlayerFeatures.Stamina).
    /// </summary>
    [Serializable]
    internal sealed class CharacterToggles
    {
        public bool god, ghost, fly, noCost, stamina, eitr;
        public bool oneHitKill, oneHitCreatures, oneHitStructures, meleeTargetLock, meleeMultiHit, drawBowImmediate,
            keepInventory, staggerProtection, preventSkillLoss, noFallDamage, freezeSkills, freezeXp, keepRested;
        public bool infFood, infFoodBuff, noFoodDecay, alwaysCanEat, noFoodCooldown;
        public bool noclip, infiniteJumps, moveUnderwater, noWaterStaminaDamage, flyingMount, mountAnyCreature,
            boatBoost, boatStable, boatFly, forceWind, boatInfHealth, easyCart, cartInfHealth;
        public bool instantGuardianCooldown, holdGuardianPower;

        private static readonly string[] cheats = { "god", "ghost", "fly", "noCost" };

        internal static CharacterToggles Capture(Plugin app, Player player)
        {
            var toggles = new CharacterToggles
            {
                god = player.InGodMode(),
                ghost = player.InGhostMode(),
                fly = player.IsDebugFlying(),
                noCost = player.PlacementCostDisabled
            };
            foreach (FieldInfo field in Switches()) field.SetValue(toggles, Member(app, field.Name).GetValue<bool>());
            return toggles;
        }

        /// <summary>
        /// The cheats go through PlayerFeatures, so leaving the world still puts back the player's
        /// own values.
        /// </summary>
        internal void Apply(Plugin app)
        {
            app.Features.God(god);
            app.Features.Ghost(ghost);
            app.Features.Fly(fly);
            app.Features.NoCost(noCost);
            foreach (FieldInfo field in Switches()) Member(app, field.Name).SetValue(field.GetValue(this));
        }

        private static FieldInfo[] Switches() =>
            typeof(CharacterToggles).GetFields().Where(f => !cheats.Contains(f.Name)).ToArray();

        private static Traverse Member(Plugin app, string field)
        {
            string name = char.ToUpperInvariant(field[0]) + field.Substring(1);
            foreach (object owner in new object[] { app.Features, app.Phase })
            {
                Traverse member = Traverse.Create(owner);
                if (member.Field(name).FieldExists()) return member.Field(name);
                if (member.Property(name).PropertyExists()) return member.Property(name);
            }
            throw new MissingMemberException(nameof(PhaseFeatures), name);
        }
    }
}
