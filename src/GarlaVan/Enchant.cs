/*
 * Turns a blank staff, or a staff of one element, into the next level of that element's staff at a
 * crafting station, and decides which items count as staffs. TryGetStaff reads the element and
 * level from the item's drop prefab name and looks the element up in Plugin.StaffTypes; IsBlank
 * and CanGoInSlot build on it. Apply runs its checks in a fixed order, spends the cost that Cost
 * builds and that HaveAll and HasEnough verify, then rewrites the item in place as the new prefab.
 * CostText renders the same requirement list for display and colours the lines the player cannot
 * cover.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TalveBex;
using Jotunn.Managers;
using UnityEngine;

namespace GarlaVan
{
    // Цепочка посоха и поиск предмета по дроп-префабу.
    internal static class Enchant
    {
        /// <summary>
        /// Drop prefabs are named "Valbedex_Staff_&lt;element&gt;_&lt;level&gt;", e.g.
        /// "Valbedex_Staff_X_3" gives element "X" and level 3. An element containing "_" fails the
        /// two-part split.
        /// </summary>
        private const string StaffPrefix = "Valbedex_Staff_";
        /// <summary>
        /// Created on first use and reused by HasEnough. Each call overwrites its fields, so
        /// nothing carries over between checks.
        /// </summary>
        private static Recipe probe;

        /// <summary>
        /// A blank is recognised by its shared name matching BlankStaff.Name, not by its prefab. A
        /// null item gives false.
        /// </summary>
        public static bool IsBlank(ItemDrop.ItemData item) =>
            item != null && item.m_shared.m_name == BlankStaff.Name;

        public static bool TryGetStaff(ItemDrop.ItemData item, out StaffType type, out int level)
        {
            type = null;
            level = 0;
            // A missing item or drop prefab gives null here, so the method returns false with type
            // null and level 0.
            string prefab = item?.m_dropPrefab != null ? item.m_dropPrefab.name : null;
            if (prefab == null || !prefab.StartsWith(StaffPrefix))
                return false;
            string[] parts = prefab.Substring(StaffPrefix.Length).Split('_');
            // The level is only parsed here, not range-checked. Apply enforces 1 to
            // StaffType.MaxLevel on the target level.
            if (parts.Length != 2 || !int.TryParse(parts[1], out level))
                return false;
            string element = parts[0];
            // An element with no entry in Plugin.StaffTypes leaves type null and returns false,
            // even when the name parsed.
            type = Plugin.StaffTypes.Find(t => t.Element == element);
            return type != null;
        }

        public static Sprite IconOf(StaffType type, int level)
        {
            // Returns null when ObjectDB is not ready, when the prefab is missing, or when the
            // prefab has no ItemDrop.
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(type.Prefab(level)) : null;
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            return drop != null ? drop.m_itemData.GetIcon() : null;
        }

        // В нишу идут заготовка и посохи.
        public static bool CanGoInSlot(ItemDrop.ItemData item) => IsBlank(item) || TryGetStaff(item, out _, out _);

        public static List<Piece.Requirement> Cost(StaffType type, int level)
        {
            var list = new List<Piece.Requirement>();
            // Without ObjectDB the list stays empty. Apply treats that as an unrecognised cost
            // whenever the cost text itself has entries.
            if (ObjectDB.instance != null)
                Recipes.AddItems(list, ValbedexUtils.ParseRecipe(type.Cost(level)), 1);
            return list;
        }

        public static bool HaveAll(Player player, List<Piece.Requirement> cost)
        {
            // The no-cost cheat passes every check, and an empty cost list also passes.
            if (player.NoCostCheat())
                return true;
            foreach (Piece.Requirement req in cost)
            {
                if (!HasEnough(player, req))
                    return false;
            }
            return true;
        }

        public static bool HasEnough(Player player, Piece.Requirement req)
        {
            if (probe == null)
            {
                probe = ScriptableObject.CreateInstance<Recipe>();
                probe.name = "GarlaVan_CostCheck";
            }
            GameObject blankPrefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab("Valbedex_Staff_Blank") : null;
            probe.m_item = blankPrefab != null ? blankPrefab.GetComponent<ItemDrop>() : null;
            probe.m_amount = 1;
            probe.m_requireOnlyOneIngredient = false;
            // The probe holds only this one requirement, so each call checks a single line of the
            // cost against the game's own requirement check.
            probe.m_resources = new[] { req };
            return player.HaveRequirementItems(probe, false, 1, 1);
        }

        public static string CostText(Player player, List<Piece.Requirement> cost)
        {
            if (Plugin.FreeForTesting)
                return "<color=#7CFC7C>" + Translations.Get("$garlavan_free") + "</color>";
            StringBuilder text = new StringBuilder();
            Inventory inv = player.GetInventory();
            foreach (Piece.Requirement req in cost)
            {
                string item = req.m_resItem.m_itemData.m_shared.m_name;
                // Counts the item by its shared name across the inventory. A line turns red when
                // HasEnough rejects it, for example "Name 5 (have 3)".
                int have = inv.CountItems(item, -1, true);
                string color = HasEnough(player, req) ? "#FFFFFF" : "#FF5050";
                if (text.Length > 0)
                    text.Append('\n');
                text.Append($"<color={color}>{Translations.Get(item)} {req.m_amount}</color> " +
                    $"({Translations.Get("$garlavan_have")} {have})");
            }
            return text.ToString();
        }

        public static bool Apply(Player player, CraftingStation station, ItemDrop.ItemData item, StaffType type, int level)
        {
            Inventory inv = player.GetInventory();
            // The item must still be in this player's inventory, and the target level must lie
            // within 1 to MaxLevel.
            if (item == null || !inv.ContainsItem(item) || level < 1 || level > StaffType.MaxLevel)
                return false;
            // Only one step at a time is allowed. A blank can become only level 1, and a staff
            // only the same type at its level plus one: X level 2 to X level 3 passes, while X 2
            // to X 4 or to another element is refused.
            if (!(IsBlank(item) ? level == 1 : TryGetStaff(item, out StaffType cur, out int curLevel) && cur == type && level == curLevel + 1))
            {
                Jotunn.Logger.LogWarning($"Посох: неверный шаг {item.m_dropPrefab?.name} -> {type.Prefab(level)}");
                return false;
            }
            if (!station.CheckUsable(player, true))
                return false;
            GameObject prefab = ObjectDB.instance.GetItemPrefab(type.Prefab(level));
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null)
            {
                Jotunn.Logger.LogError($"Нет префаба {type.Prefab(level)}");
                return false;
            }
            // The bench level is checked before the cost, so a bench that is too low is reported
            // without listing materials.
            if (StationLevel.Get(station) < type.RequiredBench(level))
            {
                player.Message(MessageHud.MessageType.Center, $"{Translations.Get("$garlavan_need_bench")} {type.RequiredBench(level)}");
                return false;
            }
            string costText = type.Cost(level);
            List<Piece.Requirement> cost = Cost(type, level);
            // An empty list while the parsed text has entries means none of the entries became a
            // requirement, so the step is refused instead of being done for nothing.
            if (cost.Count == 0 && ValbedexUtils.ParseRecipe(costText).Count > 0)
            {
                Jotunn.Logger.LogWarning($"Цена {type.Prefab(level)} не распознана: {costText}");
                return false;
            }
            if (!HaveAll(player, cost))
            {
                player.Message(MessageHud.MessageType.Center, Translations.Get("$garlavan_need") + ":\n" + CostText(player, cost));
                return false;
            }
            // Resources are consumed only after every check has passed, so a refused step spends
            // nothing.
            if (!player.NoCostCheat())
                player.ConsumeResources(cost.ToArray(), 1);
            // The item is unequipped while its shared data is replaced and equipped again
            // afterwards.
            bool equipped = player.IsItemEquiped(item);
            if (equipped)
                player.UnequipItem(item, false);
            string from = item.m_dropPrefab?.name;
            // The same ItemData object is rewritten rather than replaced, so its grid position and
            // m_customData stay. Quality resets to 1, variant to 0 and durability to the new
            // maximum.
            item.m_shared = drop.m_itemData.m_shared;
            item.m_dropPrefab = prefab;
            item.m_quality = 1;
            item.m_variant = 0;
            item.m_durability = item.GetMaxDurability();
            // Marks the inventory changed after the in-place edit.
            inv.Changed();
            if (equipped)
                player.EquipItem(item, true);
            InventoryGui ui = InventoryGui.instance;
            if (ui != null)
                ui.m_craftItemEffects.Create(player.transform.position, Quaternion.identity, null, 1f);
            player.Message(MessageHud.MessageType.Center, Translations.Get("$garlavan_done") + ": " + Translations.Get(item.m_shared.m_name));
            Jotunn.Logger.LogInfo($"Посох: {from} -> {type.Prefab(level)}, доп. данных: {item.m_customData?.Count ?? 0}");
            // The upgraded item is passed to MagicPanel.SetSlot as the last step.
            MagicPanel.SetSlot(item);
            return true;
        }
    }
}
