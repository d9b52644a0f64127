// Stand-in for the game's Skills: a character's skill levels (0-100), raised by use through an accumulator and lowered on death.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None,
        Swords,
        Knives,
        Clubs,
        Polearms,
        Spears,
        Axes,
        Bows,
        Unarmed,
        Pickaxes,
        WoodCutting,
        Blocking,
        Jump,
        Run,
        Swim,
        Sneak,
        Crafting,
        Cooking,
        Farming,
        Ride,
        All
    }

    [Serializable]
    public partial class SkillDef
    {
        public SkillType m_skill = SkillType.None;
        /// <summary>Accumulator gained per raise at factor 1 and gain rate 1.</summary>
        public float m_increseStep = 1f;
    }

    public partial class Skill
    {
        public SkillDef m_info;
        public float m_level;
        public float m_accumulator;

        public Skill(SkillDef info)
        {
            m_info = info;
        }

        /// <summary>Adds factor times the step (times the world's gain rate); true when a level was reached.</summary>
        public bool Raise(float factor)
        {
            if (m_level >= 100f) return false;
            m_accumulator += m_info.m_increseStep * factor * Game.m_skillGainRate;
            if (m_accumulator < GetNextLevelRequirement()) return false;
            m_level = Mathf.Clamp(Mathf.Floor(m_level) + 1f, 0f, 100f);
            m_accumulator = 0f;
            return true;
        }

        /// <summary>Accumulator needed for the next whole level: floor(level + 1)^1.5 / 2 + 1/2.</summary>
        public float GetNextLevelRequirement() => Mathf.Pow(Mathf.Floor(m_level + 1f), 1.5f) * 0.5f + 0.5f;
    }

    /// <summary>The skills this character can learn; the host fills it.</summary>
    public List<SkillDef> m_skills = new List<SkillDef>();
    /// <summary>Share of every level lost on death.</summary>
    public float m_DeathLowerFactor = 0.05f;

    private readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();
    private Player m_player;

    private void Awake()
    {
        m_player = GetComponent<Player>();
    }

    public SkillDef GetSkillDef(SkillType type)
    {
        foreach (SkillDef def in m_skills) if (def != null && def.m_skill == type) return def;
        return null;
    }

    /// <summary>The character's entry for a skill, made on first use; null for a skill it has no definition of.</summary>
    public Skill GetSkill(SkillType skillType)
    {
        if (m_skillData.TryGetValue(skillType, out Skill skill)) return skill;
        SkillDef def = GetSkillDef(skillType);
        if (def == null) return null;
        skill = new Skill(def);
        m_skillData[skillType] = skill;
        return skill;
    }

    public float GetSkillLevel(SkillType skillType)
    {
        Skill skill = GetSkill(skillType);
        return skill != null ? skill.m_level : 0f;
    }

    public List<Skill> GetSkillList() => new List<Skill>(m_skillData.Values);

    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        if (skillType == SkillType.None) return;
        Skill skill = GetSkill(skillType);
        if (skill == null || !skill.Raise(factor)) return;
        if (m_player) m_player.Message(MessageHud.MessageType.TopLeft, "Skill improved " + skillType + ": " + skill.m_level.ToString("0"));
    }

    public void OnDeath()
    {
        LowerAllSkills(m_DeathLowerFactor);
    }

    public void LowerAllSkills(float factor)
    {
        foreach (Skill skill in m_skillData.Values)
        {
            skill.m_level = Mathf.Max(0f, skill.m_level - skill.m_level * factor);
            skill.m_accumulator = 0f;
        }
    }
}
