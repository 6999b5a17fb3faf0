/*
 * UI tests of the panel shown in the inventory window's crafting area at the mod's own bench.
 * Opening that bench swaps the vanilla crafting parts for GarlaVanPanel, and the slot takes
 * staffs. Element buttons open a confirmation window that enchants or upgrades the staff in place,
 * and an anvil button repairs. A button marks itself unavailable through an active child named
 * Gray and shows its text in a Label child, which the helpers at the end read along with the
 * tooltip text and live sparks. Checks made after input or inventory changes wait for Game.Frames,
 * because the panel refreshes on frames.
 */
using System.Collections.Generic;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GarlaVan.Tests
{
    public class PanelTests
    {
        [Fact]
        public void BenchPanel_ReplacesTheVanillaPartsAtOurBenchOnlyAndRestoresExactlyThem()
        {
            Game.Reset();
            InventoryGui gui = Game.Gui;
            GameObject panel = Game.Find("GarlaVanPanel").gameObject;
            List<GameObject> parts = Vanilla(gui);
            // One vanilla part is switched off beforehand. The checks after closing then show that
            // each part gets back its own earlier state, rather than every part being switched on.
            GameObject offBefore = Game.Find("CraftButton").gameObject;
            offBefore.SetActive(false);
            Assert.All(parts, p => Assert.Equal(p != offBefore, p.activeSelf));
            // The crafting area's background image, which stays hidden while the panel is open.
            Image background = gui.m_crafting.GetComponent<Image>();

            Game.OpenBench(1);
            Assert.True(panel.activeInHierarchy);
            // Opening the mod's bench turns off every vanilla part, including the craft and
            // upgrade tabs.
            Assert.All(parts, p => Assert.False(p.activeSelf));
            Assert.False(background.enabled);
            Assert.Equal("Magic workbench — level 1 (Meadows)", Game.Text("Title"));
            Assert.Equal("Put a blank staff or a staff here", Game.Text("Hint"));
            // At level 1 these four elements are greyed while fire and water stay available. The
            // ice label names level 4, the bench level it waits for.
            foreach (string element in new[] { "ice", "poison", "earth", "arcane" })
            {
                Assert.True(Gray("Button_" + element), element);
            }
            Assert.False(Gray("Button_fire"));
            Assert.False(Gray("Button_water"));
            Assert.Equal("Bench 4", Label("Button_ice"));
            Assert.True(Game.Shown("Button_anvil"));
            Assert.True(Game.Shown("Button_up"));

            // Hiding the inventory restores the vanilla parts only after a frame.
            gui.Hide();
            Game.Frames();
            Assert.False(panel.activeSelf);
            Assert.All(parts, p => Assert.Equal(p != offBefore, p.activeSelf));
            Assert.True(background.enabled);

            // A separate vanilla workbench instance. Twenty frames after it opens, the panel is
            // still off and the vanilla parts are left as they were.
            CraftingStation workbench = Object.Instantiate(PrefabManager.Instance.GetPrefab("piece_workbench"))
                .GetComponent<CraftingStation>();
            Game.Open(workbench);
            Game.Frames(20);
            Assert.False(panel.activeSelf);
            Assert.All(parts, p => Assert.Equal(p != offBefore, p.activeSelf));
            // Puts this part back to the state it had before the test.
            offBefore.SetActive(true);
        }

        [Fact]
        public void Slot_TakesOnlyBlanksAndStaffsFromTheOwnInventory()
        {
            Game.Reset();
            Game.OpenBench(1);
            // Give returns the added item. Once PutInSlot has placed it, no drag item is left.
            ItemDrop.ItemData blank = Game.Give("Valbedex_Staff_Blank");
            Game.PutInSlot(blank);
            Assert.Equal("Blank staff", Game.Text("SlotName"));
            Assert.Equal("Choose an element for the blank staff", Game.Text("Hint"));
            Assert.Null(Game.Gui.m_dragItem);

            const string wrong = "Only a blank staff or a staff from your inventory fits here";
            // Wood is refused with the message, and the slot keeps the blank.
            Game.PutInSlot(Game.Give("Wood", 5));
            Assert.Equal(wrong, Game.LastMessage);
            Assert.Equal("Blank staff", Game.Text("SlotName"));
            Inventory chest = new Inventory("Chest", 5, 2);
            // The centre message is replaced first, so seeing the same refusal text again proves
            // that a second message was shown.
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "-");
            // A staff that lies in another inventory is refused as well, although the same staff
            // from the player's own inventory would fit.
            Game.PutInSlot(chest.AddItem(ObjectDB.instance.GetItemPrefab("Valbedex_Staff_Fire_2"), 1), chest);
            Assert.Equal(wrong, Game.LastMessage);
            Assert.Equal("Blank staff", Game.Text("SlotName"));

            Game.PutInSlot(Game.Give("Valbedex_Staff_Fire_3"));
            Assert.Equal("Fire staff (level 3)", Game.Text("SlotName"));

            // With nothing dragged, a click on the slot empties it.
            Game.Gui.SetupDragItem(null, null, 1);
            Game.Click("Slot");
            Assert.Equal("Empty", Game.Text("SlotName"));

            // Removing the slotted item from the inventory empties the slot on the next frame and
            // brings back the default hint.
            Game.PutInSlot(blank);
            Game.Inventory.RemoveItem(blank);
            Game.Frames();
            Assert.Equal("Empty", Game.Text("SlotName"));
            Assert.Equal("Put a blank staff or a staff here", Game.Text("Hint"));
        }

        [Fact]
        public void Enchant_TurnsTheBlankIntoTheLevelOneStaffInPlace()
        {
            Game.Reset();
            Game.OpenBench(1);
            // Wood is a bystander here: the enchant must leave its count untouched.
            Game.Give("Wood", 3);
            ItemDrop.ItemData blank = Game.Give("Valbedex_Staff_Blank");
            // The grid cell is kept so the test can show later that the same ItemData stays in the
            // same cell, turned into the staff rather than replaced.
            Vector2i cell = blank.m_gridPos;
            Game.PutInSlot(blank);
            Game.Click("Button_fire");

            Assert.True(ConfirmOpen());
            Assert.Equal("Blank staff", Game.Text("titleL"));
            Assert.Equal("No magic yet", Game.Text("descL"));
            Assert.Equal("Fire staff (level 1)", Game.Text("titleR"));
            Assert.StartsWith("Damage: 8\nBurn: 8\nEitr: ", Game.Text("descR"));
            Assert.Contains("Enchanting costs", Game.Text("Cost"));
            // Each cost line shows the amount needed and the amount held, here 0. So the OK button
            // is greyed and not interactable, and clicking it leaves the blank as it is.
            Assert.Contains("Resin 13</color> (you have 0)", Game.Text("Cost"));
            Assert.Contains("Flint 7</color> (you have 0)", Game.Text("Cost"));
            Assert.True(Gray("Button_ok"));
            Assert.False(Game.Find("Button_ok").GetComponent<Button>().interactable);
            Game.Click("Button_ok");
            Assert.True(Enchant.IsBlank(blank));

            // Once the resources are in the inventory, the cost text updates after frames and the
            // OK button is no longer greyed.
            Game.Give("Resin", 13);
            Game.Give("Flint", 7);
            Game.Frames(16);
            Assert.Contains("Resin 13</color> (you have 13)", Game.Text("Cost"));
            Assert.False(Gray("Button_ok"));
            Game.Click("Button_ok");

            // The blank's own ItemData now points at the level 1 fire prefab.
            Assert.Equal("Valbedex_Staff_Fire_1", blank.m_dropPrefab.name);
            Assert.Same(blank, Game.Inventory.GetItemAt(cell.x, cell.y));
            // Resin and Flint are used up to 0, while the 3 Wood stay.
            Assert.Equal(0, Game.Inventory.CountItems("$item_resin"));
            Assert.Equal(0, Game.Inventory.CountItems("$item_flint"));
            Assert.Equal(3, Game.Inventory.CountItems("$item_wood"));
            Assert.Equal("Done: Fire staff (level 1)", Game.LastMessage);
            Assert.False(ConfirmOpen());
            Assert.Equal("Fire staff (level 1)", Game.Text("SlotName"));
        }

        [Fact]
        public void Upgrade_MakesTheNextLevelInPlaceOnceTheBenchIsHighEnough()
        {
            Game.Reset();
            Game.OpenBench(1);
            ItemDrop.ItemData staff = Game.Give("Valbedex_Staff_Fire_1");
            Game.Give("Resin", 13);
            Game.Give("Flint", 13);
            Game.PutInSlot(staff);
            // On a level 1 bench the next fire level shows as Bench 2 in red. For a staff that
            // already has an element, the other element is greyed and not interactable.
            Assert.Equal("<color=#FF7070>Bench 2</color>", Label("Button_fire"));
            Assert.True(Gray("Button_water"));
            Assert.False(Game.Find("Button_water").GetComponent<Button>().interactable);
            // The window still opens, but the cost names the bench level instead of resources. OK
            // is greyed, and clicking it leaves the staff at level 1.
            Game.Click("Button_fire");
            Assert.Equal("Fire staff (level 2)", Game.Text("titleR"));
            Assert.Contains("Needs workbench level 2", Game.Text("Cost"));
            Assert.DoesNotContain("Resin", Game.Text("Cost"));
            Assert.True(Gray("Button_ok"));
            Game.Click("Button_ok");
            Assert.Equal("Valbedex_Staff_Fire_1", staff.m_dropPrefab.name);
            Game.Click("Button_cancel");

            // Closing and reopening the bench at level 2 makes the upgrade offer available.
            Game.Gui.Hide();
            Game.Frames();
            Game.OpenBench(2);
            Game.PutInSlot(staff);
            Assert.Equal("<color=#FFD94A>Upgrade to level 2</color>", Label("Button_fire"));
            Game.Click("Button_fire");
            Assert.Contains("Upgrade costs", Game.Text("Cost"));
            Assert.Contains("Resin 13</color> (you have 13)", Game.Text("Cost"));
            Assert.Contains("Flint 13</color> (you have 13)", Game.Text("Cost"));
            // Green markup appears only in the right-hand description, the one for the new level.
            Assert.Contains("<color=#7CFC7C>", Game.Text("descR"));
            Assert.DoesNotContain("<color=#7CFC7C>", Game.Text("descL"));
            Vector2i cell = staff.m_gridPos;
            Game.Click("Button_ok");
            Assert.Equal("Valbedex_Staff_Fire_2", staff.m_dropPrefab.name);
            Assert.Same(staff, Game.Inventory.GetItemAt(cell.x, cell.y));
            // Both Resin 13 and Flint 13 are paid, leaving 0 of each.
            Assert.Equal(0, Game.Inventory.CountItems("$item_resin") + Game.Inventory.CountItems("$item_flint"));

            // A level 7 staff shows Max, and clicking its element opens no window.
            Game.PutInSlot(Game.Give("Valbedex_Staff_Fire_7"));
            Assert.Equal("Max", Label("Button_fire"));
            Assert.Equal("This staff is at its highest level", Game.Text("Hint"));
            Game.Click("Button_fire");
            Assert.False(ConfirmOpen());
        }

        [Fact]
        public void CloseConfirm_CancelCloseEscapeAndPadBCloseOnlyTheWindow()
        {
            Game.Reset();
            Game.OpenBench(1);
            Game.PutInSlot(Game.Give("Valbedex_Staff_Blank"));

            // Escape and the pad's B button each need a frame to act. They close the window but
            // leave the inventory and the panel open.
            OpenConfirm();
            ZInput.PressKey(KeyCode.Escape);
            Game.Frames();
            Assert.False(ConfirmOpen());
            Assert.True(InventoryGui.IsVisible());
            Assert.True(Game.Shown("GarlaVanPanel"));

            OpenConfirm();
            ZInput.PressButton("JoyButtonB");
            Game.Frames();
            Assert.False(ConfirmOpen());
            Assert.True(InventoryGui.IsVisible());

            OpenConfirm();
            Game.Click("Button_cancel");
            Assert.False(ConfirmOpen());

            // Close acts like Cancel and also keeps the inventory open.
            OpenConfirm();
            Game.Click("Button_close");
            Assert.False(ConfirmOpen());
            Assert.True(InventoryGui.IsVisible());

            // With no window open, Escape closes the inventory itself.
            ZInput.PressKey(KeyCode.Escape);
            Game.Frames();
            Assert.False(InventoryGui.IsVisible());
        }

        [Fact]
        public void Repair_RestoresWornStaffsTheBenchLevelAllowsThenGreysTheAnvil()
        {
            Game.Reset();
            ItemDrop.ItemData one = Game.Give("Valbedex_Staff_Fire_1");
            ItemDrop.ItemData two = Game.Give("Valbedex_Staff_Fire_2");
            ItemDrop.ItemData hammer = Game.Give("Hammer");
            // Both staffs and the hammer start worn, at 5 durability.
            one.m_durability = two.m_durability = hammer.m_durability = 5f;
            Game.OpenBench(1);
            Assert.False(Gray("Button_anvil"));

            // At level 1 only the level 1 staff is mended. The level 2 staff waits for a higher
            // bench, and the hammer stays at 5 at either level.
            Game.Click("Button_anvil");
            Assert.Equal(one.GetMaxDurability(), one.m_durability);
            Assert.Equal(5f, two.m_durability);
            Assert.Equal(5f, hammer.m_durability);
            Assert.Equal("Repaired: 1", Game.LastMessage);
            // With nothing left that it can repair, the anvil is greyed and not interactable, and
            // its tooltip says so.
            Assert.True(Gray("Button_anvil"));
            Assert.False(Game.Find("Button_anvil").GetComponent<Button>().interactable);
            Game.Hover("Button_anvil", true);
            Assert.Equal("<color=#FFD94A><b>Repair</b></color>\nNothing to repair", TipText());
            Game.Hover("Button_anvil", false);

            Game.Gui.Hide();
            Game.Frames();
            // Reopened at level 2, the anvil mends the level 2 staff, while the hammer stays at 5.
            Game.OpenBench(2);
            Game.Click("Button_anvil");
            Assert.Equal(two.GetMaxDurability(), two.m_durability);
            Assert.Equal(5f, hammer.m_durability);
        }

        [Fact]
        public void HoverCards_FollowThePointerAndSparksShowOnlyOnAllowedButtons()
        {
            Game.Reset();
            // Two Greydwarf eyes, so the upgrade tooltip shows "you have 2" against a need of 13.
            Game.Give("GreydwarfEye", 2);
            Game.OpenBench(1);
            GameObject tip = Game.Find("GarlaVanTooltip").gameObject;
            RectTransform tipRect = (RectTransform)tip.transform;

            // Input.mousePosition is set directly. Between frames the pointer moves by (100,
            // −100), from (300, 600) to (400, 500), and the tooltip's anchoredPosition moves by
            // the same amount.
            Input.mousePosition = new Vector3(300f, 600f, 0f);
            Game.Hover("Button_fire", true);
            Game.Frames();
            Assert.True(tip.activeInHierarchy);
            Assert.Equal("<color=#FFD94A><b>Fire</b></color>\nHurls fire that keeps burning the target.", TipText());
            Vector2 at = tipRect.anchoredPosition;
            Input.mousePosition = new Vector3(400f, 500f, 0f);
            Game.Frames();
            Assert.Equal(at + new Vector2(100f, -100f), tipRect.anchoredPosition);
            // After 30 frames, sparks are active on the available fire button. On leaving, the
            // tooltip goes at once, while the sparks are gone within 90 frames.
            Game.Frames(30);
            Assert.NotEmpty(Sparks("Button_fire"));
            Game.Hover("Button_fire", false);
            Assert.False(tip.activeSelf);
            Game.Frames(90);
            Assert.Empty(Sparks("Button_fire"));

            // Ice is not available at level 1: its tooltip names the level it needs, and it gets
            // no sparks.
            Game.Hover("Button_ice", true);
            Game.Frames(30);
            Assert.Equal("<color=#FFD94A><b>Ice</b></color>\nNeeds workbench level 4", TipText());
            Assert.Empty(Sparks("Button_ice"));
            Game.Hover("Button_ice", false);

            // The slot and then the upgrade button are hovered, and the tooltip shows the latest
            // one. Leaving the slot keeps the tooltip up while the upgrade button is still
            // hovered, and leaving that button hides it.
            Game.Hover("Slot", true);
            Game.Frames();
            Assert.Equal("Put a blank staff or a staff here", TipText());
            Game.Hover("Button_up", true);
            Game.Frames();
            Assert.Equal("<color=#FFD94A><b>Upgrade the workbench: Black Forest</b></color>\n" +
                         "<color=red>Greydwarf eye 13</color> (you have 2)\n<color=red>Surtling core 4</color> (you have 0)",
                         TipText());
            Game.Hover("Slot", false);
            Assert.True(tip.activeSelf);
            Game.Hover("Button_up", false);
            Assert.False(tip.activeSelf);
        }

        /// <summary>
        /// The vanilla parts: every child of the crafting area except the mod's panel, plus the
        /// craft and upgrade tabs.
        /// </summary>
        private static List<GameObject> Vanilla(InventoryGui gui)
        {
            List<GameObject> parts = new List<GameObject>();
            foreach (Transform child in gui.m_crafting)
            {
                if (child.name != "GarlaVanPanel")
                {
                    parts.Add(child.gameObject);
                }
            }
            parts.Add(gui.m_tabCraft.gameObject);
            parts.Add(gui.m_tabUpgrade.gameObject);
            return parts;
        }

        /// <summary>
        /// Uses activeInHierarchy, so the window also counts as closed when one of its parents is
        /// inactive.
        /// </summary>
        private static bool ConfirmOpen() => Game.Find("GarlaVanConfirm").gameObject.activeInHierarchy;

        /// <summary>
        /// Opens the window through the fire button, which is available at level 1, and checks that
        /// it did open.
        /// </summary>
        private static void OpenConfirm()
        {
            Game.Click("Button_fire");
            Assert.True(ConfirmOpen());
        }

        /// <summary>
        /// A button counts as greyed when its Gray child is active itself, whatever the state of
        /// its parents.
        /// </summary>
        private static bool Gray(string button) => Game.Find(button).Find("Gray").gameObject.activeSelf;

        private static string Label(string button) => Game.Find(button).Find("Label").GetComponent<TMP_Text>().text;

        private static string TipText() => Game.Find("GarlaVanTooltip").Find("Text").GetComponent<TMP_Text>().text;

        /// <summary>
        /// The active children of the button's Sparks object, or an empty list when that object
        /// does not exist.
        /// </summary>
        private static List<Transform> Sparks(string button)
        {
            Transform area = Game.Find(button).Find("Sparks");
            List<Transform> live = new List<Transform>();
            if (area != null)
            {
                foreach (Transform spark in area)
                {
                    if (spark.gameObject.activeSelf)
                    {
                        live.Add(spark);
                    }
                }
            }
            return live;
        }
    }
}
