/*
 * Binds every option in the BepInEx config file and marks each one admin-only through Server. Bind
 * must run after Plugin.StaffTypes is filled, because it creates one section per staff type. The
 * section number follows the type's position in the list. BindType stores each entry on the
 * StaffType's own Cfg fields, so other code reads live values through the type. The burn, stagger,
 * push and mining entries are bound only for types that have those features. Hit code tells staffs
 * with stagger apart by whether CfgStagger is set.
 */
using BepInEx.Configuration;

namespace GarlaVan
{
    // Server-synced options. Balance options are rates: ONE damage and ONE eitr per workbench
    // LEVEL (seven values each, def. 16,30,..,125) for every staff at that level; each element
    // splits that damage by its own %, and late elements (Arcane) get more levels than
    // workbench levels - each one above workbench seven adds OverflowBonus.
    internal static class ModConfig
    {
        internal static ConfigEntry<string> TableName;
        internal static ConfigEntry<string> TableRecipe;
        internal static ConfigEntry<bool> RequireRoof;
        internal static ConfigEntry<bool> RequireFire;
        internal static ConfigEntry<string> BlankRecipe;
        // from 2 (Black Forest) to 7 (Ashlands)
        internal static readonly ConfigEntry<string>[] UpgradeCost = new ConfigEntry<string>[8];
        internal static ConfigEntry<string> TierDamage, TierEitr;
        internal static ConfigEntry<float> OverflowBonus;

        /// <summary>
        /// Set by Bind; Server uses it, so no entry can be created before Bind runs.
        /// </summary>
        private static ConfigFile file;

        internal static void Bind(ConfigFile config)
        {
            file = config;
            TableName = Server("0. Workbench", "Name", "",
                "Custom workbench name. Empty = name in the game language. Applied after restart.");
            TableRecipe = Server("0. Workbench", "Recipe", "Wood:13, Resin:7, Feathers:4",
                "What the workbench is built from. Format: Item:Amount, comma separated.");
            RequireRoof = Server("0. Workbench", "Require roof", true,
                "Workbench needs a roof to work.");
            RequireFire = Server("0. Workbench", "Require fire", false,
                "Workbench needs a fire nearby to work.");
            // The key starts with the level number, matching the array index it fills.
            UpgradeCost[2] = Server("0. Workbench upgrades", "2. Black Forest", "GreydwarfEye:13, SurtlingCore:4",
                "Cost of the workbench upgrade that opens this biome. Format: Item:Amount, comma separated. Empty = free.");
            UpgradeCost[3] = Server("0. Workbench upgrades", "3. Swamp", "Guck:13, Iron:7",
                "Cost of the workbench upgrade that opens this biome. Format: Item:Amount, comma separated. Empty = free.");
            UpgradeCost[4] = Server("0. Workbench upgrades", "4. Mountains", "Crystal:7, FreezeGland:7",
                "Cost of the workbench upgrade that opens this biome. Format: Item:Amount, comma separated. Empty = free.");
            UpgradeCost[5] = Server("0. Workbench upgrades", "5. Plains", "Needle:13, BlackMetal:7",
                "Cost of the workbench upgrade that opens this biome. Format: Item:Amount, comma separated. Empty = free.");
            UpgradeCost[6] = Server("0. Workbench upgrades", "6. Mistlands", "Eitr:13, BlackCore:3",
                "Cost of the workbench upgrade that opens this biome. Format: Item:Amount, comma separated. Empty = free.");
            UpgradeCost[7] = Server("0. Workbench upgrades", "7. Ashlands", "FlametalNew:7, CharredBone:13",
                "Cost of the workbench upgrade that opens this biome. Format: Item:Amount, comma separated. Empty = free.");
            BlankRecipe = Server("1. Blank staff", "Recipe", "Wood:13, Resin:7, Flint:3",
                "What the blank staff is made from (at the ordinary Workbench). Format: Item:Amount, comma separated.");
            // Both balance lists are strings of seven numbers; the first number is workbench level
            // 1.
            TierDamage = Server("0. Balance", "Damage by workbench level", "16, 30, 45, 65, 85, 105, 125",
                "Full damage of one hit (instant + over time) of a staff made at workbench level 1..7 (Meadows ... Ashlands). 7 numbers, comma separated. Each element splits it by its own % below.");
            TierEitr = Server("0. Balance", "Eitr by workbench level", "8, 10, 12, 15, 18, 22, 26",
                "Eitr per cast of a staff made at workbench level 1..7. 7 numbers, comma separated.");
            OverflowBonus = Server("0. Balance", "Bonus per level above workbench 7", 5f,
                "Late elements (e.g. Arcane) get more levels than workbench levels: each level above workbench 7 adds this % of damage.");
            // Staff sections start at 2, after the fixed sections. For example, the first type
            // gets "2. " plus its element name, and the third gets "4. ".
            for (int i = 0; i < Plugin.StaffTypes.Count; i++)
                BindType(Plugin.StaffTypes[i], (i + 2) + ". " + Plugin.StaffTypes[i].Element);
        }

        private static void BindType(StaffType type, string section)
        {
            type.CfgEnchantCost = Server(section, "Enchant cost", type.DefaultEnchantCost,
                "Resources to enchant a blank staff into this staff (level 1). Format: Item:Amount, comma separated.");
            // Starts at 2 because level 1 is bought with the enchant cost above. The description
            // shows the bench level computed at bind time.
            for (int lvl = 2; lvl <= StaffType.MaxLevel; lvl++)
                type.CfgUpgradeCost[lvl] = Server(section, "Upgrade cost to level " + lvl,
                    type.DefaultUpgradeCost[lvl],
                    "Resources to upgrade the staff to level " + lvl + ". Needs workbench level " +
                    type.RequiredBench(lvl) + ".");
            type.CfgDirect = Server(section, "Instant damage %", type.DefaultDirect,
                "Instant (blunt) damage, % of the workbench level damage (section 0. Balance). Affected by the Elemental Magic skill.");
            // The key name comes from the type, so each element can label its extra damage
            // differently.
            if (type.HasBurn)
                type.CfgDot = Server(section, type.DotConfigName, type.DefaultDot,
                    "Extra damage, % of the workbench level damage. Fire = burning and poison = poisoned (dealt over several seconds); frost = cold (slows the target); lightning = instant.");
            type.CfgEitrShare = Server(section, "Eitr cost %", type.DefaultEitrShare,
                "Eitr per cast, % of the workbench level eitr (section 0. Balance).");
            type.CfgAoeFromLevel = Server(section, type.AoeConfigName, type.DefaultAoeFromLevel,
                "From this level the projectile hits everyone nearby (radius 3 m). Applied after restart.");
            // Stagger and knockback are bound together, only for types that have stagger.
            if (type.HasStagger)
            {
                type.CfgStagger = Server(section, "Stagger multiplier", type.DefaultStagger,
                    "How much easier the target gets staggered (1 = like a fireball).");
                type.CfgPush = Server(section, "Knockback force", type.DefaultPush,
                    "How far the target is pushed back (fireball = 100).");
            }

            // The mining percent applies to the instant damage, not the whole level damage.
            if (type.HasMining)
                type.CfgMining = Server(section, "Mining damage", type.DefaultMining,
                    "Damage to rocks and ore, % of the instant damage. Ore of a biome can be mined by a staff made at the workbench of the next biome. Buildings are never mined.");
        }

        /// <summary>
        /// Every entry goes through here. IsAdminOnly makes Jotunn sync the value from the server,
        /// and only admins can change it.
        /// </summary>
        private static ConfigEntry<T> Server<T>(string section, string key, T value, string description)
        {
            return file.Bind(section, key, value, new ConfigDescription(description,
                null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
        }
    }
}
