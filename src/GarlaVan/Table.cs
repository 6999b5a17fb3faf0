using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace GarlaVan
{
    /// <summary>The magic workbench: a Hammer piece cloned from the ordinary workbench.</summary>
    internal static class Table
    {
        private const string PrefabName = "Valbedex_MagicTable";
        private const string BasePrefab = "piece_workbench";

        private static GameObject prefab;

        /// <summary>
        /// The m_name of our workbench's CraftingStation. It is fixed when the bench is added, so
        /// benches built before a rename still match until the next start.
        /// </summary>
        public static string StationName { get; private set; }

        /// <summary>Registers the workbench with a placeholder cost; <see cref="Apply"/> sets the real one.</summary>
        public static void Add()
        {
            StationName = string.IsNullOrEmpty(ModConfig.TableName.Value) ? "$garlavan_table" : ModConfig.TableName.Value;
            PieceConfig config = new PieceConfig();
            config.Name = "$garlavan_table";
            config.Description = "$garlavan_table_desc";
            config.PieceTable = "Hammer";
            config.Category = "Crafting";
            // Placeholder cost only; Apply replaces the resources once ObjectDB exists.
            config.AddRequirement(new RequirementConfig("Wood", 1, 0, true));
            CustomPiece piece = new CustomPiece(PrefabName, BasePrefab, config);
            prefab = piece.PiecePrefab;
            prefab.GetComponent<CraftingStation>().m_name = StationName;
            PieceManager.Instance.AddPiece(piece);
        }

        public static void Apply()
        {
            if (prefab == null || ObjectDB.instance == null)
            {
                return;
            }

            List<Piece.Requirement> requirements = new List<Piece.Requirement>();
            Recipes.AddItems(requirements, TalveBex.ValbedexUtils.ParseRecipe(ModConfig.TableRecipe.Value));
            // If every name was unknown or the setting was empty, the previous cost stays rather
            // than becoming free.
            if (requirements.Count == 0)
            {
                Jotunn.Logger.LogWarning("Пустой рецепт магического верстака — оставляю прежний");
            }
            else
            {
                prefab.GetComponent<Piece>().m_resources = requirements.ToArray();
            }

            Rules(prefab.GetComponent<CraftingStation>());
            // Benches already placed keep their own copy of the rules.
            foreach (CraftingStation station in Object.FindObjectsOfType<CraftingStation>())
            {
                if (StationLevel.IsOurs(station))
                {
                    Rules(station);
                }
            }
        }

        private static void Rules(CraftingStation station)
        {
            station.m_craftRequireRoof = ModConfig.RequireRoof.Value;
            station.m_craftRequireFire = ModConfig.RequireFire.Value;
        }
    }
}
