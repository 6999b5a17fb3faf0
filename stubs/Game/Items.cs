// Stand-in for the game's assembly (ObjectDB, ItemDrop and its item data, Attack, EffectList): plain, no real game code.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public static class StringExtensionMethods
{
    // FNV-1a over the chars: the same number on every run and machine.
    public static int GetStableHashCode(this string str)
    {
        // The numbers differ from those of the game's own GetStableHashCode, so a hash made here
        // only matches other hashes made with this stub.
        uint hash = 2166136261;
        foreach (char c in str)
            hash = unchecked((hash ^ c) * 16777619);
        return unchecked((int)hash);
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>
    /// Both lookups scan m_items on every call, so a prefab added after Awake is found at once; the
    /// game reads items from a hash table that it fills only when it updates its registers.
    /// </summary>
    public GameObject GetItemPrefab(string name) => m_items.Find(p => p != null && p.name == name);
    public GameObject GetItemPrefab(int hash) => m_items.Find(p => p != null && p.name.GetStableHashCode() == hash);
    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.Find(se => se != null && se.NameHash() == nameHash);

    public Recipe GetRecipe(ItemDrop.ItemData item) =>
        m_recipes.Find(r => r != null && r.m_item != null && r.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name);
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    private void Awake() => FindDropPrefab(this);

    public void SetStack(int stack) => m_itemData.m_stack = Mathf.Clamp(stack, 1, Mathf.Max(1, m_itemData.m_shared.m_maxStackSize));

    // A new drop in the world learns which prefab it came from.
    public static void OnCreateNew(ItemDrop item, bool fromDrop) => FindDropPrefab(item);

    // By object name, through ObjectDB; the drop then shares the prefab's SharedData, as items of one kind do.
    private static void FindDropPrefab(ItemDrop item)
    {
        if (item.m_itemData.m_dropPrefab != null || ObjectDB.instance == null) return;
        GameObject prefab = ObjectDB.instance.GetItemPrefab(item.gameObject.name.Replace("(Clone)", "").Trim());
        ItemDrop source = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (source == null) return;
        item.m_itemData.m_dropPrefab = prefab;
        item.m_itemData.m_shared = source.m_itemData.m_shared;
    }

    [Serializable]
    public class ItemData
    {
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public float m_durability = 100f;
        public int m_worldLevel;
        public Vector2i m_gridPos;
        public bool m_equipped;
        [NonSerialized] public GameObject m_dropPrefab;
        public SharedData m_shared = new SharedData();
        // Not serialized, as in the game: each copy made by Instantiate starts with its own empty dictionary.
        [NonSerialized] private Dictionary<string, string> customData;

        public Dictionary<string, string> m_customData
        {
            get => customData ??= new Dictionary<string, string>();
            set => customData = value;
        }

        public ItemData Clone()
        {
            ItemData copy = (ItemData)MemberwiseClone();
            copy.customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public float GetMaxDurability() => GetMaxDurability(m_quality);
        public float GetMaxDurability(int quality) => m_shared.m_maxDurability + Mathf.Max(0, quality - 1) * m_shared.m_durabilityPerLevel;

        public Sprite GetIcon()
        {
            Sprite[] icons = m_shared.m_icons;
            return icons == null || icons.Length == 0 ? null : icons[Mathf.Clamp(m_variant, 0, icons.Length - 1)];
        }

        public string GetTooltip(int stackOverride = -1) => GetTooltip(this, m_quality, false, m_worldLevel, stackOverride, true);

        /// <summary>
        /// crafting and details are ignored, and only name, description, stack, quality, durability
        /// and damages are listed; the game's tooltip has more lines, such as weight.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride, bool details)
        {
            SharedData shared = item.m_shared;
            StringBuilder text = new StringBuilder(shared.m_name);
            if (!string.IsNullOrEmpty(shared.m_description)) text.Append('\n').Append(shared.m_description);
            if (shared.m_maxStackSize > 1)
                text.Append("\n$item_stack: ").Append(stackOverride >= 0 ? stackOverride : item.m_stack).Append('/').Append(shared.m_maxStackSize);
            if (shared.m_maxQuality > 1) text.Append("\n$item_quality: ").Append(qualityLevel);
            if (shared.m_useDurability)
                text.Append("\n$item_durability: ").Append(Mathf.CeilToInt(item.m_durability)).Append('/')
                    .Append(Mathf.CeilToInt(item.GetMaxDurability(qualityLevel)));
            foreach ((string type, float value) in shared.m_damages.Parts())
            {
                if (value > 0f) text.Append("\n$inventory_").Append(type).Append(": ").Append(Mathf.RoundToInt(value));
            }
            return Localization.instance.Localize(text.ToString());
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public bool m_useDurability;
            public bool m_canBeReparied = true;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public HitData.DamageTypes m_damages;
            public float m_attackForce;
            public Attack m_attack = new Attack();
            public StatusEffect m_attackStatusEffect;
            public PieceTable m_buildPieces;
        }
    }

}

[Serializable]
public class Attack
{
    public GameObject m_attackProjectile;
    public int m_projectiles = 1;
    public float m_attackEitr;
}

[Serializable]
public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    // One instance of each enabled prefab at the spot.
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1)
    {
        // variant is ignored, every instance is parented whenever baseParent is given and every
        // one is scaled by scale; in the game, each EffectData has its own flags that decide
        // attaching and scaling.
        List<GameObject> created = new List<GameObject>();
        foreach (EffectData effect in m_effectPrefabs ?? new EffectData[0])
        {
            if (effect == null || !effect.m_enabled || effect.m_prefab == null) continue;
            GameObject go = UnityEngine.Object.Instantiate(effect.m_prefab, basePos, baseRot);
            if (baseParent != null) go.transform.SetParent(baseParent, true);
            go.transform.localScale *= scale;
            created.Add(go);
        }
        return created.ToArray();
    }

    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
    }
}
