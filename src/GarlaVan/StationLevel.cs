/*
 * Stores the magic workbench's level and a tally of upgrade resources paid, both in the station's
 * ZDO. Patches make the station report that level. The tally is refunded when the station is
 * dismantled. Staffs can be repaired once the level is high enough, and recipes there need only
 * their own minimum level. Other crafting stations are left alone, because each patch first checks
 * IsOurs.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace GarlaVan
{
    // The magic workbench's level and what its upgrades cost, kept in its ZDO.
    internal static class StationLevel
    {
        internal const string ZdoKey = "valbedex_level";
        internal const string PaidKey = "garlavan_paid";
        internal const int MaxLevel = 7;

        /// <summary>
        /// Recognises the station by its m_name; a null station is never ours.
        /// </summary>
        internal static bool IsOurs(CraftingStation station) =>
            station != null && station.m_name == Table.StationName;

        /// <summary>
        /// A missing or invalid network view counts as level 1. Stored values are clamped, so 9
        /// reads as 7 and 0 reads as 1.
        /// </summary>
        internal static int Get(CraftingStation station)
        {
            var nview = station.m_nview;
            return nview == null || !nview.IsValid()
                ? 1
                : Mathf.Clamp(nview.GetZDO().GetInt(ZdoKey, 1), 1, MaxLevel);
        }

        // What this workbench's level cost to build (section "0. Workbench upgrades"),
        // kept as a count per resource.
        internal static Dictionary<string, int> GetPaid(CraftingStation station)
        {
            var paid = new Dictionary<string, int>();
            var nview = station.m_nview;
            if (nview == null || !nview.IsValid()) return paid;
            // Parses "Item:Amount" parts separated by commas. Empty, malformed, zero or negative
            // parts are skipped, and repeats are summed. For example, "Iron:3, Iron:2, bad" gives
            // Iron 5.
            foreach (var part in nview.GetZDO().GetString(PaidKey, "").Split(','))
            {
                var bits = part.Trim().Split(':');
                if (bits.Length != 2 || bits[0].Trim().Length == 0 ||
                    !int.TryParse(bits[1].Trim(), out int amount) || amount <= 0) continue;
                paid[bits[0].Trim()] = paid.TryGetValue(bits[0].Trim(), out var had) ? had + amount : amount;
            }
            return paid;
        }

        internal static void AddPaid(CraftingStation station, List<Piece.Requirement> cost)
        {
            // Expects a station with a valid network view, since the result is written straight to
            // its ZDO.
            var paid = GetPaid(station);
            foreach (var r in cost)
            {
                // Keyed by prefab name, which the refund later looks up in ObjectDB.
                var key = r.m_resItem.gameObject.name;
                paid[key] = paid.TryGetValue(key, out var had) ? had + r.m_amount : r.m_amount;
            }
            var s = new System.Text.StringBuilder();
            // Rewrites the whole tally. For example, "Guck:13" plus a cost of Guck 13 and Iron 7
            // becomes "Guck:26, Iron:7".
            foreach (var kv in paid) s.Append(s.Length > 0 ? ", " : "").Append(kv.Key + ":" + kv.Value);
            station.m_nview.GetZDO().Set(PaidKey, s.ToString());
        }

        // Workbench level that opens the biome of an asset folder.
        internal static int ForFolder(string folder)
        {
            // Any folder not listed, including Meadows, gives level 1.
            switch (folder)
            {
                case "BlackForest": return 2;
                case "Swamp":       return 3;
                case "Mountains":   return 4;
                case "Plains":      return 5;
                case "Mistlands":   return 6;
                case "Ashlands":    return 7;
            }
            return 1; // Meadows
        }
    }

    // Our workbench reports the level stored on it.
    [HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.GetLevel))]
    static class StationLevel_Get
    {
        static void Postfix(CraftingStation __instance, ref int __result)
        {
            // Replaces whatever vanilla computed, so extensions near the station do not change its
            // level.
            if (StationLevel.IsOurs(__instance))
                __result = StationLevel.Get(__instance);
        }
    }

    // Refunds everything paid for the workbench's upgrades - DropResources only returns
    // the build cost. Stacks are split at max size, like every other piece does.
    [HarmonyPatch(typeof(Piece), nameof(Piece.DropResources))]
    static class StationLevel_Refund
    {
        static void Postfix(Piece __instance)
        {
            var station = __instance.GetComponent<CraftingStation>();
            // This postfix runs for every piece, so anything without our crafting station is
            // skipped first.
            if (!StationLevel.IsOurs(station)) return;
            var paid = StationLevel.GetPaid(station);
            // With nothing paid, nothing drops and nothing is logged.
            if (paid.Count == 0 || ObjectDB.instance == null) return;
            var spot = __instance.transform.position + Vector3.up * __instance.m_returnResourceHeightOffset;
            foreach (var kv in paid)
            {
                var prefab = ObjectDB.instance.GetItemPrefab(kv.Key);
                var drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                // An item missing from ObjectDB is skipped with a warning; the other resources are
                // still refunded.
                if (drop == null) { Jotunn.Logger.LogWarning("Возврат за улучшения: не нашёл предмет " + kv.Key); continue; }
                Drop(drop, kv.Value, spot);
            }
            Jotunn.Logger.LogInfo("Возвращены ресурсы за улучшения верстака (уровень " +
                                  StationLevel.Get(station) + ")");
        }

        private static void Drop(ItemDrop item, int amount, Vector3 position)
        {
            // Max(1) keeps a zero stack size from looping forever. For example, 30 of an item that
            // stacks to 20 drops 20, then 10.
            int max = Mathf.Max(1, item.m_itemData.m_shared.m_maxStackSize);
            while (amount > 0)
            {
                int stack = Mathf.Min(amount, max);
                amount -= stack;
                var created = Object.Instantiate(item.gameObject, position, Quaternion.identity).GetComponent<ItemDrop>();
                created.SetStack(stack);
                ItemDrop.OnCreateNew(created, false);
            }
        }
    }

    // Our workbench repairs a staff once its level is high enough for the staff's level.
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.CanRepair))]
    static class StationLevel_Repair
    {
        static void Postfix(ItemDrop.ItemData item, ref bool __result)
        {
            // Only turns a false into a true; vanilla approvals are never revoked.
            if (__result || item == null || !item.m_shared.m_canBeReparied) return;
            var player = Player.m_localPlayer;
            var station = player != null ? player.GetCurrentCraftingStation() : null;
            if (!StationLevel.IsOurs(station) ||
                !Enchant.TryGetStaff(item, out var type, out int lvl)) return;
            // For example, a staff whose level needs bench 4 can be repaired at level 4 or higher.
            if (StationLevel.Get(station) >= type.RequiredBench(lvl))
                __result = true;
        }
    }

    // Recipes at our workbench need only their own minimum station level.
    [HarmonyPatch(typeof(Recipe), nameof(Recipe.GetRequiredStationLevel))]
    static class StationLevel_Quality
    {
        static void Postfix(Recipe __instance, ref int __result)
        {
            // Max(1) turns a minimum of 0 into 1, the lowest level the station reports.
            if (StationLevel.IsOurs(__instance.m_craftingStation))
                __result = Mathf.Max(1, __instance.m_minStationLevel);
        }
    }
}
