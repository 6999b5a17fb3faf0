// Stand-in for the game's assembly (Piece, PieceTable, Recipe, CraftingStation, ZNetView, ZDO): plain, no real game code.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;
    public float m_returnResourceHeightOffset = 1f;

    // Returns the recoverable build cost as item drops, split into stacks of at most the item's max stack.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropResources()
    {
        Vector3 spot = transform.position + Vector3.up * m_returnResourceHeightOffset;
        foreach (Requirement req in m_resources)
        {
            if (req == null || req.m_resItem == null || !req.m_recover) continue;
            int max = Mathf.Max(1, req.m_resItem.m_itemData.m_shared.m_maxStackSize);
            for (int left = req.m_amount; left > 0; left -= max)
            {
                ItemDrop drop = Instantiate(req.m_resItem.gameObject, spot, Quaternion.identity).GetComponent<ItemDrop>();
                drop.SetStack(Mathf.Min(left, max));
                ItemDrop.OnCreateNew(drop, false);
            }
        }
    }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;

        // Game rule: quality 1 costs m_amount, each upgrade to quality q costs m_amountPerLevel × (q − 1).
        internal int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : m_amountPerLevel * (qualityLevel - 1);
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public int m_minStationLevel = 1;
    public CraftingStation m_craftingStation;
    public CraftingStation m_repairStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
    public bool m_requireOnlyOneIngredient;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetRequiredStationLevel(int quality) => Mathf.Max(1, m_minStationLevel) + quality - 1;
}

public class CraftingStation : MonoBehaviour
{
    // Host-facing: whether the spot of every station has a roof and a fire nearby.
    public static bool HostRoof = true;
    public static bool HostFire = false;

    public string m_name = "";
    public Sprite m_icon;
    public bool m_craftRequireRoof = true;
    public bool m_craftRequireFire = true;
    public EffectList m_repairItemDoneEffects = new EffectList();
    public ZNetView m_nview;

    private void Awake() => m_nview = GetComponent<ZNetView>();

    // This stand-in has no station extensions, so every station is level 1.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetLevel() => 1;

    public bool CheckUsable(Player player, bool showMessage)
    {
        string missing = m_craftRequireRoof && !HostRoof ? "$msg_missingroof"
            : m_craftRequireFire && !HostFire ? "$msg_needfire" : null;
        if (missing != null && showMessage) player.Message(MessageHud.MessageType.Center, missing);
        return missing == null;
    }
}

public class ZNetView : MonoBehaviour
{
    // Not serialized: each instance gets its own ZDO in Awake.
    [NonSerialized] public ZDO m_zdo;

    private void Awake() => m_zdo = new ZDO();

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    // One player and no server here: this machine always owns what it sees.
    public void ClaimOwnership() { }
}

// The saved values of one networked object, by key.
public class ZDO
{
    private readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();
    private readonly Dictionary<string, string> m_strings = new Dictionary<string, string>();

    public int GetInt(string name, int defaultValue = 0) => m_ints.TryGetValue(name, out int v) ? v : defaultValue;
    public string GetString(string name, string defaultValue = "") => m_strings.TryGetValue(name, out string v) ? v : defaultValue;
    public void Set(string name, int value) => m_ints[name] = value;
    public void Set(string name, string value) => m_strings[name] = value;
}
