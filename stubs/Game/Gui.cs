// Stand-in for the game's assembly (inventory window, inventory grid, hotkey bar, messages, pad hints): plain, no real game code.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    // Set by the builder (Vanilla.CreateInventoryGui) before the object is activated.
    public RectTransform m_inventoryRoot, m_crafting, m_craftingStationLevelRoot, m_repairPanel;
    public TMP_Text m_craftingStationName, m_recipeDecription, m_recipeName;
    public Image m_craftingStationIcon;
    public Button m_tabCraft, m_tabUpgrade, m_repairButton;
    public SplitDialog m_splitDialog = new SplitDialog();
    public EffectList m_craftItemEffects = new EffectList();
    public InventoryGrid m_playerGrid;
    public bool m_craftTab = true;

    [NonSerialized] public ItemDrop.ItemData m_dragItem;
    [NonSerialized] public Inventory m_dragInventory;
    public List<Recipe> m_availableRecipes = new List<Recipe>();
    private bool m_visible;

    public static bool IsVisible() => instance != null && instance.m_visible;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (!m_visible) return;
        if (ZInput.GetKeyDown(KeyCode.Escape))
        {
            Hide();
            return;
        }
        Player player = Player.m_localPlayer;
        if (player == null) return;
        UpdateRecipe(player, Time.deltaTime);
        if (m_playerGrid != null) m_playerGrid.UpdateGui(player, m_dragItem);
    }

    // Host-facing: opens the window at the local player's current station (or none) and fills the craft list.
    public void Show()
    {
        m_visible = true;
        if (m_inventoryRoot != null) m_inventoryRoot.gameObject.SetActive(true);
        UpdateCraftingPanel();
    }

    // Host-facing.
    public void Hide()
    {
        m_visible = false;
        SetupDragItem(null, null, 1);
        if (m_inventoryRoot != null) m_inventoryRoot.gameObject.SetActive(false);
    }

    public bool InCraftTab() => m_craftTab;

    public void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        // The amount is ignored here; the game's SetupDragItem also keeps it as the amount being
        // dragged.
        m_dragItem = item;
        m_dragInventory = inventory;
    }

    // Enabled recipes made at the current station (by station name), or at no station when there is none.
    public void UpdateCraftingPanel(bool focusView = false)
    {
        // Known recipes and station level play no part here; the game lists only recipes the
        // player knows, or all of them with the no-cost cheat, and only when the required station
        // is at hand at a high enough level.
        Player player = Player.m_localPlayer;
        CraftingStation station = player != null ? player.GetCurrentCraftingStation() : null;
        List<Recipe> recipes = new List<Recipe>();
        if (ObjectDB.instance != null)
        {
            foreach (Recipe recipe in ObjectDB.instance.m_recipes)
            {
                if (recipe == null || !recipe.m_enabled || recipe.m_item == null) continue;
                CraftingStation at = recipe.m_craftingStation;
                if (station == null ? at == null : at != null && at.m_name == station.m_name) recipes.Add(recipe);
            }
        }
        UpdateRecipeList(recipes);
        if (player != null) UpdateRecipe(player, 0f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipeList(List<Recipe> recipes)
    {
        m_availableRecipes.Clear();
        m_availableRecipes.AddRange(recipes);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipe(Player player, float dt)
    {
        // Only the station name is filled in here; the game's UpdateRecipe also shows the selected
        // recipe, its requirements and the craft button.
        CraftingStation station = player.GetCurrentCraftingStation();
        if (m_craftingStationName != null)
            m_craftingStationName.text = Localization.instance.Localize(station != null ? station.m_name : "$hud_crafting");
    }

    // Repairable, at a station, and the item's recipe is crafted or repaired at a station of that name.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanRepair(ItemDrop.ItemData item)
    {
        Player player = Player.m_localPlayer;
        CraftingStation station = player != null ? player.GetCurrentCraftingStation() : null;
        if (item == null || !item.m_shared.m_canBeReparied || station == null || ObjectDB.instance == null)
            return false;
        Recipe recipe = ObjectDB.instance.GetRecipe(item);
        if (recipe == null) return false;
        return (recipe.m_craftingStation != null && recipe.m_craftingStation.m_name == station.m_name) ||
               (recipe.m_repairStation != null && recipe.m_repairStation.m_name == station.m_name);
    }
}

public class InventoryElement
{
    public TMP_Text m_quality;
    public Vector2i Position { get; set; }
}

public class InventoryGrid : MonoBehaviour
{
    public Inventory m_inventory;
    [NonSerialized] public List<InventoryElement> m_elements = new List<InventoryElement>();

    // Builds one element per cell the first time, then shows each cell's quality.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        if (m_inventory == null && player != null) m_inventory = player.GetInventory();
        if (m_inventory == null) return;
        if (m_elements == null || m_elements.Count == 0)
        {
            m_elements = new List<InventoryElement>();
            for (int y = 0; y < m_inventory.GetHeight(); y++)
            {
                for (int x = 0; x < m_inventory.GetWidth(); x++)
                {
                    Transform cell = Ui.Child("Element (" + x + "," + y + ")", transform).transform;
                    m_elements.Add(new InventoryElement { Position = new Vector2i(x, y), m_quality = Ui.Text("quality", cell) });
                }
            }
        }
        foreach (InventoryElement element in m_elements)
        {
            ItemDrop.ItemData item = m_inventory.GetItemAt(element.Position.x, element.Position.y);
            element.m_quality.text = item != null && item.m_shared.m_maxQuality > 1 ? item.m_quality.ToString() : "";
        }
    }
}

public class HotkeyBar : MonoBehaviour
{
    public List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();
    [NonSerialized] public List<ElementData> m_elements = new List<ElementData>();

    public class ElementData
    {
        public GameObject m_go;
        public TMP_Text m_amount;
    }

    private void Awake()
    {
        m_elements = new List<ElementData>();
        for (int i = 0; i < 8; i++)
        {
            GameObject go = Ui.Child("Element" + i, transform);
            m_elements.Add(new ElementData { m_go = go, m_amount = Ui.Text("amount", go.transform) });
        }
    }

    private void Update()
    {
        if (Player.m_localPlayer != null) UpdateIcons(Player.m_localPlayer);
    }

    // The bar shows the top inventory row: slot i holds the item at (i, 0).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateIcons(Player player)
    {
        m_items.Clear();
        if (player != null)
            m_items.AddRange(player.GetInventory().GetAllItems().FindAll(item => item.m_gridPos.y == 0));
        for (int i = 0; i < m_elements.Count; i++)
        {
            ItemDrop.ItemData item = m_items.Find(it => it.m_gridPos.x == i);
            m_elements[i].m_amount.text = item != null && item.m_shared.m_maxStackSize > 1 ? item.m_stack.ToString() : "";
        }
    }
}

public class MessageHud : MonoBehaviour
{
    public static MessageHud instance;

    public enum MessageType { TopLeft = 1, Center = 2 }

    // Every message shown, localized, oldest first.
    public List<string> m_shown = new List<string>();
    public string LastCenter { get; private set; }

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        // Every message is recorded at once here; the game queues top-left messages and shows them
        // one after another.
        string shown = Localization.instance.Localize(text) + (amount > 1 ? " x" + amount : "");
        m_shown.Add(shown);
        if (type == MessageType.Center) LastCenter = shown;
    }
}

public class UIGamePad : MonoBehaviour
{
    public GameObject m_hint;
}

public class SplitDialog
{
    public bool IsActive { get; set; }
}

// UI building helpers shared by the game's panels and the Vanilla builder.
internal static class Ui
{
    public static GameObject Child(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    public static TMP_Text Text(string name, Transform parent, string text = "", float size = 16f)
    {
        TMP_Text label = Child(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        label.fontSize = size;
        return label;
    }
}
