/*
 * Exercises the mod's rule layer in a simulated game: balance lines and recipe or payment text
 * from config, per-level staff stats and specials, the refusal paths of enchanting and bench
 * upgrades, ore and tool-tier lookups, damage-group multipliers and the paged crafting list. Most
 * tests start from Game.Reset, change config entries, then run Game.Frames before asserting, so
 * the new settings are in effect when read. Refusal tests take an inventory Snapshot first and
 * compare it afterwards to show nothing was consumed. Log checks read only the lines after a
 * recorded mark, so earlier warnings cannot satisfy them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using TalveBex;
using UnityEngine;
using Xunit;

namespace GarlaVan.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Looks up a staff type by element; List.Find yields null when no type matches, so a
        /// misspelt element fails later with a null reference rather than here.
        /// </summary>
        private static StaffType Type(string element) => Plugin.StaffTypes.Find(t => t.Element == element);

        /// <summary>
        /// Flattens the inventory into prefab:stack pairs in inventory order; two equal snapshots
        /// mean no item was added, removed or restacked in between.
        /// </summary>
        private static string Snapshot() =>
            string.Join(",", Game.Inventory.GetAllItems().Select(i => i.m_dropPrefab.name + ":" + i.m_stack));

        /// <summary>
        /// Reads only log lines written after the given mark, so warnings from setup or earlier
        /// tests are ignored.
        /// </summary>
        private static bool Warned(int mark) => Game.Log.Skip(mark).Any(l => l.StartsWith("Warning: "));

        /// <summary>
        /// Each row sets the same line for damage and eitr. Too few entries, a non-number or a
        /// negative entry make the line fall back to the defaults (bench 1 gives 16 and 8, bench 2
        /// gives 30 and 10, bench 7 gives 125 and 26) with a warning. A valid seven-entry line is
        /// indexed by bench and clamped: bench 3 reads 30.5, bench 0 the first entry 10, bench 9
        /// the last entry 70, all without a warning.
        /// </summary>
        [Theory]
        [InlineData("1, 2, 3", 2, 30f, 10f, true)]
        [InlineData("1, 2, x, 4, 5, 6, 7", 2, 30f, 10f, true)]
        [InlineData("1, 2, -3, 4, 5, 6, 7", 7, 125f, 26f, true)]
        [InlineData("", 1, 16f, 8f, true)]
        [InlineData("10, 20, 30.5, 40, 50, 60, 70", 3, 30.5f, 30.5f, false)]
        [InlineData("10, 20, 30.5, 40, 50, 60, 70", 0, 10f, 10f, false)]
        [InlineData("10, 20, 30.5, 40, 50, 60, 70", 9, 70f, 70f, false)]
        public void Balance_UsesAValidLineAndFallsBackToTheDefaultsWithAWarning(string line, int bench, float damage, float eitr, bool warns)
        {
            Game.Reset();
            // Recording the log length before the config change lets Warned see only what this
            // change produced.
            int mark = Game.Log.Count;
            ModConfig.TierDamage.Value = line;
            ModConfig.TierEitr.Value = line;
            Game.Frames();
            Assert.Equal(damage, Balance.Damage(bench));
            Assert.Equal(eitr, Balance.Eitr(bench));
            Assert.Equal(warns, Warned(mark));
        }

        /// <summary>
        /// Pairs are comma-separated name:amount, trimmed, with empty entries skipped; a pair is
        /// dropped when it has no colon, an empty name, a non-integer or extra colon in the amount,
        /// or an amount of zero or below. A repeated name keeps its first position but takes the
        /// last amount, so Wood:5, Resin:1, Wood:2 gives Wood=2;Resin=1.
        /// </summary>
        [Theory]
        [InlineData(null, "")]
        [InlineData("", "")]
        [InlineData("Wood:5, Stone:2", "Wood=5;Stone=2")]
        [InlineData(" Wood : 3 ,, ", "Wood=3")]
        [InlineData("Wood, :3, Stone:x, Iron:1:2, Flint:0, Tar:-2, Coal:2", "Coal=2")]
        [InlineData("Wood:5, Resin:1, Wood:2", "Wood=2;Resin=1")]
        public void ParseRecipe_DropsMalformedPairsAndKeepsTheLastAmount(string text, string expected)
        {
            // Joining with semicolons checks both the kept pairs and their order in one string
            // comparison.
            Assert.Equal(expected, string.Join(";", ValbedexUtils.ParseRecipe(text).Select(kv => kv.Key + "=" + kv.Value)));
        }

        [Fact]
        public void StaffType_TiersBenchesAndPerLevelValuesFollowTheDefaults()
        {
            Game.Reset();
            StaffType ice = Type("Ice"), arcane = Type("Arcane"), earth = Type("Earth"), fire = Type("Fire");
            // Ice starts at tier 4, so even its level 1 staff needs a level 4 bench, while level 7
            // needs bench 7.
            Assert.Equal(4, ice.Tier(1));
            Assert.Equal(4, ice.RequiredBench(1));
            Assert.Equal(7, ice.RequiredBench(7));
            Assert.Equal(1, ice.Shots(4));
            Assert.Equal(3, ice.Shots(7));
            // Burn at ice level 7 equals 1.5 times its direct damage: 28.75 × 1.5 = 43.125.
            Assert.Equal(28.75f, ice.Damage(7), 3);
            Assert.Equal(43.125f, ice.Burn(7), 3);
            Assert.Equal(33f, arcane.Eitr(1), 3);
            Assert.Equal(33f, earth.Damage(1), 3);
            // Earth mining at level 1 equals 0.55 of its direct damage, 33 × 0.55 = 18.15, while
            // fire mines nothing at any level shown.
            Assert.Equal(18.15f, earth.Mining(1), 3);
            Assert.Equal(0f, fire.Mining(7));
            Assert.Equal(2, fire.Shots(5));
            Assert.Equal(25.5f, fire.Damage(5), 3);
            // With the defaults arcane splashes from level 1, fire only from level 3.
            Assert.True(arcane.HasAoe(1));
            Assert.False(fire.HasAoe(2));
            Assert.True(fire.HasAoe(3));
            // NextSpecial returns the nearest special strictly above the given level and null once
            // none remain: arcane level 1 gets eitr return, level 3 gets the level 5 special,
            // level 7 gets nothing.
            Assert.Equal(SpecialKind.EitrReturn, arcane.NextSpecial(1).Value.Kind);
            Assert.Equal(5, arcane.NextSpecial(3).Value.Level);
            Assert.Null(arcane.NextSpecial(7));
            Assert.True(arcane.Has(SpecialKind.EitrReturn, 4));
            Assert.False(arcane.Has(SpecialKind.Burst2, 4));

            // Fan3 wins over Burst2; the nearest special is found whatever the list order.
            StaffType both = new StaffType { Element = "Both", CfgDirect = fire.CfgDirect };
            both.Specials.Add(new Special(7, SpecialKind.BigBlast));
            both.Specials.Add(new Special(5, SpecialKind.Fan3));
            both.Specials.Add(new Special(3, SpecialKind.Burst2));
            // With Burst2 at level 3 the staff fires two shots at 0.6 of the damage each; from
            // level 5 Fan3 gives three shots at 0.5 each, although Burst2 is still owned.
            Assert.Equal(2, both.Shots(3));
            Assert.Equal(0.6f, both.ShotFactor(4));
            Assert.Equal(3, both.Shots(6));
            Assert.Equal(0.5f, both.ShotFactor(6));
            // Level 1 finds Burst2 at 3 although it was added last, and level 5 passes over its
            // own Fan3 to find BigBlast at 7.
            Assert.Equal(SpecialKind.Burst2, both.NextSpecial(1).Value.Kind);
            Assert.Equal(SpecialKind.BigBlast, both.NextSpecial(5).Value.Kind);

            // Moving the AoE level to 5 removes fire's splash at level 4, a direct value of 100
            // puts fire level 2 at 30, and an overflow bonus of 10 lifts ice level 7 from 28.75 to
            // 32.5, so these values are read from config rather than fixed.
            fire.CfgAoeFromLevel.Value = 5;
            fire.CfgDirect.Value = 100f;
            ModConfig.OverflowBonus.Value = 10f;
            Game.Frames();
            Assert.False(fire.HasAoe(4));
            Assert.Equal(30f, fire.Damage(2), 3);
            Assert.Equal(32.5f, ice.Damage(7), 3);
        }

        [Fact]
        public void Enchant_RefusesWrongStepsLowBenchUnresolvedCostAndShortfallTakingNothing()
        {
            Game.Reset();
            CraftingStation low = Game.OpenBench(1);
            CraftingStation high = Game.OpenBench(7);
            Player player = Game.Player;
            StaffType fire = Type("Fire"), ice = Type("Ice");
            ItemDrop.ItemData blank = Game.Give("Valbedex_Staff_Blank");
            ItemDrop.ItemData staff = Game.Give("Valbedex_Staff_Fire_1");
            Game.Give("Resin", 13);
            Game.Give("Flint", 13);
            Game.Give("SurtlingCore", 4);
            Game.Give("Coal", 13);
            Game.Give("FreezeGland", 13);
            Game.Give("Crystal", 4);
            Game.Give("Obsidian", 7);
            // The inventory holds part of every cost tried below, so an unchanged snapshot shows a
            // refusal took nothing, not that there was nothing to take.
            string before = Snapshot();

            // Four refusals in turn: a blank can only become a level 1 staff, a staff only climbs
            // one level, a staff cannot switch element, and ice level 1 needs bench 4 while the
            // low bench is level 1. Only the last message is checked, and no refusal takes items.
            Assert.False(Enchant.Apply(player, high, blank, fire, 2));
            Assert.False(Enchant.Apply(player, high, staff, fire, 3));
            Assert.False(Enchant.Apply(player, high, staff, ice, 2));
            Assert.False(Enchant.Apply(player, low, blank, ice, 1));
            Assert.Equal("Needs workbench level 4", Game.LastMessage);
            Assert.Equal(before, Snapshot());

            int mark = Game.Log.Count;
            // An unknown item name makes the whole cost unusable: the enchant is refused and the
            // warning quotes the configured text.
            fire.CfgEnchantCost.Value = "Nope:3";
            Game.Frames();
            Assert.False(Enchant.Apply(player, high, blank, fire, 1));
            Assert.Contains(Game.Log.Skip(mark), l => l.StartsWith("Warning: ") && l.Contains("Nope:3"));
            Assert.Equal(before, Snapshot());

            // Resin is fully held but Flint is one short, 14 against 13, so this refusal also
            // shows the held part is not taken.
            fire.CfgEnchantCost.Value = "Resin:13, Flint:14";
            Game.Frames();
            Assert.False(Enchant.Apply(player, high, blank, fire, 1));
            Assert.StartsWith("You need:\n", Game.LastMessage);
            Assert.Equal(before, Snapshot());
            // The items themselves are unchanged: the blank is still a blank and the fire staff
            // keeps its level 1 prefab.
            Assert.True(Enchant.IsBlank(blank));
            Assert.Equal("Valbedex_Staff_Fire_1", staff.m_dropPrefab.name);
        }

        [Fact]
        public void Upgrade_RefusesUnusableBenchUnresolvedCostShortfallAndTheTopLevel()
        {
            Game.Reset();
            CraftingStation station = Game.OpenBench(1);
            Game.Give("GreydwarfEye", 13);
            Game.Give("SurtlingCore", 4);
            string full = Snapshot();
            // With HostRoof off the bench counts as unroofed; the upgrade is refused with the roof
            // message and level and inventory stay as they were.
            CraftingStation.HostRoof = false;
            Upgrade.TryUpgrade(Game.Player, station);
            Assert.Equal("Requires a roof", Game.LastMessage);
            Assert.Equal(1, StationLevel.Get(station));
            Assert.Equal(full, Snapshot());

            CraftingStation.HostRoof = true;
            int mark = Game.Log.Count;
            // Index 2 is the cost entry read by the step up from level 1; an unknown item in it
            // refuses the upgrade with a warning quoting the text.
            ModConfig.UpgradeCost[2].Value = "Nope:3";
            Game.Frames();
            Upgrade.TryUpgrade(Game.Player, station);
            Assert.Contains(Game.Log.Skip(mark), l => l.StartsWith("Warning: ") && l.Contains("Nope:3"));
            Assert.Equal(1, StationLevel.Get(station));
            Assert.Equal(full, Snapshot());

            // SurtlingCore is one short, 5 against 4; GetPaid staying empty shows no partial
            // payment was recorded on the station either.
            ModConfig.UpgradeCost[2].Value = "GreydwarfEye:13, SurtlingCore:5";
            Game.Frames();
            Upgrade.TryUpgrade(Game.Player, station);
            Assert.StartsWith("You need:\n", Game.LastMessage);
            Assert.Equal(1, StationLevel.Get(station));
            Assert.Equal(full, Snapshot());
            Assert.Empty(StationLevel.GetPaid(station));

            // Writing the level straight into the station's ZDO puts it at the top, 7, where an
            // upgrade neither raises it nor takes anything.
            station.m_nview.GetZDO().Set(StationLevel.ZdoKey, 7);
            Upgrade.TryUpgrade(Game.Player, station);
            Assert.Equal(7, StationLevel.Get(station));
            Assert.Equal(full, Snapshot());
            Assert.Empty(StationLevel.GetPaid(station));
        }

        [Fact]
        public void StationLevel_ParsesThePaymentAndClampsTheLevel()
        {
            Game.Reset();
            CraftingStation station = Game.OpenBench(1);
            ZDO zdo = station.m_nview.GetZDO();
            // A missing key and an empty stored text both give an empty dictionary.
            Assert.Empty(StationLevel.GetPaid(station));
            zdo.Set(StationLevel.PaidKey, "");
            Assert.Empty(StationLevel.GetPaid(station));
            // Unlike ParseRecipe, a repeated name here adds up, Iron 7 + 2 = 9, instead of taking
            // the last amount; the other malformed entries are dropped and Flint : 3 is trimmed.
            zdo.Set(StationLevel.PaidKey, "Guck:13, Iron:7, Iron:2, :4, Tar, Coal:0, Ooze:-1, Sap:x, Resin:1:2, , Flint : 3 ");
            Dictionary<string, int> paid = StationLevel.GetPaid(station);
            Assert.Equal("Guck=13;Iron=9;Flint=3", string.Join(";", paid.Select(kv => kv.Key + "=" + kv.Value)));

            // Stored levels clamp to 1..7: 0 and -3 read as 1, 9 reads as 7, and
            // CraftingStation.GetLevel reports the same value as StationLevel.Get.
            foreach ((int stored, int level) in new[] { (0, 1), (-3, 1), (4, 4), (9, 7) })
            {
                zdo.Set(StationLevel.ZdoKey, stored);
                Assert.Equal(level, StationLevel.Get(station));
                Assert.Equal(level, station.GetLevel());
            }
        }

        /// <summary>
        /// Ore names map to their biome number even with a (Clone) suffix or a _frac part; a plain
        /// rock gives 0.
        /// </summary>
        [Theory]
        [InlineData("MineRock_Iron_frac(Clone)", 3)]
        [InlineData("MineRock_Copper", 2)]
        [InlineData("silvervein(Clone)", 4)]
        [InlineData("MineRock_Meteorite", 7)]
        [InlineData("giant_ribs(Clone)", 6)]
        [InlineData("Rock_big", 0)]
        public void StaffHit_OreBiomeOfNamesTheBiomeOfTheOre(string prefab, int biome)
        {
            Assert.Equal(biome, StaffHit.OreBiomeOf(prefab));
        }

        [Fact]
        public void StaffHit_ToolTierAndRomanNumeralsFollowTheLevel()
        {
            // Tool tier rises every other level from level 3: levels 1–2 give 0, 3 gives 1, 4–5
            // give 2, 6–7 give 3. Roman numerals cover 1 to 7 only; 0 and 8 come back as plain
            // digits.
            Assert.Equal(new short[] { 0, 0, 1, 2, 2, 3, 3 }, Enumerable.Range(1, 7).Select(StaffHit.ToolTier).ToArray());
            Assert.Equal("I II III IV V VI VII", string.Join(" ", Enumerable.Range(1, 7).Select(LevelBadge.RomanOf)));
            Assert.Equal("0", LevelBadge.RomanOf(0));
            Assert.Equal("8", LevelBadge.RomanOf(8));
        }

        [Fact]
        public void DamageGroups_MultiplierSumsTheMatchingGroupsOnly()
        {
            SE_Stats effect = ScriptableObject.CreateInstance<SE_Stats>();
            effect.name = "RuleTests_Bonus";
            SE_Stats other = ScriptableObject.CreateInstance<SE_Stats>();
            other.name = "RuleTests_None";
            // Bonuses are percentages per group and the multiplier is 1 plus their sum over 100:
            // Melee 20 gives 1.2 for swords, Magic 30 gives 1.3 for blood magic, Ranged −100 gives
            // 0 for crossbows.
            DamageGroups.Set(effect, DamageGroup.Melee, 20f);
            DamageGroups.Set(effect, DamageGroup.Magic, 30f);
            DamageGroups.Set(effect, DamageGroup.Ranged, -100f);
            Assert.Equal(1.2f, DamageGroups.Multiplier(effect, Skills.SkillType.Swords), 4);
            Assert.Equal(1.3f, DamageGroups.Multiplier(effect, Skills.SkillType.BloodMagic), 4);
            Assert.Equal(0f, DamageGroups.Multiplier(effect, Skills.SkillType.Crossbows), 4);
            // Pickaxes and blocking fall in none of the set groups, and the other effect has no
            // bonuses, so all three give exactly 1.
            Assert.Equal(1f, DamageGroups.Multiplier(effect, Skills.SkillType.Pickaxes));
            Assert.Equal(1f, DamageGroups.Multiplier(effect, Skills.SkillType.Blocking));
            Assert.Equal(1f, DamageGroups.Multiplier(other, Skills.SkillType.Swords));
            // Setting a group to 0 removes its entry rather than storing a zero.
            DamageGroups.Set(effect, DamageGroup.Melee, 0f);
            Assert.Equal(1f, DamageGroups.Multiplier(effect, Skills.SkillType.Swords));
            Assert.DoesNotContain(DamageGroups.Get(effect), kv => kv.Key == DamageGroup.Melee);
        }

        [Fact]
        public void CraftTabs_StepsOverEmptyPagesAndFallsBackToPageZero()
        {
            Game.Reset();
            Harmony harmony = new Harmony("rules.crafttabs");
            // The hammer goes to page 1 and every other recipe to page 9, past the last of the
            // four pages.
            Tabs tabs = new Tabs { Pages = r => r.m_item.name == "Hammer" ? 1 : 9 };
            try
            {
                // ResetCache runs here and again in finally, so cached tab state neither enters
                // nor leaves this test.
                CraftTabs.Install(harmony, tabs, "RuleTests_");
                CraftTabs.ResetCache();
                GameObject bench = UnityEngine.Object.Instantiate(Vanilla.Prefabs["piece_workbench"]);
                Game.Open(bench.GetComponent<CraftingStation>());
                // Page 0 lists every recipe: the hammer and the blank staff.
                Assert.Equal(0, CraftTabs.Current);
                Assert.Equal(2, Game.Gui.m_availableRecipes.Count);

                // Pages 1 and 3 (out-of-range 9 counts on the last page) have recipes, page 2 none.
                List<int> visited = new List<int>();
                for (int i = 0; i < 3; i++)
                {
                    ZInput.PressKey(KeyCode.PageDown);
                    Game.Frames();
                    visited.Add(CraftTabs.Current);
                }
                // PageDown goes to 1, skips the empty page 2 to reach 3, then wraps to 0; PageUp
                // from 0 wraps back to 3, which holds only the blank staff.
                Assert.Equal(new[] { 1, 3, 0 }, visited);
                ZInput.PressKey(KeyCode.PageUp);
                Game.Frames();
                Assert.Equal(3, CraftTabs.Current);
                Assert.Equal("Valbedex_Staff_Blank", Game.Gui.m_availableRecipes.Single().m_item.name);

                // Moving every recipe to page 1 empties page 3, so refreshing the panel drops back
                // to page 0 with both recipes.
                tabs.Pages = r => 1;
                Game.Gui.UpdateCraftingPanel();
                Assert.Equal(0, CraftTabs.Current);
                Assert.Equal(2, Game.Gui.m_availableRecipes.Count);
            }
            finally
            {
                // Undoing the patches, the cache and the game state in finally keeps them out of
                // other tests even when an assert fails.
                harmony.UnpatchAll(harmony.Id);
                CraftTabs.ResetCache();
                Game.Reset();
            }
        }

        /// <summary>
        /// Tab source with four pages, active on every station, paged with PageDown and PageUp,
        /// whose recipe-to-page mapping is the swappable Pages delegate.
        /// </summary>
        private class Tabs : CraftTabSource
        {
            /// <summary>
            /// Read on each PageOf call, so replacing it changes the paging at the next panel
            /// update.
            /// </summary>
            public Func<Recipe, int> Pages;

            public override int Count => 4;
            public override string Name(int page) => "Page " + page;
            public override bool IsActive(CraftingStation station) => true;
            public override int PageOf(Recipe recipe) => Pages(recipe);
            public override KeyCode NextKey => KeyCode.PageDown;
            public override KeyCode PrevKey => KeyCode.PageUp;
        }
    }
}
