/*
 * Registers the blank staff recipe at the workbench through Jotunn, with a one-Wood placeholder
 * cost. Once ObjectDB exists, Apply finds that recipe by its item prefab name and replaces its
 * requirements. A testing flag gives it no requirements at all; otherwise the requirements are the
 * items parsed from the config string. AddItems turns a name-to-amount map into Piece.Requirement
 * entries and skips names that have no ItemDrop prefab.
 */
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace GarlaVan
{
    internal static class Recipes
    {
        private const string Workbench = "piece_workbench";

        /// <summary>Registers the blank staff recipe with a placeholder cost; <see cref="Apply"/> sets the real one.</summary>
        public static void AddBlank()
        {
            RecipeConfig config = new RecipeConfig();
            config.Name = "Recipe_Valbedex_Staff_Blank";
            config.Item = "Valbedex_Staff_Blank";
            config.CraftingStation = Workbench;
            config.MinStationLevel = 1;
            config.AddRequirement("Wood", 1, 0);
            ItemManager.Instance.AddRecipe(new CustomRecipe(config));
        }

        public static void Apply()
        {
            // Before ObjectDB is loaded there is nothing to edit, so the recipe is left unchanged.
            if (ObjectDB.instance == null || ObjectDB.instance.m_recipes == null)
            {
                return;
            }

            Recipe recipe = Find("Valbedex_Staff_Blank");
            if (recipe == null)
            {
                Jotunn.Logger.LogWarning("Не нашёл свой рецепт для Valbedex_Staff_Blank");
                return;
            }

            if (Plugin.FreeForTesting)
            {
                // An empty requirement array makes the blank free to craft.
                recipe.m_resources = new Piece.Requirement[0];
                Jotunn.Logger.LogInfo("Чистый посох — бесплатно (проверка)");
                return;
            }

            List<Piece.Requirement> requirements = new List<Piece.Requirement>();
            // A per-level amount of 0 means upgrading the blank adds no extra cost.
            AddItems(requirements, TalveBex.ValbedexUtils.ParseRecipe(ModConfig.BlankRecipe.Value), 0);
            // If the config is empty or none of its names resolve, the old requirements stay, so
            // the recipe never silently becomes free.
            if (requirements.Count == 0)
            {
                Jotunn.Logger.LogWarning("Пустой рецепт для Valbedex_Staff_Blank — оставляю прежний");
                return;
            }

            recipe.m_resources = requirements.ToArray();
            Jotunn.Logger.LogInfo("Рецепт чистого посоха обновлён");
        }

        /// <summary>
        /// Appends to the list without clearing it, and needs ObjectDB.instance to be non-null.
        /// Unknown names are logged and skipped, and each entry is refunded on deconstruction.
        /// </summary>
        public static void AddItems(List<Piece.Requirement> list, Dictionary<string, int> items, int perLevel = 1)
        {
            foreach (KeyValuePair<string, int> item in items)
            {
                GameObject prefab = ObjectDB.instance.GetItemPrefab(item.Key);
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (drop == null)
                {
                    Jotunn.Logger.LogWarning("Не нашёл ресурс " + item.Key + " — проверь написание в настройках");
                }
                else
                {
                    list.Add(new Piece.Requirement
                    {
                        m_resItem = drop,
                        m_amount = item.Value,
                        m_amountPerLevel = perLevel,
                        m_recover = true
                    });
                }
            }
        }

        /// <summary>
        /// Returns the first recipe whose output prefab name matches exactly, or null. Null entries
        /// and entries with a null item are skipped.
        /// </summary>
        private static Recipe Find(string itemPrefabName)
        {
            foreach (Recipe recipe in ObjectDB.instance.m_recipes)
            {
                if (recipe != null && recipe.m_item != null && recipe.m_item.gameObject.name == itemPrefabName)
                {
                    return recipe;
                }
            }
            return null;
        }
    }
}
