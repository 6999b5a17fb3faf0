/*
 * Raises the magic workbench by one level at a time, charging the resources configured for each
 * target level. Cost turns the config text into requirements. CostText shows each requirement in
 * red when the player lacks it, along with the amount held. TryUpgrade checks the level cap,
 * station use and resources, pays, writes the new level to the station's network data and records
 * what was paid. In free-testing mode nothing is charged.
 */
using System.Collections.Generic;
using System.Text;
using Jotunn.Managers;
using TalveBex;

namespace GarlaVan
{
    /// <summary>
    /// Улучшение магического верстака за ресурсы (до 7 уровней).
    /// Цены — в файле конфигурации.
    /// </summary>
    internal static class Upgrade
    {
        /// <summary>Стоимость улучшения до уровня <paramref name="targetLevel"/>; пустой список — бесплатно.</summary>
        public static List<Piece.Requirement> Cost(int targetLevel)
        {
            var list = new List<Piece.Requirement>();
            // Without ObjectDB the items cannot be resolved, so the list stays empty; TryUpgrade
            // detects this case.
            if (Plugin.FreeForTesting || ObjectDB.instance == null)
            {
                return list;
            }
            // Level 1 is the starting level, so only targets 2…MaxLevel have a price.
            if (targetLevel < 2 || targetLevel > StationLevel.MaxLevel)
            {
                return list;
            }

            var reqs = ValbedexUtils.ParseRecipe(ModConfig.UpgradeCost[targetLevel].Value);
            Recipes.AddItems(list, reqs, 1);
            return list;
        }

        public static string CostText(Player player, int targetLevel)
        {
            if (Plugin.FreeForTesting)
            {
                return $"<color=#7CFC7C>{Translations.Get("$garlavan_free")}</color>";
            }
            var sb = new StringBuilder();
            var inventory = player.GetInventory();
            foreach (Piece.Requirement req in Cost(targetLevel))
            {
                string name = req.m_resItem.m_itemData.m_shared.m_name;
                int have = inventory.CountItems(name);
                // Color comes from HasEnough, while the held amount is shown separately as "have".
                string color = Enchant.HasEnough(player, req) ? "white" : "red";
                if (sb.Length > 0)
                {
                    sb.Append('\n');
                }
                sb.Append($"<color={color}>{Translations.Get(name)} {req.m_amount}</color> " +
                          $"({Translations.Get("$garlavan_have")} {have})");
            }
            return sb.ToString();
        }

        /// <summary>Повысить станцию на один уровень, если всё собрано.</summary>
        public static void TryUpgrade(Player player, CraftingStation station)
        {
            int current = StationLevel.Get(station);
            if (current >= StationLevel.MaxLevel)
            {
                return;
            }
            if (!station.CheckUsable(player, true))
            {
                return;
            }

            int target = current + 1;
            // The raw text is read here to tell a deliberately empty price from one that failed to
            // resolve.
            string costText = ModConfig.UpgradeCost[target].Value;
            List<Piece.Requirement> reqs = Cost(target);

            // An empty list while the text still parses to entries means the items were not found,
            // so the upgrade stops instead of going through for free.
            if (!Plugin.FreeForTesting && reqs.Count == 0 && ValbedexUtils.ParseRecipe(costText).Count > 0)
            {
                Jotunn.Logger.LogWarning($"Цена улучшения до {target} не распознана: {costText}");
                return;
            }

            bool paid = false;
            // With the no-cost cheat on, checking and payment are both skipped and paid stays
            // false.
            if (!player.NoCostCheat())
            {
                foreach (Piece.Requirement req in reqs)
                {
                    if (!Enchant.HasEnough(player, req))
                    {
                        player.Message(MessageHud.MessageType.Center,
                            $"{Translations.Get("$garlavan_need")}:\n{CostText(player, target)}");
                        return;
                    }
                }
                // Consumed only after every requirement has passed, so a missing item takes
                // nothing.
                player.ConsumeResources(reqs.ToArray(), 1);
                paid = true;
            }

            ZNetView nview = station.m_nview;
            // Claims ownership of the station's network object before writing the new level to its
            // ZDO.
            nview.ClaimOwnership();
            nview.GetZDO().Set(StationLevel.ZdoKey, target);
            if (paid)
            {
                // Only resources actually taken are recorded against the station.
                StationLevel.AddPaid(station, reqs);
            }
            player.AddKnownStation(station);
            player.Message(MessageHud.MessageType.Center,
                $"{Translations.Get("$garlavan_upgraded")}: {Biomes.NameForLevel(target)}");
            Jotunn.Logger.LogInfo($"Магический верстак улучшен до уровня {target}");
        }
    }
}
