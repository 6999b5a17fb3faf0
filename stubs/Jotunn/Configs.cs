// Stand-in for Jotunn.Configs: how the plug-in describes its recipes and pieces.
using System.Linq;

namespace Jotunn.Configs;

public class RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false)
{
    public string Item = item;
    public int Amount = amount, AmountPerLevel = amountPerLevel;
    public bool Recover = recover;
}

public class RecipeConfig
{
    public string Name, Item, CraftingStation;
    public int MinStationLevel, Amount = 1;
    public RequirementConfig[] Requirements = new RequirementConfig[0];

    public void AddRequirement(string item, int amount, int amountPerLevel = 0) =>
        Requirements = Requirements.Append(new RequirementConfig(item, amount, amountPerLevel)).ToArray();
}

/// <summary>
/// Jotunn's PieceConfig also has fields such as CraftingStation, Icon and Enabled, which this stub
/// lacks.
/// </summary>
public class PieceConfig
{
    public string Name, Description, PieceTable, Category;
    public RequirementConfig[] Requirements = new RequirementConfig[0];

    public void AddRequirement(RequirementConfig requirement) => Requirements = Requirements.Append(requirement).ToArray();
}
