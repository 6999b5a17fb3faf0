/*
 * Describes each staff element through its config defaults, its config entry references, its
 * special effects by level, and the formulas that turn a staff level into damage, damage over
 * time, eitr cost and mining damage. A staff level is shifted by the element's unlock level into a
 * tier. The tier, clamped to 1…7, picks the bench row in Balance, and each tier above 7 adds
 * OverflowBonus percent. StaffTypes.GetTypes creates the six elements with defaults; the Cfg
 * entries are not set here and must be filled before Damage, Eitr or HasAoe are called.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace GarlaVan
{
    /// <summary>Особый эффект посоха на конкретном уровне.</summary>
    internal struct Special
    {
        /// <summary>
        /// The effect applies from this staff level upward, as Has compares with Level &lt;= level.
        /// </summary>
        public int Level;
        public SpecialKind Kind;
        public Special(int level, SpecialKind kind) { Level = level; Kind = kind; }

        /// <summary>
        /// The label key is the enum name in lower case, e.g. Fan3 gives "$garlavan_sp_fan3".
        /// </summary>
        public string LabelKey => "$garlavan_sp_" + Kind.ToString().ToLower();
    }

    /// <summary>
    /// Стихия посоха: настройки по умолчанию, записи конфига и расчёт силы по уровню.
    /// </summary>
    internal class StaffType
    {
        public const int MaxLevel = 7;

        public string Element;        // Fire | Water | Poison | Earth | Ice | Arcane
        public string Vanilla;        // какой ваниллный посох заточить под этот вид

        // ---- значения конфига по умолчанию ----
        public int UnlockLevel = 1;
        public string DefaultEnchantCost;                 // за переделку в стихию
        /// <summary>
        /// Indexed by target level 2…7; slots 0 and 1 stay null because level 1 uses the enchant
        /// cost instead.
        /// </summary>
        public string[] DefaultUpgradeCost = new string[8]; // [целевой уровень]
        public float DefaultDirect = 100f;                // % базового урона
        public float DefaultDot = 0f;
        public string DotKind;                            // Fire | Poison | Frost | Lightning — тип урона со временем
        public float DefaultEitrShare = 100f;             // % базового эйтра
        public int DefaultAoeFromLevel = 3;
        public float DefaultStagger = 0f;                 // оглушение, сек
        public float DefaultPush = 0f;                    // отбрасывание
        public float DefaultMining = 0f;                  // урон по добыче, % урона
        public string AoeLabelKey = "$garlavan_splash";
        public string AoeConfigName = "Splash from level";
        public string EffectKey;                          // статусный текст результата

        /// <summary>
        /// True for any DotKind with a positive default, not just Fire; Water and Earth have no
        /// DotKind and so no DoT.
        /// </summary>
        public bool HasBurn => DotKind != null && DefaultDot > 0f;
        public bool HasStagger => DefaultStagger > 0f;
        public bool HasMining => DefaultMining > 0f;

        /// <summary>
        /// A null or unrecognised DotKind, including Fire, gets the burn label.
        /// </summary>
        public string DotLabelKey
        {
            get
            {
                switch (DotKind)
                {
                    case "Poison": return "$garlavan_poison";
                    case "Frost": return "$garlavan_frost";
                    case "Lightning": return "$garlavan_lightning";
                    default: return "$garlavan_burn";
                }
            }
        }

        /// <summary>
        /// Uses the same mapping as DotLabelKey, with "Burn damage %" as the catch-all.
        /// </summary>
        public string DotConfigName =>
            DotKind == "Poison" ? "Poison damage %"
            : DotKind == "Frost" ? "Frost damage %"
            : DotKind == "Lightning" ? "Lightning damage %"
            : "Burn damage %";

        public readonly List<Special> Specials = new List<Special>();
        /// <summary>
        /// Same indexing as DefaultUpgradeCost, read by Cost for levels above 1.
        /// </summary>
        public readonly ConfigEntry<string>[] CfgUpgradeCost = new ConfigEntry<string>[8];
        public ConfigEntry<string> CfgEnchantCost;
        public ConfigEntry<float> CfgDirect, CfgDot, CfgEitrShare;
        public ConfigEntry<int> CfgAoeFromLevel;
        public ConfigEntry<float> CfgStagger, CfgPush, CfgMining;

        /// <summary>
        /// Lower-cased element name used in item name and description keys, e.g. "fire".
        /// </summary>
        public string Key => Element.ToLower();
        /// <summary>
        /// The "Valbedex_Staff_" prefix is what UnlockCommand matches on.
        /// </summary>
        public string Prefab(int level) => $"Valbedex_Staff_{Element}_{level}";
        /// <summary>
        /// For example, Fire level 3 gives "$garlavan_staff_fire ($garlavan_lvl 3)".
        /// </summary>
        public string ItemName(int level) => $"$garlavan_staff_{Key} ($garlavan_lvl {level})";
        public string Description => $"$garlavan_staff_{Key}_desc";

        /// <summary>Номер жезла в общем ряду: стихия начинается со своего уровня открытия,
        /// каждый новый уровень — следующим.</summary>
        public int Tier(int level) => UnlockLevel + level - 1;

        /// <summary>Какая жезловая скамья нужна: жезлы 1–7 по скамье 1–7, выше — скамья 7.</summary>
        public int RequiredBench(int level) => Mathf.Clamp(Tier(level), 1, StaffType.MaxLevel);
        /// <summary>Цена жезла уровня <paramref name="level"/>: для 1-го — переделка в стихию,
        /// дальше — по таблице стихии.</summary>
        public string Cost(int level) => Plugin.FreeForTesting ? "" : (level > 1 ? CfgUpgradeCost[level].Value : CfgEnchantCost.Value);

        /// <summary>
        /// Checks whether any special is active at this level; e.g. Fire has Burst2 at level 5 and
        /// at levels 6 and 7 too.
        /// </summary>
        public bool Has(SpecialKind kind, int level) => Specials.Exists(s => s.Kind == kind && s.Level <= level);
        /// <summary>
        /// Picks the special with the smallest Level above the given level, or null once all are
        /// reached; e.g. Arcane at level 3 gives Burst2 (level 5).
        /// </summary>
        public Special? NextSpecial(int level)
        {
            Special? best = null;
            foreach (var s in Specials)
            {
                // A strict comparison keeps the first listed special when two share a level.
                if (s.Level > level && (best == null || s.Level < best.Value.Level))
                {
                    best = s;
                }
            }
            return best;
        }
        /// <summary>
        /// Fan3 takes priority over Burst2 if an element has both.
        /// </summary>
        public int Shots(int level) => Has(SpecialKind.Fan3, level) ? 3 : (Has(SpecialKind.Burst2, level) ? 2 : 1);
        /// <summary>
        /// Per-shot damage scale; a full cast totals 3 × 0.5 = 1.5 for Fan3 and 2 × 0.6 = 1.2 for
        /// Burst2.
        /// </summary>
        public float ShotFactor(int level) => Has(SpecialKind.Fan3, level) ? 0.5f : (Has(SpecialKind.Burst2, level) ? 0.6f : 1f);
        /// <summary>
        /// Base damage for the tier. For example, Arcane (unlock 6) at level 4 is tier 9, bench 7,
        /// table value 125, and 2 overflow tiers at 5% give ×1.1, so the base is 137.5.
        /// </summary>
        float Base(int level) => Balance.Damage(RequiredBench(level)) * (1 + Balance.OverflowBonus / 100f * Mathf.Max(0, Tier(level) - MaxLevel));
        /// <summary>
        /// For example, Fire level 5 is tier 5, with base 85 × 50% × 0.6 (Burst2) = 25.5 per shot.
        /// </summary>
        public float Damage(int level) => Base(level) * CfgDirect.Value / 100f * ShotFactor(level);
        /// <summary>
        /// Uses the same base and shot factor as Damage, so DoT also drops per shot when a cast
        /// fires several shots.
        /// </summary>
        public float Burn(int level) => CfgDot == null ? 0 : Base(level) * CfgDot.Value / 100f * ShotFactor(level);
        /// <summary>
        /// Eitr ignores the overflow bonus and shot count; it depends only on the clamped bench and
        /// the element's share.
        /// </summary>
        public float Eitr(int level) => Balance.Eitr(RequiredBench(level)) * CfgEitrShare.Value / 100f;
        /// <summary>
        /// Built on Damage, so it already includes the direct percent and the shot factor.
        /// </summary>
        public float Mining(int level) => CfgMining == null ? 0 : Damage(level) * CfgMining.Value / 100f;
        /// <summary>
        /// For example, Arcane's default of 1 gives an area effect at every level.
        /// </summary>
        public bool HasAoe(int level) => level >= CfgAoeFromLevel.Value;

        /// <summary>Масштаб эффектов по уровню.</summary>
        public static float VisualScale(int level) => 1 + 0.08f * (level - 1);
    }

    /// <summary>
    /// Holds the hard-coded default settings for the six staff elements.
    /// </summary>
    internal static class StaffTypes
    {
        /// <summary>Все стихии посохов с настройками по умолчанию.</summary>
        public static List<StaffType> GetTypes()
        {
            // Every element here sharpens the same vanilla staff, StaffFireball.
            var fire = new StaffType { Element = "Fire", Vanilla = "StaffFireball", DotKind = "Fire",
                DefaultEnchantCost = "Resin:13, Flint:7", DefaultDirect = 50, DefaultDot = 50,
                AoeLabelKey = "$garlavan_explosion", AoeConfigName = "Explosion from level" };
            fire.Specials.Add(new Special(5, SpecialKind.Burst2));
            fire.Specials.Add(new Special(7, SpecialKind.BigBlast));
            fire.DefaultUpgradeCost[2] = "Resin:13, Flint:13";
            fire.DefaultUpgradeCost[3] = "SurtlingCore:4, Coal:13";
            fire.DefaultUpgradeCost[4] = "Obsidian:13, SurtlingCore:7";
            fire.DefaultUpgradeCost[5] = "Tar:13, BlackMetal:4";
            fire.DefaultUpgradeCost[6] = "Eitr:7, Sap:7";
            fire.DefaultUpgradeCost[7] = "FlametalNew:4, CharredBone:13";

            // Water sets no DotKind, so HasBurn is false and its direct damage carries the hit, at
            // 80% eitr.
            var water = new StaffType { Element = "Water", Vanilla = "StaffFireball",
                DefaultEnchantCost = "Feathers:7, Resin:7", DefaultDirect = 100, DefaultEitrShare = 80,
                EffectKey = "$garlavan_wet" };
            water.Specials.Add(new Special(5, SpecialKind.Soaked));
            water.Specials.Add(new Special(7, SpecialKind.Fan3));
            water.DefaultUpgradeCost[2] = "Feathers:13, Resin:13";
            water.DefaultUpgradeCost[3] = "Ooze:13, Iron:3";
            water.DefaultUpgradeCost[4] = "FreezeGland:7, Crystal:4";
            water.DefaultUpgradeCost[5] = "Needle:13, LinenThread:7";
            water.DefaultUpgradeCost[6] = "Eitr:7, Sap:7";
            water.DefaultUpgradeCost[7] = "CharredBone:13, FlametalNew:3";

            var poison = new StaffType { Element = "Poison", Vanilla = "StaffFireball", DotKind = "Poison",
                DefaultEnchantCost = "Guck:7, Ooze:7", DefaultDirect = 30, DefaultDot = 90,
                AoeLabelKey = "$garlavan_toxic_burst", AoeConfigName = "Toxic burst from level" };
            poison.Specials.Add(new Special(5, SpecialKind.Weaken));
            poison.Specials.Add(new Special(7, SpecialKind.PoisonPool));
            poison.DefaultUpgradeCost[2] = "Ooze:13, FreezeGland:4";
            poison.DefaultUpgradeCost[3] = "Needle:13, Guck:13";
            poison.DefaultUpgradeCost[4] = "Bloodbag:13, Sap:7";
            poison.DefaultUpgradeCost[5] = "Eitr:7, Ooze:13";
            poison.DefaultUpgradeCost[6] = "CharredBone:13, Guck:13";
            poison.DefaultUpgradeCost[7] = "FlametalNew:4, Ooze:19";

            // Earth is the only element with stagger, push and mining defaults, so HasStagger and
            // HasMining are true only for it.
            var earth = new StaffType { Element = "Earth", Vanilla = "StaffFireball",
                DefaultEnchantCost = "Stone:25, Flint:13", DefaultDirect = 110,
                DefaultStagger = 2.5f, DefaultPush = 300,
                DefaultMining = 55,
                AoeLabelKey = "$garlavan_quake", AoeConfigName = "Rockfall from level",
                EffectKey = "$garlavan_stagger" };
            earth.Specials.Add(new Special(5, SpecialKind.ArmorBreak));
            earth.Specials.Add(new Special(7, SpecialKind.PushBig));
            earth.DefaultUpgradeCost[2] = "Stone:25, Copper:7";
            earth.DefaultUpgradeCost[3] = "Iron:7, Stone:38";
            earth.DefaultUpgradeCost[4] = "Obsidian:13, Crystal:4";
            earth.DefaultUpgradeCost[5] = "BlackMetal:7, Stone:38";
            earth.DefaultUpgradeCost[6] = "BlackMarble:13, Eitr:7";
            earth.DefaultUpgradeCost[7] = "Grausten:25, FlametalNew:4";

            var ice = new StaffType { Element = "Ice", Vanilla = "StaffFireball", DotKind = "Frost",
                DefaultEnchantCost = "FreezeGland:7, Crystal:4", DefaultDirect = 40, DefaultDot = 60,
                AoeLabelKey = "$garlavan_ice_burst", AoeConfigName = "Ice burst from level",
                EffectKey = "$garlavan_slow" };
            ice.Specials.Add(new Special(5, SpecialKind.Fan3));
            ice.Specials.Add(new Special(7, SpecialKind.Freeze));
            ice.DefaultUpgradeCost[2] = "FreezeGland:13, Obsidian:7";
            ice.DefaultUpgradeCost[3] = "Needle:13, Crystal:7";
            ice.DefaultUpgradeCost[4] = "Eitr:7, FreezeGland:13";
            ice.DefaultUpgradeCost[5] = "CharredBone:13, Crystal:13";
            ice.DefaultUpgradeCost[6] = "FlametalNew:4, FreezeGland:19";
            ice.DefaultUpgradeCost[7] = "FlametalNew:7, Crystal:19";

            // Arcane gets an area effect from level 1, costs 150% eitr and is the only element
            // with a level-3 special.
            var arcane = new StaffType { Element = "Arcane", Vanilla = "StaffFireball", DotKind = "Lightning",
                DefaultEnchantCost = "Eitr:13, BlackCore:2", DefaultDirect = 40, DefaultDot = 70,
                DefaultEitrShare = 150, DefaultAoeFromLevel = 1,
                AoeLabelKey = "$garlavan_arcane_burst", AoeConfigName = "Arcane burst from level" };
            arcane.Specials.Add(new Special(3, SpecialKind.EitrReturn));
            arcane.Specials.Add(new Special(5, SpecialKind.Burst2));
            arcane.Specials.Add(new Special(7, SpecialKind.BigBlast));
            arcane.DefaultUpgradeCost[2] = "Eitr:13, Sap:13";
            arcane.DefaultUpgradeCost[3] = "Eitr:19, BlackCore:2";
            arcane.DefaultUpgradeCost[4] = "CharredBone:13, Eitr:19";
            arcane.DefaultUpgradeCost[5] = "FlametalNew:4, Eitr:25";
            arcane.DefaultUpgradeCost[6] = "FlametalNew:7, Eitr:25";
            arcane.DefaultUpgradeCost[7] = "FlametalNew:13, Eitr:32";

            // Elements.Build looks types up by Element, so the order of this list does not set the
            // tab order.
            return new List<StaffType> { fire, water, poison, earth, ice, arcane };
        }
    }

}
