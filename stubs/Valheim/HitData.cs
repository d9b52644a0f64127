// Stand-in for the game's HitData: one hit's damage by type, push, point and direction, what kind of hit it is and who made it.
using System;
using UnityEngine;

public partial class HitData
{
    [Serializable]
    public partial struct DamageTypes
    {
        public float m_damage;
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_chop;
        public float m_pickaxe;
        public float m_fire;
        public float m_frost;
        public float m_lightning;
        public float m_poison;
        public float m_spirit;
        /// <summary>Extra damage that only creatures take, not players.</summary>
        public float m_nonPlayer;

        /// <summary>The damage a creature or player takes: every kind but chop and pickaxe,
        /// which only trees and rocks feel.</summary>
        public float GetTotalDamage()
        {
            return m_damage + m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;
        }

        public void Modify(float multiplier)
        {
            m_damage *= multiplier;
            m_blunt *= multiplier;
            m_slash *= multiplier;
            m_pierce *= multiplier;
            m_chop *= multiplier;
            m_pickaxe *= multiplier;
            m_fire *= multiplier;
            m_frost *= multiplier;
            m_lightning *= multiplier;
            m_poison *= multiplier;
            m_spirit *= multiplier;
            m_nonPlayer *= multiplier;
        }

        public void Add(DamageTypes other, float multiplier = 1f)
        {
            m_damage += other.m_damage * multiplier;
            m_blunt += other.m_blunt * multiplier;
            m_slash += other.m_slash * multiplier;
            m_pierce += other.m_pierce * multiplier;
            m_chop += other.m_chop * multiplier;
            m_pickaxe += other.m_pickaxe * multiplier;
            m_fire += other.m_fire * multiplier;
            m_frost += other.m_frost * multiplier;
            m_lightning += other.m_lightning * multiplier;
            m_poison += other.m_poison * multiplier;
            m_spirit += other.m_spirit * multiplier;
            m_nonPlayer += other.m_nonPlayer * multiplier;
        }
    }

    public enum HitType
    {
        Undefined,
        EnemyHit,
        PlayerHit,
        Fall,
        Drowning,
        Impact,
        Self
    }

    public DamageTypes m_damage;
    public float m_pushForce;
    public float m_staggerMultiplier = 1f;
    public bool m_dodgeable = true;
    public bool m_blockable = true;
    public bool m_ignorePVP;
    public int m_toolTier;
    public Vector3 m_point;
    public Vector3 m_dir;
    public HitType m_hitType = HitType.Undefined;
    public Skills.SkillType m_skill = Skills.SkillType.None;

    private Character m_attacker;

    /// <summary>
    /// Keeps the Character itself; the game's HitData keeps the attacker's network id (ZDOID) and
    /// looks the character up through ZNetScene when asked.
    /// </summary>
    public Character GetAttacker() => m_attacker ? m_attacker : null;

    public void SetAttacker(Character attacker)
    {
        m_attacker = attacker;
        if (m_hitType == HitType.Undefined && attacker) m_hitType = attacker is Player ? HitType.PlayerHit : HitType.EnemyHit;
    }

    public HitData Clone() => (HitData)MemberwiseClone();

    public float GetTotalDamage() => m_damage.GetTotalDamage();
}
