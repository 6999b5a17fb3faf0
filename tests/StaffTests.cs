/*
 * Runs staff behaviour end to end in the simulated game: hits on creatures, ore and buildings,
 * eitr refunds, status effects, level badges on inventory and hotbar slots, tooltip sections,
 * projectile tint and scale, and the shared library pieces such as paged crafting tabs, damage
 * groups, icons and translations. Targets come from Game.Target and staffs from Game.Give; after
 * Game.Hit each test reads the target's m_lastHit, health or status effects. Targets are destroyed
 * at the end, and tests that install patches or swap the GUI restore them in finally. The helpers
 * at the bottom locate slot texts and badges, compare hues with wraparound and apply status-effect
 * attack modifiers.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using TalveBex;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace GarlaVan.Tests
{
    public class StaffTests
    {
        [Fact]
        public void StaffHit_EarthStaggersAndArcaneReturnsEitrOncePerProjectile()
        {
            Game.Reset();
            Character wolf = Game.Target<Character>("Wolf");
            Game.Hit(Game.Give("Valbedex_Staff_Earth_1"), wolf.gameObject);
            // An earth staff hit carries a stagger multiplier of 2.5, where the vanilla staff
            // below gives 1.
            Assert.Equal(2.5f, wolf.m_lastHit.m_staggerMultiplier);

            // Arcane 3 splashes (3 m): both wolves are hit, the caster gets 26 × 150% × 25% once.
            Character other = Game.Target<Character>("Wolf2");
            other.transform.position = new Vector3(1f, 0f, 100f);
            wolf.m_lastHit = null;
            ItemDrop.ItemData arcane = Game.Give("Valbedex_Staff_Arcane_3");
            float eitr = Game.Player.m_eitr;
            Game.Hit(arcane, wolf.gameObject);
            Assert.NotNull(wolf.m_lastHit);
            Assert.NotNull(other.m_lastHit);
            // The second hit adds another 9.75; two wolves were hit each time yet the refund came
            // once, so it follows the projectile, not the number of targets.
            Assert.Equal(eitr + 9.75f, Game.Player.m_eitr, 3);
            Game.Hit(arcane, wolf.gameObject);
            Assert.Equal(eitr + 19.5f, Game.Player.m_eitr, 3);

            // Only the local player is refunded.
            Player.m_localPlayer = other.gameObject.AddComponent<Player>();
            // With another Player set as local, nothing reaches Game.Player, whose eitr stays at
            // the earlier +19.5.
            Game.Hit(arcane, wolf.gameObject);
            Assert.Equal(eitr + 19.5f, Game.Player.m_eitr, 3);
            // Restoring the local player keeps later hits refunding Game.Player.
            Player.m_localPlayer = Game.Player;
            Destroy(wolf, other);
        }

        [Fact]
        public void StaffHit_EarthMinesOreByLevelSparesBuildingsAndLeavesVanillaHits()
        {
            Game.Reset();
            // Iron is a level 3 ore: level 2 does nothing, level 3 hits with tool tier 1.
            MineRock5 iron = Game.Target<MineRock5>("MineRock_Iron");
            // Giving the ore a minimum tool tier of 1 means only a hit of tier 1 or above can
            // damage it.
            iron.m_minToolTier = 1;
            Game.Hit(Game.Give("Valbedex_Staff_Earth_2"), iron.gameObject);
            // Level 2 still registers a hit, but with zero damage, leaving health at 100.
            Assert.Equal(0f, iron.m_lastHit.GetTotalDamage());
            Assert.Equal(100f, iron.m_health);
            Game.Hit(Game.Give("Valbedex_Staff_Earth_3"), iron.gameObject);
            // Level 3 maps to tool tier 1, enough for this ore, and health drops.
            Assert.Equal(1, iron.m_lastHit.m_toolTier);
            Assert.True(iron.m_health < 100f);

            WearNTear wall = Game.Target<WearNTear>("wood_wall");
            ItemDrop.ItemData earth = Game.Give("Valbedex_Staff_Earth_1");
            // On a building the pickaxe part is removed although the staff carries pickaxe damage,
            // while blunt passes unchanged and still wears the wall down.
            Game.Hit(earth, wall.gameObject);
            Assert.Equal(0f, wall.m_lastHit.m_damage.m_pickaxe);
            Assert.Equal(earth.m_shared.m_damages.m_blunt, wall.m_lastHit.m_damage.m_blunt);
            Assert.True(earth.m_shared.m_damages.m_pickaxe > 0f && wall.m_health < 100f);
            Destroy(iron, wall);

            // The game's own staff: no stagger, no eitr, full damage and tier on ore.
            Character wolf = Game.Target<Character>("Wolf");
            MineRock5 ore = Game.Target<MineRock5>("MineRock_Iron");
            // The ore is moved away from the wolf so the two vanilla hits stay apart.
            ore.transform.position = new Vector3(50f, 0f, 0f);
            ItemDrop.ItemData vanilla = Game.Give("StaffFireball");
            float eitr = Game.Player.m_eitr;
            Game.Hit(vanilla, wolf.gameObject);
            Game.Hit(vanilla, ore.gameObject);
            // The vanilla fireball is untouched: stagger 1, its full 80 damage on both targets,
            // tool tier 0 and no eitr refund.
            Assert.Equal(1f, wolf.m_lastHit.m_staggerMultiplier);
            Assert.Equal(80f, wolf.m_lastHit.GetTotalDamage());
            Assert.Equal(80f, ore.m_lastHit.GetTotalDamage());
            Assert.Equal(0, ore.m_lastHit.m_toolTier);
            Assert.Equal(eitr, Game.Player.m_eitr);
            Destroy(wolf, ore);
        }

        [Fact]
        public void LevelBadge_ShowsTheRomanLevelInTheElementColourOnStaffsOnly()
        {
            Game.Reset();
            ItemDrop.ItemData staff = Game.Give("Valbedex_Staff_Water_3");
            ItemDrop.ItemData wood = Game.Give("Wood", 5);
            Game.Gui.Show();
            Game.Frames();
            // The hotbar element at the staff's grid x holds the same item, so its amount text is
            // the template beside which the hotbar badge sits.
            HotkeyBar bar = Object.FindObjectsOfType<HotkeyBar>()[0];
            Vector2i at = staff.m_gridPos;
            // Both the grid badge and the hotbar badge are shown, read III for level 3 and use the
            // water hue 0.6.
            foreach (TMP_Text badge in new[] { Badge(GridText(at)), Badge(bar.m_elements[at.x].m_amount) })
            {
                Assert.True(badge.gameObject.activeSelf);
                Assert.Equal("III", badge.text);
                AssertHue(0.6f, badge.color);
            }
            // Wood may have no badge object at all, so a missing badge counts as hidden.
            Assert.False(Badge(GridText(wood.m_gridPos))?.gameObject.activeSelf ?? false);

            // The staff leaves and stone takes its cell: the badges there hide.
            Game.Inventory.RemoveItem(staff);
            // Stone takes the freed cell; after frames both badges there hide because the slot no
            // longer holds a staff.
            Assert.Equal(at.x, Game.Give("Stone").m_gridPos.x);
            Game.Frames();
            Assert.False(Badge(GridText(at)).gameObject.activeSelf);
            Assert.False(Badge(bar.m_elements[at.x].m_amount).gameObject.activeSelf);
        }

        [Fact]
        public void StaffTooltip_AddsAreaSpecialsAndTheNextOneInGrey()
        {
            Game.Reset();
            // The Specials section lists the area effect and the owned specials, then the next
            // special greyed with its level; at fire 7 no grey line follows, and at water 1 only
            // the grey line appears. Vanilla staffs, blanks and plain items get no section, and
            // the vanilla tooltip stays exactly as the game builds it.
            Assert.EndsWith("\n\n<color=orange>Specials</color>\nArcane burst\nReturns eitr on hit\n" +
                "<color=#9A9A9A>level 5: Two bolts per cast</color>", Game.Give("Valbedex_Staff_Arcane_3").GetTooltip());
            Assert.EndsWith("<color=orange>Specials</color>\nExplosion\nTwo bolts per cast\nBigger blast",
                Game.Give("Valbedex_Staff_Fire_7").GetTooltip());
            Assert.EndsWith("<color=orange>Specials</color>\n<color=#9A9A9A>level 5: Soaks the target</color>",
                Game.Give("Valbedex_Staff_Water_1").GetTooltip());
            foreach (string other in new[] { "StaffFireball", "Valbedex_Staff_Blank", "Wood" })
            {
                Assert.DoesNotContain("Specials", Game.Give(other).GetTooltip());
            }
            Assert.Equal("Staff of embers\nDurability: 200/200\nBlunt: 20\nFire: 60", Game.Give("StaffFireball").GetTooltip());
        }

        [Fact]
        public void StatusEffects_ReachTheTargetAtTheirLevelAndBossesAreNotFrozen()
        {
            Game.Reset();
            // Each staff at the level where its effect starts puts that effect on a fresh troll.
            var cases = new Dictionary<string, string>
            {
                ["Water_5"] = "Valbedex_SE_Soaked", ["Earth_5"] = "Valbedex_SE_ArmorBreak",
                ["Poison_5"] = "Valbedex_SE_Weaken", ["Ice_7"] = "Valbedex_SE_Freeze",
            };
            foreach (KeyValuePair<string, string> c in cases)
            {
                Character target = Game.Target<Character>("Troll");
                Game.Hit(Game.Give("Valbedex_Staff_" + c.Key), target.gameObject);
                Assert.True(Has(target, c.Value), c.Key);
                Destroy(target);
            }

            Character wet = Game.Target<Character>("Troll");
            Character dry = Game.Target<Character>("Troll");
            dry.transform.position = new Vector3(0f, 50f, 0f);
            // Water 5 also adds the game's Wet effect while water 4 adds neither; the dry troll is
            // placed apart so the other hit cannot reach it.
            Game.Hit(Game.Give("Valbedex_Staff_Water_5"), wet.gameObject);
            Game.Hit(Game.Give("Valbedex_Staff_Water_4"), dry.gameObject);
            Assert.True(Has(wet, "Wet"));
            Assert.False(Has(dry, "Valbedex_SE_Soaked") || Has(dry, "Wet"));

            Character boss = Game.Target<Character>("Eikthyr");
            // A boss still takes the ice 7 hit but is not frozen.
            boss.m_boss = true;
            Game.Hit(Game.Give("Valbedex_Staff_Ice_7"), boss.gameObject);
            Assert.NotNull(boss.m_lastHit);
            Assert.False(Has(boss, "Valbedex_SE_Freeze"));
            Destroy(wet, dry, boss);
        }

        /// <summary>
        /// The hue is per element and the scale grows by 0.08 per level above 1: level 4 gives 1 +
        /// 3 × 0.08 = 1.24, level 7 gives 1.48.
        /// </summary>
        [Theory]
        [InlineData("Fire", 1, 0f, 1f)]
        [InlineData("Poison", 2, 0.30f, 1.08f)]
        [InlineData("Earth", 4, 0.08f, 1.24f)]
        [InlineData("Water", 5, 0.60f, 1.32f)]
        [InlineData("Ice", 7, 0.53f, 1.48f)]
        [InlineData("Arcane", 3, 0.78f, 1.16f)]
        public void ElementColours_TintTheProjectileToTheElementAndScaleItByLevel(string element, int level, float hue, float scale)
        {
            Game.Reset();
            GameObject shot = ObjectDB.instance.GetItemPrefab("Valbedex_Staff_" + element + "_" + level)
                .GetComponent<ItemDrop>().m_itemData.m_shared.m_attack.m_attackProjectile;
            AssertHue(hue, shot.transform.Find("Fire").GetComponent<ParticleSystem>().main.startColor.color);
            Light light = shot.transform.Find("Light").GetComponent<Light>();
            AssertHue(hue, light.color);
            // The light range is a base of 6 times that scale, e.g. 6 × 1.32 = 7.92 for water 5.
            Assert.Equal(6f * scale, light.range, 3);
            foreach (Transform child in shot.transform)
            {
                Assert.Equal(scale, child.localScale.x, 3);
            }
            // Each child is scaled while the root stays at one, so the projectile's own transform
            // is never enlarged.
            Assert.Equal(Vector3.one, shot.transform.localScale);
            // The first hit effect, the blast, gets the same tint and scale.
            GameObject blast = shot.GetComponent<Projectile>().m_hitEffects.m_effectPrefabs[0].m_prefab;
            AssertHue(hue, blast.GetComponentInChildren<Light>(true).color);
            Assert.Equal(scale, blast.transform.localScale.x, 3);

            // The vanilla fireball keeps its orange.
            Assert.Equal(new Color(1f, 0.5f, 0.1f), Vanilla.Prefabs["staff_fireball_projectile"].transform.Find("Fire")
                .GetComponent<ParticleSystem>().main.startColor.color);
        }

        /// <summary>
        /// Four named pages; hammer recipes and the test axe go to Tools and everything else to
        /// page 9, which lands on the last page, Rest. Only the workbench is paged, with E and Q
        /// stepping forward and back.
        /// </summary>
        private class TestTabs : CraftTabSource
        {
            public override int Count => 4;
            public override string Name(int page) => new[] { "All", "Tools", "Empty", "Rest" }[page];
            public override bool IsActive(CraftingStation station) => station.m_name == "$piece_workbench";
            public override int PageOf(Recipe recipe) => recipe.name.StartsWith("Recipe_Hammer") || recipe.name == "Recipe_TestAxe" ? 1 : 9;
            public override KeyCode NextKey => KeyCode.E;
            public override KeyCode PrevKey => KeyCode.Q;
        }

        [Fact]
        public void Library_CraftTabsPageTheStationListByButtonsAndKeys()
        {
            Game.Reset();
            var harmony = new Harmony("staffs.tests.crafttabs");
            // The prefix names the buttons created, found below as TestTabNext and TestTabPrev.
            CraftTabs.Install(harmony, new TestTabs(), "TestTab");
            InventoryGui gui = Vanilla.CreateInventoryGui();
            Recipe axe = ScriptableObject.CreateInstance<Recipe>();
            axe.name = "Recipe_TestAxe";
            axe.m_item = ObjectDB.instance.GetItemPrefab("Wood").GetComponent<ItemDrop>();
            axe.m_craftingStation = Vanilla.Prefabs["piece_workbench"].GetComponent<CraftingStation>();
            // Adding the axe recipe to the object database puts a second tool recipe on the
            // workbench next to the hammer.
            ObjectDB.instance.m_recipes.Add(axe);
            CraftingStation bench = Object.Instantiate(Vanilla.Prefabs["piece_workbench"]).GetComponent<CraftingStation>();
            // The shared GUI is deactivated so only the freshly built one reacts; finally
            // reactivates it and points InventoryGui.instance back at it.
            Game.Gui.gameObject.SetActive(false);
            try
            {
                Game.Player.SetCraftingStation(bench);
                gui.Show();
                Game.Frames();
                GameObject next = gui.m_tabUpgrade.transform.Find("TestTabNext").gameObject;
                Assert.True(next.activeSelf);
                // The station name gets the page name appended; the next button names the
                // following page and the previous button wraps to Rest.
                Assert.Equal("Workbench — All", gui.m_craftingStationName.text);
                Assert.Equal("Tools →", next.GetComponentInChildren<TMP_Text>().text);
                Assert.Equal("← Rest", gui.m_tabUpgrade.transform.Find("TestTabPrev").GetComponentInChildren<TMP_Text>().text);
                string[] all = Names(gui);
                Assert.Contains("Recipe_Valbedex_Staff_Blank", all);

                // Clicking next moves to Tools, which holds only the hammer and the test axe.
                ExecuteEvents.Execute(next, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
                Assert.Equal(new[] { "Recipe_Hammer", "Recipe_TestAxe" }, Names(gui));
                Assert.Equal("Workbench — Tools", gui.m_craftingStationName.text);
                // E skips the Empty page to reach Rest, which lists everything except the two tool
                // recipes; Q skips it again on the way back to Tools.
                ZInput.PressKey(KeyCode.E);
                Game.Frames();
                Assert.Equal(all.Except(new[] { "Recipe_Hammer", "Recipe_TestAxe" }), Names(gui));
                Assert.EndsWith("— Rest", gui.m_craftingStationName.text);
                ZInput.PressKey(KeyCode.Q);
                Game.Frames();
                Assert.EndsWith("— Tools", gui.m_craftingStationName.text);

                // The buttons hide when the GUI closes and stay hidden when it reopens without a
                // crafting station.
                gui.Hide();
                Game.Frames();
                Assert.False(next.activeSelf);
                gui.Show();
                Game.Player.SetCraftingStation(null);
                Game.Frames();
                Assert.False(next.activeSelf);
            }
            finally
            {
                // Unpatching and removing the extra recipe, GUI and bench in finally keep them out
                // of later tests even when an assert fails.
                harmony.UnpatchAll(harmony.Id);
                ObjectDB.instance.m_recipes.Remove(axe);
                Object.Destroy(gui.gameObject);
                Object.Destroy(bench.gameObject);
                InventoryGui.instance = Game.Gui;
                Game.Gui.gameObject.SetActive(true);
            }
        }

        [Fact]
        public void Library_DamageGroupsIconsTranslationsAndParseRecipe()
        {
            Game.Reset();
            SE_Stats rested = ScriptableObject.CreateInstance<SE_Stats>();
            rested.name = "Test_Rested";
            Character caster = Game.Target<Character>("Caster");
            SEMan seman = caster.GetSEMan();
            seman.AddStatusEffect(rested);
            // A Magic bonus of 25 on an effect the caster has raises a 40 blunt elemental-magic
            // hit to 50; swords are outside the group and stay at 40, and setting the bonus to 0
            // restores 40.
            DamageGroups.Set(rested, DamageGroup.Magic, 25f);
            Assert.Equal(50f, Attack(seman, Skills.SkillType.ElementalMagic));
            Assert.Equal(40f, Attack(seman, Skills.SkillType.Swords));
            DamageGroups.Set(rested, DamageGroup.Magic, 0f);
            Assert.Equal(40f, Attack(seman, Skills.SkillType.ElementalMagic));
            Destroy(caster);

            Sprite spark = Icons.Get("MagicBench/spark");
            Assert.True(spark != null && spark.texture.width > 0);
            // Loaded sprites are cached: the second call returns the same instance.
            Assert.Same(spark, Icons.Get("MagicBench/spark"));
            int mark = Game.Log.Count;
            // A missing icon returns null on both calls but logs its failure only once.
            Assert.Null(Icons.Get("MagicBench/missing"));
            Assert.Null(Icons.Get("MagicBench/missing"));
            Assert.Single(Game.Log.Skip(mark), l => l.Contains("MagicBench/missing не загрузилась"));

            // Known tokens are translated and an unknown token such as $nothing is left as
            // written.
            Assert.Equal("Magic workbench: Wood, $nothing", Translations.Get("$garlavan_table: $item_wood, $nothing"));
            Assert.Equal(new Dictionary<string, int> { ["Wood"] = 5, ["Stone"] = 2 }, ValbedexUtils.ParseRecipe("Wood:5, Stone:2"));
        }

        private static float Attack(SEMan seman, Skills.SkillType skill)
        {
            // Builds a 40 blunt hit, runs it through the effect manager's attack modifiers for the
            // given skill and returns the adjusted blunt value.
            HitData hit = new HitData { m_damage = new HitData.DamageTypes { m_blunt = 40f } };
            seman.ModifyAttack(skill, ref hit);
            return hit.m_damage.m_blunt;
        }

        private static string[] Names(InventoryGui gui) => gui.m_availableRecipes.Select(r => r.name).ToArray();

        /// <summary>
        /// Status effects are looked up by the stable hash of their name.
        /// </summary>
        private static bool Has(Character c, string effect) => c.GetSEMan().HaveStatusEffect(effect.GetStableHashCode());

        /// <summary>
        /// Finds the inventory grid element at the cell and returns its quality text, beside which
        /// the badge is placed.
        /// </summary>
        private static TMP_Text GridText(Vector2i at) =>
            Game.Gui.m_playerGrid.m_elements.Find(e => e.Position.x == at.x && e.Position.y == at.y).m_quality;

        /// <summary>
        /// The badge is a sibling named ValbedexStaffLevel; the result is null when the slot has
        /// none.
        /// </summary>
        private static TMP_Text Badge(TMP_Text template) =>
            template.transform.parent.Find("ValbedexStaffLevel")?.GetComponent<TMP_Text>();

        private static void AssertHue(float expected, Color color)
        {
            // Hue is circular, so the distance is taken both ways round: 0.99 against 0 differs by
            // 0.01, within the 0.02 allowed.
            Color.RGBToHSV(color, out float hue, out _, out _);
            float d = System.Math.Abs(hue - expected);
            Assert.True(Mathf.Min(d, 1f - d) < 0.02f, $"hue {hue}, expected {expected}");
        }

        private static void Destroy(params Component[] targets)
        {
            // Destroys the whole game object of each component, not just the component.
            foreach (Component target in targets)
            {
                Object.Destroy(target.gameObject);
            }
        }
    }
}
