// Stand-in for the game's vanilla content (prefabs, Wet effect, English words, inventory window, HUD): built in code for the host.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public static class Vanilla
{
    // Prefab name = English name. Shared names are "$item_" + the lower-case prefab name.
    private const string Materials = "Wood=Wood;Resin=Resin;Feathers=Feathers;GreydwarfEye=Greydwarf eye;SurtlingCore=Surtling core;" +
        "Guck=Guck;Iron=Iron;Crystal=Crystal;FreezeGland=Freeze gland;Needle=Needle;BlackMetal=Black metal;Eitr=Refined eitr;" +
        "BlackCore=Black core;FlametalNew=Flametal;CharredBone=Charred bone;Flint=Flint;Coal=Coal;Obsidian=Obsidian;Tar=Tar;" +
        "Sap=Sap;Ooze=Ooze;LinenThread=Linen thread;Bloodbag=Bloodbag;Stone=Stone;Copper=Copper;BlackMarble=Black marble;Grausten=Grausten";

    /// <summary>
    /// Only the few English words the host shows are listed here, while the game's localisation
    /// covers every token; any token missing from this list stays as its raw "$token" text.
    /// </summary>
    private const string Words = "item_stafffireball=Staff of embers;item_hammer=Hammer;piece_workbench=Workbench;se_wet_name=Wet;" +
        "msg_missingroof=Requires a roof;msg_needfire=Requires a fire;hud_crafting=Crafting;item_stack=Stack;item_quality=Quality;" +
        "item_durability=Durability";

    private static readonly Color Orange = new Color(1f, 0.5f, 0.1f);

    public static readonly List<GameObject> Items = new List<GameObject>();
    public static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
    public static readonly List<StatusEffect> StatusEffects = new List<StatusEffect>();
    public static readonly List<Recipe> Recipes = new List<Recipe>();
    private static Transform s_root;

    // Builds the prefabs once, under the inactive object "Vanilla", and returns them by name.
    public static Dictionary<string, GameObject> Build()
    {
        if (s_root != null) return Prefabs;
        Items.Clear();
        Prefabs.Clear();
        StatusEffects.Clear();
        Recipes.Clear();
        GameObject root = new GameObject("Vanilla");
        root.SetActive(false);
        s_root = root.transform;

        Dictionary<string, string> english = new Dictionary<string, string>();
        foreach (string pair in (Materials + ";" + Words).Split(';'))
        {
            string[] kv = pair.Split('=');
            // Every material gets a maximum stack of 50 here, while the game gives items their own
            // limits; metal bars such as Iron stack to 30 there.
            if (char.IsUpper(kv[0][0])) Item(kv[0], 50);
            english[char.IsUpper(kv[0][0]) ? "item_" + kv[0].ToLower() : kv[0]] = kv[1];
        }
        foreach ((string type, float _) in default(HitData.DamageTypes).Parts())
            english["inventory_" + type] = char.ToUpper(type[0]) + type.Substring(1);
        Localization.instance.AddWords("English", english);
        Prefab("vfx_repair");
        Prefab("vfx_craft");

        ItemDrop.ItemData.SharedData hammer = Item("Hammer", 1);
        hammer.m_useDurability = true;
        hammer.m_buildPieces = Prefab("_HammerPieceTable").AddComponent<PieceTable>();
        // The Hammer's piece table holds only the workbench in this stub, unlike the game, where
        // it lists all the building pieces.
        hammer.m_buildPieces.m_pieces.Add(Workbench());

        ItemDrop.ItemData.SharedData staff = Item("StaffFireball", 1);
        staff.m_useDurability = true;
        staff.m_maxDurability = 200f;
        staff.m_damages = new HitData.DamageTypes { m_blunt = 20f, m_fire = 60f };
        staff.m_attackForce = 20f;
        staff.m_attack = new Attack { m_projectiles = 1, m_attackEitr = 30f, m_attackProjectile = Fireball() };

        SE_Stats wet = ScriptableObject.CreateInstance<SE_Stats>();
        wet.name = "Wet";
        wet.m_name = "$se_wet_name";
        wet.m_ttl = 10f;
        StatusEffects.Add(wet);

        Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
        recipe.name = "Recipe_Hammer";
        recipe.m_item = Prefabs["Hammer"].GetComponent<ItemDrop>();
        recipe.m_craftingStation = Prefabs["piece_workbench"].GetComponent<CraftingStation>();
        recipe.m_resources = new[] { Requirement("Wood", 3), Requirement("Stone", 2) };
        Recipes.Add(recipe);
        return Prefabs;
    }

    // The inventory window, closed: Awake (and the patches on it) has run when this returns.
    public static InventoryGui CreateInventoryGui()
    {
        Build();
        GameObject go = new GameObject("InventoryGui", typeof(RectTransform));
        go.SetActive(false);
        go.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        InventoryGui gui = go.AddComponent<InventoryGui>();
        RectTransform root = (RectTransform)Ui.Child("root", go.transform).transform;
        root.anchorMin = Vector2.zero;
        root.anchorMax = Vector2.one;
        root.sizeDelta = Vector2.zero;
        gui.m_inventoryRoot = root;
        gui.m_playerGrid = Ui.Child("PlayerGrid", root).AddComponent<InventoryGrid>();

        RectTransform crafting = (RectTransform)Ui.Child("Crafting", root).transform;
        crafting.sizeDelta = new Vector2(560f, 700f);
        Image background = crafting.gameObject.AddComponent<Image>();
        background.sprite = Icon("crafting_panel");
        background.type = Image.Type.Sliced;
        background.color = new Color(0.25f, 0.2f, 0.15f, 0.9f);
        gui.m_crafting = crafting;
        Ui.Child("RecipeList", crafting);
        Transform description = Ui.Child("Description", crafting).transform;
        gui.m_recipeName = Ui.Text("RecipeName", description, "", 20f);
        gui.m_recipeDecription = Ui.Text("RecipeDescription", description, "", 16f);
        Ui.Child("CraftButton", crafting).AddComponent<Button>();

        Transform tabs = Ui.Child("Tabs", crafting).transform;
        gui.m_tabCraft = Tab(tabs, "Craft");
        gui.m_tabUpgrade = Tab(tabs, "Upgrade");
        gui.m_craftingStationName = Ui.Text("StationName", crafting, "", 24f);
        gui.m_craftingStationIcon = Ui.Child("StationIcon", crafting).AddComponent<Image>();
        gui.m_craftingStationLevelRoot = (RectTransform)Ui.Child("LevelRoot", crafting).transform;
        gui.m_repairPanel = (RectTransform)Ui.Child("RepairPanel", crafting).transform;
        gui.m_repairButton = Ui.Child("RepairButton", gui.m_repairPanel).AddComponent<Button>();
        gui.m_craftItemEffects = Effects(Prefabs["vfx_craft"]);

        root.gameObject.SetActive(false);
        go.SetActive(true);
        return gui;
    }

    // A HUD canvas with the MessageHud and the HotkeyBar (its 8 elements are built in its Awake).
    public static GameObject CreateHud()
    {
        GameObject hud = new GameObject("Hud", typeof(RectTransform));
        hud.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        Ui.Child("MessageHud", hud.transform).AddComponent<MessageHud>();
        Ui.Child("HotKeyBar", hud.transform).AddComponent<HotkeyBar>();
        return hud;
    }

    // A tab button: image, label and a pad hint.
    private static Button Tab(Transform row, string label)
    {
        GameObject go = Ui.Child(label, row);
        ((RectTransform)go.transform).sizeDelta = new Vector2(130f, 40f);
        Button button = go.AddComponent<Button>();
        button.targetGraphic = go.AddComponent<Image>();
        Ui.Text("Text", go.transform, label, 18f);
        go.AddComponent<UIGamePad>().m_hint = Ui.Child("GamepadHint", go.transform);
        return button;
    }

    private static GameObject Workbench()
    {
        GameObject bench = Prefab("piece_workbench");
        Sprite icon = Icon("piece_workbench");
        bench.AddComponent<ZNetView>();
        Piece piece = bench.AddComponent<Piece>();
        piece.m_name = "$piece_workbench";
        piece.m_icon = icon;
        piece.m_resources = new[] { Requirement("Wood", 10) };
        CraftingStation station = bench.AddComponent<CraftingStation>();
        station.m_name = "$piece_workbench";
        station.m_icon = icon;
        station.m_craftRequireRoof = true;
        station.m_craftRequireFire = false;
        station.m_repairItemDoneEffects = Effects(Prefabs["vfx_repair"]);
        bench.AddComponent<WearNTear>();
        return bench;
    }

    // The fireball: particles, trail, light and a textured mesh in orange, exploding into fire and light.
    private static GameObject Fireball()
    {
        GameObject explosion = Prefab("fx_fireball_staff_explosion");
        Particles(explosion.transform, "Particles");
        Glow(explosion.transform, 8f);

        GameObject go = Prefab("staff_fireball_projectile");
        go.AddComponent<Projectile>().m_hitEffects = Effects(explosion);
        ParticleSystem fire = Particles(go.transform, "Fire");
        ParticleSystem.ColorOverLifetimeModule overLifetime = fire.colorOverLifetime;
        overLifetime.enabled = true;
        overLifetime.color = new ParticleSystem.MinMaxGradient(Fade());
        ParticleSystem.CustomDataModule custom = fire.customData;
        custom.enabled = true;
        custom.SetMode(ParticleSystemCustomData.Custom1, ParticleSystemCustomDataMode.Color);
        custom.SetColor(ParticleSystemCustomData.Custom1, new ParticleSystem.MinMaxGradient(Orange));
        Part("Trail", go.transform).AddComponent<TrailRenderer>().colorGradient = Fade();
        Glow(go.transform, 6f);

        Shader shader = Shader.Create("Custom/Fireball", ("_MainTex", ShaderPropertyType.Texture),
            ("_Color", ShaderPropertyType.Color), ("_EmissionColor", ShaderPropertyType.Color));
        Texture2D texture = new Texture2D(4, 4);
        texture.SetPixels(Enumerable.Repeat(Orange, 16).ToArray());
        texture.Apply();
        Material material = new Material(shader) { name = "fireball" };
        material.SetTexture("_MainTex", texture);
        material.SetColor("_Color", Orange);
        material.SetColor("_EmissionColor", Orange * 2f);
        Part("Mesh", go.transform).AddComponent<MeshRenderer>().sharedMaterial = material;
        return go;
    }

    private static ParticleSystem Particles(Transform parent, string name)
    {
        ParticleSystem particles = Part(name, parent).AddComponent<ParticleSystem>();
        ParticleSystem.MainModule main = particles.main;
        main.startColor = new ParticleSystem.MinMaxGradient(Orange);
        return particles;
    }

    private static void Glow(Transform parent, float range)
    {
        Light light = Part("Light", parent).AddComponent<Light>();
        light.color = Orange;
        light.range = range;
    }

    // Orange to red, fading out.
    private static Gradient Fade()
    {
        Gradient gradient = new Gradient();
        gradient.SetKeys(new[] { new GradientColorKey(Orange, 0f), new GradientColorKey(Color.red, 1f) },
            new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
        return gradient;
    }

    private static ItemDrop.ItemData.SharedData Item(string name, int maxStack)
    {
        GameObject go = Prefab(name);
        ItemDrop.ItemData.SharedData shared = go.AddComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = "$item_" + name.ToLower();
        shared.m_maxStackSize = maxStack;
        shared.m_icons = new[] { Icon(name) };
        Items.Add(go);
        return shared;
    }

    private static Piece.Requirement Requirement(string item, int amount) =>
        new Piece.Requirement { m_resItem = Prefabs[item].GetComponent<ItemDrop>(), m_amount = amount };

    private static EffectList Effects(GameObject prefab) =>
        new EffectList { m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = prefab } } };

    private static Sprite Icon(string name)
    {
        // Each icon is a blank 8×8 texture named after its item or piece, not the game's artwork.
        Sprite sprite = Sprite.Create(new Texture2D(8, 8), new Rect(0f, 0f, 8f, 8f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    // A prefab under the inactive root, listed by name.
    private static GameObject Prefab(string name)
    {
        GameObject go = Part(name, s_root);
        Prefabs[name] = go;
        return go;
    }

    // Parented before any component is added, so nothing wakes on a prefab.
    private static GameObject Part(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }
}
