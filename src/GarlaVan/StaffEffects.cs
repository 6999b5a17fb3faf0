/*
 * Creates four status effects when AddAll runs and keeps them in static fields, which stay null
 * until then. Each effect goes through Add, which sets its object name, localisation tokens and
 * duration, applies its specific settings and registers it with Jotunn's ItemManager. Two
 * subclasses add behaviour: Soaked also applies the game's Wet effect, and Freeze refuses bosses.
 */
using System;
using System.Collections.Generic;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace GarlaVan
{
    /// <summary>Status effects that staff hits can put on their targets.</summary>
    internal static class StaffEffects
    {
        public static StatusEffect Soaked;
        public static StatusEffect ArmorBreak;
        public static StatusEffect Weaken;
        public static StatusEffect Freeze;

        public static void AddAll()
        {
            Soaked = Add<SoakedEffect>("Valbedex_SE_Soaked", "soaked", 10f, se =>
            {
                // For 10 s, frost and lightning damage count as slightly weak on the target.
                se.m_mods = new List<HitData.DamageModPair>
                {
                    new HitData.DamageModPair { m_type = HitData.DamageType.Frost, m_modifier = HitData.DamageModifier.SlightlyWeak },
                    new HitData.DamageModPair { m_type = HitData.DamageType.Lightning, m_modifier = HitData.DamageModifier.SlightlyWeak }
                };
            });

            ArmorBreak = Add<SE_Stats>("Valbedex_SE_ArmorBreak", "armorbreak", 8f, se =>
            {
                // For 8 s, blunt damage counts as slightly weak on the target.
                se.m_mods = new List<HitData.DamageModPair>
                {
                    new HitData.DamageModPair { m_type = HitData.DamageType.Blunt, m_modifier = HitData.DamageModifier.SlightlyWeak }
                };
            });

            Weaken = Add<SE_Stats>("Valbedex_SE_Weaken", "weaken", 10f, se =>
            {
                se.m_modifyAttackSkill = Skills.SkillType.All;
                // For 10 s, attacks of every skill are scaled by 0.85, so 100 damage becomes 85.
                se.m_damageModifier = 0.85f;
            });

            Freeze = Add<FreezeEffect>("Valbedex_SE_Freeze", "freeze", 2f, se =>
            {
                // For 2 s, a speed modifier of −0.8 takes away 80% of the target's speed.
                se.m_speedModifier = -0.8f;
            });
        }

        /// <summary>
        /// The localisation tokens come from the key: "freeze" gives "$garlavan_se_freeze" and
        /// "$garlavan_se_freeze_desc". Setup runs before registration, so its changes are part of
        /// what is registered.
        /// </summary>
        private static T Add<T>(string name, string key, float ttl, Action<T> setup) where T : SE_Stats
        {
            T effect = ScriptableObject.CreateInstance<T>();
            effect.name = name;
            effect.m_name = "$garlavan_se_" + key;
            effect.m_tooltip = "$garlavan_se_" + key + "_desc";
            effect.m_ttl = ttl;
            setup(effect);
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(effect, false));
            return effect;
        }
    }

    /// <summary>Also makes the target wet.</summary>
    internal class SoakedEffect : SE_Stats
    {
        /// <summary>
        /// Status effects are looked up by the stable hash of their name, so Wet is addressed by
        /// hashing "Wet".
        /// </summary>
        private static readonly int WetHash = "Wet".GetStableHashCode();

        public override void Setup(Character character)
        {
            base.Setup(character);
            // Runs every time Soaked is set up on a character, with the reset-time argument set to
            // true.
            character.GetSEMan().AddStatusEffect(WetHash, true, 0, 0f, -1);
        }
    }

    /// <summary>Bosses cannot be frozen.</summary>
    internal class FreezeEffect : SE_Stats
    {
        public override bool CanAdd(Character character)
        {
            // Bosses are refused before the base rules are checked.
            return !character.IsBoss() && base.CanAdd(character);
        }
    }
}
