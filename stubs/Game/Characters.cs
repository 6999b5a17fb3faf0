// Stand-in for the game's assembly (Character, Player): plain, no real game code.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour, IDestructible
{
    public string m_name = "";
    public float m_health = 100f;
    public bool m_boss;
    [NonSerialized] public HitData m_lastHit;
    [NonSerialized] private SEMan m_seman;

    public bool IsBoss() => m_boss;

    public SEMan GetSEMan() => m_seman ??= new SEMan(this);

    // Not virtual, so a patch on Character covers players too.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        m_lastHit = hit;
        // Health drops here by the raw total, with no resistances, armour or death; the game's
        // Character applies its damage modifiers first.
        m_health -= hit.GetTotalDamage();
        if (hit.m_statusEffectHash != 0) GetSEMan().AddStatusEffect(hit.m_statusEffectHash, true);
    }
}

/// <summary>
/// Player derives straight from Character in this stub; in the game it derives from Humanoid, which
/// holds the equip methods.
/// </summary>
public class Player : Character
{
    // Set by the host.
    public static Player m_localPlayer;

    public HashSet<string> m_knownRecipes = new HashSet<string>();
    public Dictionary<string, int> m_knownStations = new Dictionary<string, int>();
    public float m_eitr;
    public bool m_noPlacementCost;
    [NonSerialized] private Inventory m_inventory;
    [NonSerialized] private CraftingStation m_currentStation;

    public Inventory GetInventory() => m_inventory ??= new Inventory("Inventory", 8, 4);

    public void AddEitr(float v) => m_eitr += v;

    public bool NoCostCheat() => m_noPlacementCost;

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;

    // Host-facing: the station the player stands at (null when none); using a station makes it known.
    public void SetCraftingStation(CraftingStation station)
    {
        m_currentStation = station;
        if (station != null) AddKnownStation(station);
    }

    public void AddKnownStation(CraftingStation station)
    {
        int level = station.GetLevel();
        if (!m_knownStations.TryGetValue(station.m_name, out int known) || known < level)
            m_knownStations[station.m_name] = level;
    }

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    public bool HaveRequirementItems(Recipe piece, bool discover, int qualityLevel, int amount = 1)
    {
        bool onlyOne = piece.m_requireOnlyOneIngredient;
        bool any = false;
        foreach (Piece.Requirement req in piece.m_resources)
        {
            if (req == null || req.m_resItem == null) continue;
            int need = req.GetAmount(qualityLevel) * amount;
            bool enough = GetInventory().CountItems(req.m_resItem.m_itemData.m_shared.m_name) >= need;
            if (onlyOne && enough) return true;
            if (!onlyOne && !enough) return false;
            any = true;
        }
        return !onlyOne || !any;
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        foreach (Piece.Requirement req in requirements)
        {
            if (req != null && req.m_resItem != null)
                GetInventory().RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, req.GetAmount(qualityLevel) * multiplier);
        }
    }

    public bool IsItemEquiped(ItemDrop.ItemData item) => item != null && item.m_equipped;

    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !GetInventory().ContainsItem(item)) return false;
        item.m_equipped = true;
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item != null) item.m_equipped = false;
    }
}
