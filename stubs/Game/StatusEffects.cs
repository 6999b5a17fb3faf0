// Stand-in for the game's assembly (StatusEffect, SE_Stats, SEMan, Skills): plain, no real game code.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class Skills
{
    public enum SkillType
    {
        None, Swords, Knives, Clubs, Polearms, Spears, Blocking, Axes, Bows, ElementalMagic, BloodMagic, Unarmed, Pickaxes,
        Crossbows, All = 999
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    // Seconds it lasts; 0 means until removed.
    public float m_ttl;
    [NonSerialized] public Character m_character;
    [NonSerialized] private float m_startTime;

    public int NameHash() => name.GetStableHashCode();

    public virtual void Setup(Character character)
    {
        m_character = character;
        ResetTime();
    }

    public virtual bool CanAdd(Character character) => true;

    public void ResetTime() => m_startTime = Time.time;

    public bool IsDone() => m_ttl > 0f && Time.time - m_startTime >= m_ttl;
}

public class SE_Stats : StatusEffect
{
    public List<HitData.DamageModPair> m_mods = new List<HitData.DamageModPair>();
    public Skills.SkillType m_modifyAttackSkill = Skills.SkillType.None;
    public float m_damageModifier = 1f;
    public float m_speedModifier;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        if (skill == m_modifyAttackSkill || m_modifyAttackSkill == Skills.SkillType.All)
            hitData.m_damage.Modify(m_damageModifier);
    }
}

// The status effects on one character; finished ones drop off when next asked.
public class SEMan
{
    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character) => m_character = character;

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, int variant = -1)
    {
        StatusEffect effect = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        return effect != null ? AddStatusEffect(effect, resetTime, itemLevel, skillLevel, variant) : null;
    }

    // Each character gets its own copy of the effect, keeping the original's name (and so its hash).
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, int variant = -1)
    {
        // itemLevel, skillLevel and variant are ignored here; the game hands the levels on to the
        // new effect.
        if (statusEffect == null || !statusEffect.CanAdd(m_character)) return null;
        int hash = statusEffect.NameHash();
        StatusEffect present = GetStatusEffects().Find(se => se.NameHash() == hash);
        if (present != null)
        {
            if (resetTime) present.ResetTime();
            return present;
        }
        StatusEffect copy = UnityEngine.Object.Instantiate(statusEffect);
        copy.name = statusEffect.name;
        m_statusEffects.Add(copy);
        copy.Setup(m_character);
        return copy;
    }

    public bool HaveStatusEffect(int nameHash) => GetStatusEffects().Exists(se => se.NameHash() == nameHash);

    public List<StatusEffect> GetStatusEffects()
    {
        m_statusEffects.RemoveAll(se => se == null || se.IsDone());
        return m_statusEffects;
    }

    public void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        foreach (StatusEffect effect in GetStatusEffects().ToArray())
        {
            if (effect is SE_Stats stats) stats.ModifyAttack(skill, ref hitData);
        }
    }
}
