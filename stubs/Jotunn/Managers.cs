// Stand-in for Jotunn.Managers: puts the plug-in's prefabs, items, recipes, pieces, commands and words into the game.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers;

public class PrefabManager
{
    public static readonly PrefabManager Instance = new();
    public static event Action OnVanillaPrefabsAvailable;
    private readonly Dictionary<string, GameObject> own = new();
    private Dictionary<string, GameObject> vanilla = new();
    private GameObject container; // inactive: prefabs under it never wake, update or get found

    // Host-facing: hand in the game's prefabs, then raise the event.
    public void SetVanilla(IDictionary<string, GameObject> prefabs) => vanilla = new Dictionary<string, GameObject>(prefabs);

    public static void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

    public GameObject GetPrefab(string name)
    {
        GameObject prefab = null;
        if (name != null && !(own.TryGetValue(name, out prefab) && prefab != null))
            vanilla.TryGetValue(name, out prefab);
        return prefab != null ? prefab : null;
    }

    /// <summary>
    /// Adds no component here; Jotunn's CreateEmptyPrefab adds a ZNetView by default.
    /// </summary>
    public GameObject CreateEmptyPrefab(string name) => Keep(name, new GameObject(name));

    public GameObject CreateClonedPrefab(string name, GameObject original) =>
        Keep(name, UnityEngine.Object.Instantiate(original, Container()));

    public void AddPrefab(GameObject prefab) => own[prefab.name] = prefab;

    internal GameObject CloneByName(string name, string baseName)
    {
        GameObject original = GetPrefab(baseName);
        if (original == null)
            Logger.LogError($"Cannot create {name}: no prefab {baseName}");
        return original != null ? CreateClonedPrefab(name, original) : null;
    }

    private GameObject Keep(string name, GameObject prefab)
    {
        prefab.transform.SetParent(Container(), false);
        prefab.name = name;
        return own[name] = prefab;
    }

    private Transform Container()
    {
        if (container == null)
        {
            container = new GameObject("Jotunn prefabs");
            container.SetActive(false);
        }
        return container.transform;
    }
}

public class ItemManager
{
    public static readonly ItemManager Instance = new();
    public static event Action OnItemsRegistered;
    private readonly List<CustomItem> items = new();
    private readonly List<CustomRecipe> recipes = new();
    private readonly List<CustomStatusEffect> effects = new();

    public void AddItem(CustomItem item) => items.Add(item);
    public void AddRecipe(CustomRecipe recipe) => recipes.Add(recipe);
    public void AddStatusEffect(CustomStatusEffect effect) => effects.Add(effect);

    // Host-facing: call for each new ObjectDB; nothing is added twice.
    public void RegisterWith(ObjectDB db)
    {
        items.ForEach(item => AddOnce(db.m_items, item.ItemPrefab));
        foreach (CustomRecipe recipe in recipes)
            AddOnce(db.m_recipes, recipe.Recipe ??= Build(recipe.RecipeConfig, db));
        effects.ForEach(effect => AddOnce(db.m_StatusEffects, effect.StatusEffect));
        PieceManager.Instance.RegisterPieces(); // before the event, whose handlers may set the pieces' costs
        OnItemsRegistered?.Invoke();
    }

    private static void AddOnce<T>(List<T> list, T value) where T : UnityEngine.Object
    {
        if (value != null && !list.Contains(value))
            list.Add(value);
    }

    private static Recipe Build(RecipeConfig config, ObjectDB db)
    {
        ItemDrop item = FindItem(config.Item, db);
        GameObject station = PrefabManager.Instance.GetPrefab(config.CraftingStation);
        if (item == null || station == null && !string.IsNullOrEmpty(config.CraftingStation))
        {
            Logger.LogWarning($"Recipe {config.Name}: no item {config.Item} or station {config.CraftingStation}");
            return null;
        }
        Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
        recipe.name = config.Name;
        recipe.m_item = item;
        recipe.m_amount = config.Amount;
        recipe.m_enabled = true;
        recipe.m_minStationLevel = config.MinStationLevel;
        recipe.m_craftingStation = station != null ? station.GetComponent<CraftingStation>() : null;
        recipe.m_resources = Resolve(config.Requirements, db, config.Name);
        return recipe;
    }

    // Unknown item names are warned about and left out.
    internal static Piece.Requirement[] Resolve(RequirementConfig[] requirements, ObjectDB db, string owner)
    {
        var result = new List<Piece.Requirement>();
        foreach (RequirementConfig req in requirements)
        {
            ItemDrop drop = FindItem(req.Item, db);
            if (drop == null)
                Logger.LogWarning($"{owner}: no item {req.Item}, requirement skipped");
            else
                result.Add(new Piece.Requirement { m_resItem = drop, m_amount = req.Amount, m_amountPerLevel = req.AmountPerLevel, m_recover = req.Recover });
        }
        return result.ToArray();
    }

    internal static ItemDrop FindItem(string name, ObjectDB db)
    {
        GameObject prefab = db != null && !string.IsNullOrEmpty(name) ? db.GetItemPrefab(name) : null;
        if (prefab == null)
            prefab = PrefabManager.Instance.GetPrefab(name);
        return prefab != null ? prefab.GetComponent<ItemDrop>() : null;
    }
}

public class PieceManager
{
    public static readonly PieceManager Instance = new();
    private readonly List<CustomPiece> pieces = new();

    public void AddPiece(CustomPiece piece) => pieces.Add(piece);

    // Host-facing (RegisterWith runs it too): costs resolved once; each piece put once into its table,
    // "Hammer" meaning the Hammer item's m_buildPieces, other names a prefab with a PieceTable.
    public void RegisterPieces()
    {
        foreach (CustomPiece piece in pieces.Where(p => p.Piece != null))
        {
            if (!piece.Resolved)
                piece.Piece.m_resources = ItemManager.Resolve(piece.PieceConfig.Requirements, ObjectDB.instance, piece.PiecePrefab.name);
            piece.Resolved = true;
            string name = piece.PieceConfig.PieceTable;
            ItemDrop tool = ItemManager.FindItem(name, ObjectDB.instance);
            GameObject prefab = PrefabManager.Instance.GetPrefab(name);
            PieceTable table = tool != null ? tool.m_itemData.m_shared.m_buildPieces : prefab != null ? prefab.GetComponent<PieceTable>() : null;
            if (table == null)
                Logger.LogWarning($"Piece {piece.PiecePrefab.name}: no piece table {name}");
            else if (!table.m_pieces.Contains(piece.PiecePrefab))
                table.m_pieces.Add(piece.PiecePrefab);
        }
    }
}

public class CommandManager
{
    public static readonly CommandManager Instance = new();

    /// <summary>
    /// Registers at once with Console.instance, so the console must already exist; Jotunn's manager
    /// keeps the command and adds it only when the game's terminal starts.
    /// </summary>
    public void AddConsoleCommand(ConsoleCommand cmd) => global::Console.instance.AddCommand(cmd.Name, cmd.Help, cmd.IsCheat, cmd.Run);
}

public class ConfigurationSynchronizationEventArgs : EventArgs
{
}

public class SynchronizationManager
{
    public static readonly SynchronizationManager Instance = new();
    public static event EventHandler<ConfigurationSynchronizationEventArgs> OnConfigurationSynchronized;

    // Host-facing: the server's values keyed "Section/Key"; only admin-only settings take them.
    public void ApplyServerValues(ConfigFile config, IDictionary<string, string> values)
    {
        foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> pair in config)
        {
            bool adminOnly = pair.Value.Description.Tags.OfType<ConfigurationManagerAttributes>().Any(a => a.IsAdminOnly == true);
            if (adminOnly && values.TryGetValue(pair.Key.Section + "/" + pair.Key.Key, out string value))
                pair.Value.SetSerializedValue(value);
        }
        OnConfigurationSynchronized?.Invoke(this, new ConfigurationSynchronizationEventArgs());
    }
}

public class LocalizationManager
{
    public static readonly LocalizationManager Instance = new();
    private readonly CustomLocalization localization = new();

    /// <summary>
    /// Every caller gets the same instance here; Jotunn's GetLocalization returns the localization
    /// of the calling mod.
    /// </summary>
    public CustomLocalization GetLocalization() => localization;
}
