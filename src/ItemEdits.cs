/*
 * Holds one item's stat overrides in serializable form, where -1 leaves a stat at its vanilla
 * value, and checks every value before the edit is used.
 */
using System;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace ValheimAdminMenu
{
    [Serializable]
    // Per item stat changes.
    public sealed class ItemEdits
    {
        public float weight = -1f; // -1 = leave vanilla
        public float armor = -1f;
        public float block = -1f;
        public float maxDurability = -1f;
        public float knockback = -1f;
        public float backstab = -1f;
        public bool damageOverride;
        /// <summary>
        /// damageOverride and damageMask sit beside the damage values, but this class itself never
        /// reads them.
        /// </summary>
        public int damageMask;
        public bool extraStats; // knockback/backstab present, so earlier edits still load
        public HitData.DamageTypes damage;

        // Rejects non-finite or out-of-range values before an edit is used.
        internal bool Valid()
        {
            if (extraStats)
            {
                // Knockback and backstab are only checked when extraStats is set, so older edits
                // without them still pass.
                if (!Rules.Finite(knockback) || !Rules.Finite(backstab)) return false;
                if (knockback < -1f || backstab < -1f || knockback > 99999f || backstab > 99999f) return false;
            }
            foreach (float value in new[] { weight, armor, block, maxDurability })
                if (!Rules.Finite(value) || value < -1f || value > 1e6f) return false;
            foreach (float value in new[]
            {
                damage.m_damage, damage.m_blunt, damage.m_slash, damage.m_pierce,
                damage.m_fire, damage.m_frost, damage.m_lightning, damage.m_poison,
                damage.m_spirit, damage.m_chop, damage.m_pickaxe, damage.m_nonPlayer
            })
                if (!Rules.Finite(value) || value < 0f || value > 1e6f) return false;
            return true;
        }
    }
}
