/*
 * Stores percent damage bonuses per status effect for the melee, ranged and magic skill groups and
 * applies them to hits. Set records or removes a bonus keyed by the effect's name hash. The
 * ModifyAttack postfix then multiplies the hit's damage by the summed bonuses of the groups that
 * contain the attack's skill.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;

namespace TalveBex
{
    internal static class DamageGroups
    {
        /// <summary>
        /// Lists which skills each group covers. A skill missing from every group gets no bonus.
        /// </summary>
        private static readonly Dictionary<DamageGroup, HashSet<Skills.SkillType>> GroupSkills = new Dictionary<DamageGroup, HashSet<Skills.SkillType>>
        {
            [DamageGroup.Melee] = new HashSet<Skills.SkillType>
            {
                Skills.SkillType.Swords, Skills.SkillType.Knives, Skills.SkillType.Clubs, Skills.SkillType.Polearms,
                Skills.SkillType.Axes, Skills.SkillType.Spears, Skills.SkillType.Unarmed
            },
            [DamageGroup.Ranged] = new HashSet<Skills.SkillType> { Skills.SkillType.Bows, Skills.SkillType.Crossbows },
            [DamageGroup.Magic] = new HashSet<Skills.SkillType> { Skills.SkillType.ElementalMagic, Skills.SkillType.BloodMagic }
        };

        /// <summary>
        /// Keyed by NameHash, so effects that share a name also share bonuses.
        /// </summary>
        private static readonly Dictionary<int, Dictionary<DamageGroup, float>> Bonuses = new Dictionary<int, Dictionary<DamageGroup, float>>();

        public static void Set(StatusEffect effect, DamageGroup group, float percent)
        {
            int key = effect.NameHash();
            if (!Bonuses.TryGetValue(key, out var groups))
                Bonuses[key] = groups = new Dictionary<DamageGroup, float>();
            // A percent of zero removes the entry instead of storing it.
            if (percent == 0f)
                groups.Remove(group);
            else
                groups[group] = percent;
        }

        public static IEnumerable<KeyValuePair<DamageGroup, float>> Get(StatusEffect effect)
        {
            if (Bonuses.TryGetValue(effect.NameHash(), out var groups))
                return groups;
            return System.Array.Empty<KeyValuePair<DamageGroup, float>>();
        }

        public static float Multiplier(StatusEffect effect, Skills.SkillType skill)
        {
            if (!Bonuses.TryGetValue(effect.NameHash(), out var groups))
                return 1f;
            float sum = 0f;
            foreach (var bonus in groups)
            {
                if (GroupSkills[bonus.Key].Contains(skill))
                    sum += bonus.Value;
            }
            // Melee 10 and Magic 5 with the skill Swords give 1 + 10/100 = 1.1. A negative sum
            // lowers damage.
            return 1f + sum / 100f;
        }
    }

    [HarmonyPatch(typeof(SE_Stats), nameof(SE_Stats.ModifyAttack))]
    internal static class DamageGroups_ModifyAttack
    {
        private static void Postfix(SE_Stats __instance, Skills.SkillType skill, ref HitData hitData)
        {
            float multiplier = DamageGroups.Multiplier(__instance, skill);
            // Damage is left untouched when the multiplier is exactly 1.
            if (multiplier != 1f)
                hitData.m_damage.Modify(multiplier);
        }
    }
}
