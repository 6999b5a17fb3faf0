// Stand-in for Jotunn.Entities: custom content (items, recipes, pieces, status effects, commands, words) for the managers.
using System.Collections.Generic;
using System.Text.Json;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Entities;

public abstract class ConsoleCommand
{
    public abstract string Name { get; }
    public abstract string Help { get; }
    public virtual bool IsCheat => false;
    public abstract void Run(string[] args);
}

public class CustomItem
{
    public readonly GameObject ItemPrefab;
    public readonly ItemDrop ItemDrop;

    public CustomItem(string name, string basePrefabName)
    {
        ItemPrefab = PrefabManager.Instance.CloneByName(name, basePrefabName);
        ItemDrop = ItemPrefab != null ? ItemPrefab.GetComponent<ItemDrop>() : null;
    }
}

public class CustomRecipe(RecipeConfig config)
{
    public readonly RecipeConfig RecipeConfig = config;
    internal Recipe Recipe; // built by the first ItemManager.RegisterWith that can resolve it
}

public class CustomPiece
{
    public readonly GameObject PiecePrefab;
    public readonly Piece Piece;
    public readonly PieceConfig PieceConfig;
    internal bool Resolved; // the config's requirements became the piece's m_resources

    public CustomPiece(string name, string baseName, PieceConfig config)
    {
        PieceConfig = config;
        PiecePrefab = PrefabManager.Instance.CloneByName(name, baseName);
        Piece = PiecePrefab != null ? PiecePrefab.GetComponent<Piece>() : null;
        if (Piece != null)
        {
            Piece.m_name = config.Name ?? Piece.m_name;
            Piece.m_description = config.Description ?? Piece.m_description;
        }
    }
}

public class CustomStatusEffect
{
    public readonly StatusEffect StatusEffect;

    public CustomStatusEffect(StatusEffect statusEffect, bool fixReference) => StatusEffect = statusEffect;
}

public class CustomLocalization
{
    // content: a flat JSON object of token (without '$') → text.
    public void AddJsonFile(string language, string content) =>
        Localization.instance.AddWords(language, JsonSerializer.Deserialize<Dictionary<string, string>>(content));
}
