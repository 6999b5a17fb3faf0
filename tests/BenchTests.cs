/*
 * Integration tests of the magic bench content. Each test starts from Game.Reset and drives the
 * game through the Game helpers: opening a bench at a level, giving items, clicking panel buttons
 * and running frames. It then checks ObjectDB registrations, recipe costs, station rules and
 * levels, the payment record on the station's ZDO, and log or console lines. The private helpers
 * look state up afresh on every call, so a check made after a change sees the current objects.
 * Several tests set a ModConfig entry, assert the old value before Game.Frames and the new one
 * after it, so settings reach the game only on a later frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace GarlaVan.Tests
{
    public class BenchTests
    {
        /// <summary>
        /// Looked up by prefab name on every use, so the check after re-registration can use
        /// Assert.Same to show that no second bench prefab replaced the first.
        /// </summary>
        private static GameObject Bench => PrefabManager.Instance.GetPrefab("Valbedex_MagicTable");

        /// <summary>
        /// Reads the shared data of a registered item prefab. The tests read icons, damage values
        /// and the hammer's build pieces from it, and the damage checks see what a config change
        /// writes there.
        /// </summary>
        private static ItemDrop.ItemData.SharedData Shared(string prefab) =>
            ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared;

        /// <summary>
        /// Single throws unless exactly one recipe produces the blank staff, so every caller also
        /// checks that this recipe was not registered twice.
        /// </summary>
        private static Recipe BlankRecipe() =>
            ObjectDB.instance.m_recipes.Single(r => r.m_item != null && r.m_item.gameObject.name == "Valbedex_Staff_Blank");

        /// <summary>
        /// Formats requirements as name:amount joined by a comma and a space, the same form the
        /// recipe settings use, so a cost can be compared with a setting string. For example, Wood
        /// 5 and Stone 2 give "Wood:5, Stone:2".
        /// </summary>
        private static string Cost(Piece.Requirement[] reqs) =>
            string.Join(", ", reqs.Select(r => r.m_resItem.gameObject.name + ":" + r.m_amount));

        /// <summary>
        /// The payment record kept on the station's ZDO under StationLevel.PaidKey. The tests
        /// expect it to hold the cost string of the upgrade bought, and an empty string on a bench
        /// that took no payment.
        /// </summary>
        private static string ZdoPaid(CraftingStation station) => station.m_nview.GetZDO().GetString(StationLevel.PaidKey);

        [Fact]
        public void Content_AddsTheBenchTheBlankTheStaffsAndTheEffectsOnce()
        {
            // Every test begins with Game.Reset, and the counts and costs asserted below assume
            // the state it sets up.
            Game.Reset();
            ObjectDB db = ObjectDB.instance;
            GameObject bench = Bench;
            List<GameObject> pieces = Shared("Hammer").m_buildPieces.m_pieces;
            CraftingStation workbench = Vanilla.Prefabs["piece_workbench"].GetComponent<CraftingStation>();
            // The bench must appear exactly once among the hammer's build pieces.
            Assert.Single(pieces, p => p == bench);
            Assert.Equal("$garlavan_table", Table.StationName);
            Assert.Equal(Table.StationName, bench.GetComponent<CraftingStation>().m_name);
            Assert.NotNull(bench.GetComponent<WearNTear>());
            // The bench reuses the very icon object of the vanilla workbench. The blank staff is
            // crafted at the vanilla workbench, not at the new bench.
            Assert.Same(workbench.m_icon, bench.GetComponent<CraftingStation>().m_icon);
            Assert.Same(workbench, BlankRecipe().m_craftingStation);

            // One name per element and level, 1 to 7. With six staff types that makes 6 × 7 = 42
            // names, so the length check also pins the number of types.
            string[] expected = Plugin.StaffTypes
                .SelectMany(t => Enumerable.Range(1, 7).Select(l => "Valbedex_Staff_" + t.Element + "_" + l)).ToArray();
            Assert.Equal(42, expected.Length);
            // Both sides are sorted so registration order does not matter. The blank is left out
            // because only enchanted staffs are counted.
            Assert.Equal(expected.OrderBy(n => n), db.m_items.Select(i => i.name)
                .Where(n => n.StartsWith("Valbedex_Staff_") && n != "Valbedex_Staff_Blank").OrderBy(n => n));
            foreach (StaffType type in Plugin.StaffTypes)
            {
                // The level 7 staff of each type shares the first icon of the vanilla item named
                // by type.Vanilla.
                Assert.Same(Shared(type.Vanilla).m_icons[0], Shared(type.Prefab(7)).m_icons[0]);
            }
            Assert.Equal(new[] { "Valbedex_SE_ArmorBreak", "Valbedex_SE_Freeze", "Valbedex_SE_Soaked", "Valbedex_SE_Weaken" },
                db.m_StatusEffects.Select(s => s.name).Where(n => n.StartsWith("Valbedex_SE_")).OrderBy(n => n));

            // The counts are taken before the registration events are raised a second time. The
            // equality check after them shows that a repeated load adds no items, recipes, status
            // effects or build pieces.
            int[] counts = { db.m_items.Count, db.m_recipes.Count, db.m_StatusEffects.Count, pieces.Count };
            PrefabManager.RaiseVanillaPrefabsAvailable();
            ItemManager.Instance.RegisterWith(db);
            Assert.Same(bench, Bench);
            Assert.Equal(counts, new[] { db.m_items.Count, db.m_recipes.Count, db.m_StatusEffects.Count, pieces.Count });
        }

        [Fact]
        public void ConfigApplied_RecipesRulesAndStaffStatsFollowTheSettingsOnTheNextFrame()
        {
            Game.Reset();
            CraftingStation placed = Game.OpenBench();
            ItemDrop.ItemData.SharedData fire = Shared("Valbedex_Staff_Fire_1");
            // These settings change now, but the damage check right after shows that nothing is
            // applied until Game.Frames runs.
            ModConfig.BlankRecipe.Value = "Wood:5, Stone:2";
            ModConfig.TableRecipe.Value = "Stone:9";
            ModConfig.RequireRoof.Value = false;
            ModConfig.RequireFire.Value = true;
            Plugin.StaffTypes[0].CfgDirect.Value = 100f;
            Assert.Equal(8f, fire.m_damages.m_blunt);
            Game.Frames();
            Assert.Equal("Wood:5, Stone:2", Cost(BlankRecipe().m_resources));
            Assert.Equal("Stone:9", Cost(Bench.GetComponent<Piece>().m_resources));
            // Both the bench already placed and the prefab that later benches come from must take
            // the roof and fire rules.
            foreach (CraftingStation station in new[] { placed, Bench.GetComponent<CraftingStation>() })
            {
                Assert.False(station.m_craftRequireRoof);
                Assert.True(station.m_craftRequireFire);
            }
            // Once the frame has run, the level 1 fire staff's blunt damage has gone from 8 to 16.
            Assert.Equal(16f, fire.m_damages.m_blunt);

            // A server value for the per-level damage list also waits for the next frame. The
            // damage stays 16 right after the sync, and after a frame the level 1 staff shows 20,
            // the list's first entry.
            SynchronizationManager.Instance.ApplyServerValues(Game.Host.Plugin.Config,
                new Dictionary<string, string> { ["0. Balance/Damage by workbench level"] = "20, 30, 45, 65, 85, 105, 125" });
            Assert.Equal(16f, fire.m_damages.m_blunt);
            Game.Frames();
            Assert.Equal(20f, fire.m_damages.m_blunt);
            // A sync that changes nothing here still re-applies the config.
            int mark = Game.Log.Count;
            SynchronizationManager.Instance.ApplyServerValues(Game.Host.Plugin.Config, new Dictionary<string, string>());
            Game.Frames();
            // Even an empty server dictionary leads to the blank recipe being applied again, and
            // its update line is logged.
            Assert.Contains("Info: Рецепт чистого посоха обновлён", Game.Log.Skip(mark));
        }

        [Fact]
        public void ConfigApplied_UnknownItemsAreSkippedWithAWarning()
        {
            Game.Reset();
            int mark = Game.Log.Count;
            ModConfig.BlankRecipe.Value = "Wood:5, Nope:3";
            Game.Frames();
            // The unknown Nope entry is dropped and Wood:5 is kept, with a warning that names the
            // unknown item.
            Assert.Equal("Wood:5", Cost(BlankRecipe().m_resources));
            Assert.Contains("Warning: Не нашёл ресурс Nope — проверь написание в настройках", Game.Log.Skip(mark));
        }

        [Fact]
        public void Unlock_TeachesEveryStaffRecipeOnceAndNeedsAPlayer()
        {
            Game.Reset();
            // With no recipes known, the unlock count must equal the number of staff recipes.
            Game.Player.m_knownRecipes.Clear();
            List<string> lines = global::Console.instance.m_lines;
            // Display names of every recipe whose item name starts with Valbedex_Staff_, which
            // includes the blank staff's recipe. They are sorted so they can be compared with the
            // player's known recipes.
            string[] staffs = ObjectDB.instance.m_recipes
                .Where(r => r.m_item != null && r.m_item.gameObject.name.StartsWith("Valbedex_Staff_"))
                .Select(r => r.m_item.m_itemData.m_shared.m_name).OrderBy(n => n).ToArray();
            Assert.NotEmpty(staffs);
            Game.Host.RunLine("garlavan_unlock");
            // lines[^1] is the newest console line, which is the command's reply.
            Assert.Equal("garlavan_unlock: recipes unlocked: " + staffs.Length, lines[^1]);
            Assert.Equal(staffs, Game.Player.m_knownRecipes.OrderBy(n => n));
            // A second run counts only recipes that are newly learned, so it reports 0.
            Game.Host.RunLine("garlavan_unlock");
            Assert.Equal("garlavan_unlock: recipes unlocked: 0", lines[^1]);
            // The finally block puts the local player back even when the assertion fails.
            try
            {
                Player.m_localPlayer = null;
                Game.Host.RunLine("garlavan_unlock");
                Assert.Equal("garlavan_unlock: no player or ObjectDB", lines[^1]);
            }
            finally
            {
                Player.m_localPlayer = Game.Player;
            }
        }

        [Fact]
        public void UpgradeBench_TakesTheConfigCostStoresTheLevelAndRecordsThePayment()
        {
            Game.Reset();
            // UpgradeCost is indexed by the level reached, so entry 2 prices the step from level 1
            // to 2. With 25 Wood and 3 Stone given, paying leaves 5 Wood and 0 Stone, as asserted
            // below.
            ModConfig.UpgradeCost[2].Value = "Wood:20, Stone:3";
            // Cleared so that the known-station entry checked below can only come from the
            // upgrade.
            Game.Player.m_knownStations.Clear();
            CraftingStation station = Game.OpenBench(1);
            // The Gray child of the upgrade button marks it as unavailable. It is hidden after
            // this upgrade and shown on a level 7 bench.
            GameObject gray = Game.Find("Button_up").Find("Gray").gameObject;
            Game.Give("Wood", 25);
            Game.Give("Stone", 3);
            // The second click must leave these 13 Guck and 2 Iron untouched when the level 3 cost
            // cannot be met.
            Game.Give("Guck", 13);
            Game.Give("Iron", 2);
            Game.Click("Button_up");
            Assert.Equal(2, station.GetLevel());
            Assert.Equal(2, Game.Player.m_knownStations[Table.StationName]);
            Assert.Equal("Wood:20, Stone:3", ZdoPaid(station));
            Assert.Equal(5, Game.Inventory.CountItems("$item_wood"));
            Assert.Equal(0, Game.Inventory.CountItems("$item_stone"));
            Assert.StartsWith("Workbench upgraded", Game.LastMessage);
            Assert.False(gray.activeSelf);

            // Short of Iron for level 3: the need message, nothing taken, nothing stored.
            Game.Click("Button_up");
            Assert.StartsWith("You need", Game.LastMessage);
            Assert.Equal(2, station.GetLevel());
            Assert.Equal((13, 2), (Game.Inventory.CountItems("$item_guck"), Game.Inventory.CountItems("$item_iron")));
            Assert.Equal("Wood:20, Stone:3", ZdoPaid(station));

            // A fresh reset with a bench already at level 7. The upgrade button is greyed, a click
            // changes nothing, and no payment is recorded.
            Game.Reset();
            CraftingStation top = Game.OpenBench(7);
            Assert.True(gray.activeSelf);
            Game.Click("Button_up");
            Assert.Equal(7, top.GetLevel());
            Assert.Equal("", ZdoPaid(top));
        }

        [Fact]
        public void Refund_DeconstructingTheBenchDropsEverythingPaidInMaxStacks()
        {
            Game.Reset();
            // Two upgrades: level 2 for Wood 60, and level 3 for Wood 60 and Resin 7. Together
            // they use exactly the 120 Wood and 7 Resin given.
            ModConfig.UpgradeCost[2].Value = "Wood:60";
            ModConfig.UpgradeCost[3].Value = "Wood:60, Resin:7";
            CraftingStation station = Game.OpenBench(1);
            Game.Give("Wood", 120);
            Game.Give("Resin", 7);
            Game.Click("Button_up");
            Game.Click("Button_up");
            Assert.Equal(3, station.GetLevel());
            // Drops that already exist are remembered, so only the ones made by DropResources are
            // listed.
            HashSet<ItemDrop> before = new HashSet<ItemDrop>(UnityEngine.Object.FindObjectsOfType<ItemDrop>());
            station.GetComponent<Piece>().DropResources();
            // Each drop is written as prefab name and stack size, sorted ordinally. The paid 120
            // Wood comes out as 50, 50 and 20, and the build cost's 13 Wood as a stack of its own,
            // so the two sources are not merged.
            IEnumerable<string> dropped = UnityEngine.Object.FindObjectsOfType<ItemDrop>().Where(d => !before.Contains(d))
                .Select(d => d.m_itemData.m_dropPrefab.name + " " + d.m_itemData.m_stack).OrderBy(s => s, StringComparer.Ordinal);
            // The build cost (Wood 13, Resin 7, Feathers 4) and the upgrades' Wood 120 and Resin 7.
            Assert.Equal(new[] { "Feathers 4", "Resin 7", "Resin 7", "Wood 13", "Wood 20", "Wood 50", "Wood 50" }, dropped);
        }

        [Fact]
        public void StationLevel_RecipesAtOurBenchNeedOnlyTheirOwnMinimum()
        {
            Game.Reset();
            int[] qualities = { 1, 2, 3, 4 };
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            // A recipe tied to a placed bench at level 2. Only m_minStationLevel and the station
            // decide the level required.
            recipe.m_craftingStation = Game.OpenBench(2);
            recipe.m_minStationLevel = 3;
            // At this bench the minimum applies to every quality, and a minimum of 0 is raised to
            // 1.
            Assert.Equal(new[] { 3, 3, 3, 3 }, qualities.Select(recipe.GetRequiredStationLevel));
            recipe.m_minStationLevel = 0;
            Assert.Equal(new[] { 1, 1, 1, 1 }, qualities.Select(recipe.GetRequiredStationLevel));
            recipe.m_craftingStation = Vanilla.Prefabs["piece_workbench"].GetComponent<CraftingStation>();
            recipe.m_minStationLevel = 3;
            // At the vanilla workbench, quality still adds to the minimum as 3 + quality − 1, so
            // quality 4 needs level 6.
            Assert.Equal(new[] { 3, 4, 5, 6 }, qualities.Select(recipe.GetRequiredStationLevel));
        }
    }
}
