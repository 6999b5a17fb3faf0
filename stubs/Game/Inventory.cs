// Stand-in for the game's assembly (Inventory, Vector2i): plain, no real game code.
using System;
using System.Collections.Generic;
using UnityEngine;

public struct Vector2i
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}

// A grid of item stacks, each at its own cell.
public class Inventory
{
    private readonly int m_width;
    private readonly int m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public Action m_onChanged;

    public Inventory(string name, int w, int h)
    {
        m_width = w;
        m_height = h;
    }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;

    // Host-facing: new full-durability stacks of up to the max stack size in free cells; the last one, or null when none fit.
    public ItemDrop.ItemData AddItem(GameObject prefab, int amount)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null || amount <= 0) return null;
        ItemDrop.ItemData last = null;
        int max = Mathf.Max(1, drop.m_itemData.m_shared.m_maxStackSize);
        while (amount > 0 && FindFreeSlot(out Vector2i pos))
        {
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = Mathf.Min(amount, max);
            item.m_durability = item.GetMaxDurability();
            item.m_gridPos = pos;
            m_inventory.Add(item);
            amount -= item.m_stack;
            last = item;
        }
        Changed();
        return last;
    }

    public bool AddItem(ItemDrop.ItemData item)
    {
        // Always takes a free cell, even when a stack of the same item still has room; the game's
        // inventory first tops up such stacks before it opens a new cell.
        if (!FindFreeSlot(out Vector2i pos)) return false;
        item.m_gridPos = pos;
        m_inventory.Add(item);
        Changed();
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item)) return false;
        Changed();
        return true;
    }

    public void RemoveItem(string name, int amount)
    {
        foreach (ItemDrop.ItemData item in m_inventory.ToArray())
        {
            if (amount <= 0) break;
            if (item.m_shared.m_name != name) continue;
            int take = Mathf.Min(amount, item.m_stack);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack <= 0) m_inventory.Remove(item);
        }
        Changed();
    }

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        // matchWorldLevel is ignored in this stub, so items of every world level are counted; the
        // game's count also checks the item's world level when the flag is true.
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality)) count += item.m_stack;
        }
        return count;
    }

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    // Items that wear, can be repaired and are below full durability.
    public void GetWornItems(List<ItemDrop.ItemData> worn)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_useDurability && item.m_shared.m_canBeReparied && item.m_durability < item.GetMaxDurability())
                worn.Add(item);
        }
    }

    public void Changed() => m_onChanged?.Invoke();

    // Row by row from the top-left cell.
    private bool FindFreeSlot(out Vector2i pos)
    {
        for (int y = 0; y < m_height; y++)
        {
            for (int x = 0; x < m_width; x++)
            {
                if (GetItemAt(x, y) == null)
                {
                    pos = new Vector2i(x, y);
                    return true;
                }
            }
        }
        pos = default;
        return false;
    }
}
