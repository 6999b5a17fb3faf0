/*
 * Serves as the BepInEx entry point. Awake loads the staff types, builds the elements, binds the
 * config, loads translations, applies all Harmony patches and registers the unlock console
 * command. Game content is added once, when vanilla prefabs become available. Config is applied
 * when items are registered and again after any local change or server sync. Those later changes
 * only set a flag, and Update picks it up on the main thread. OnDestroy removes the patches.
 */
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace GarlaVan
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    [SynchronizationMode(AdminOnlyStrictness.Always)]
    internal class Plugin : BaseUnityPlugin
    {
        internal const string PluginGUID = "valbedex.valheim.magic";
        internal const string PluginName = "GarlaVanStaffs";
        internal const string PluginVersion = "1.0.0";

        // Staff types in slot order.
        internal static readonly List<StaffType> StaffTypes = new List<StaffType>();

        internal static readonly bool FreeForTesting = false;

        private Harmony harmony;

        // A config file lands on disk possibly on an arbitrary thread. Apply on the main
        // one - prefab building and material instantiation are Unity calls.
        private bool configDirty;

        private void Awake()
        {
            // The types must be listed before ModConfig.Bind, which creates a config section for
            // each one.
            StaffTypes.AddRange(GarlaVan.StaffTypes.GetTypes());
            Elements.Build(StaffTypes);
            ModConfig.Bind(Config);
            TalveBex.Translations.Load();
            harmony = new Harmony(PluginGUID);
            harmony.PatchAll();

            CommandManager.Instance.AddConsoleCommand(new UnlockCommand());

            PrefabManager.OnVanillaPrefabsAvailable += AddContent;
            ItemManager.OnItemsRegistered += ApplyConfig;
            // Both handlers only raise the flag; the Unity work waits for Update.
            SynchronizationManager.OnConfigurationSynchronized += (sender, args) => configDirty = true;
            Config.SettingChanged += (sender, args) => configDirty = true;

            Jotunn.Logger.LogInfo($"{PluginName} {PluginVersion}: типов посохов {StaffTypes.Count}");
        }

        private void Update()
        {
            if (!configDirty) return;
            // The flag is cleared before applying, so a change made during ApplyConfig triggers
            // another pass next frame.
            configDirty = false;
            ApplyConfig();
        }

        // Runs when items are registered and again on every config change, so everything
        // here must be safe to re-apply.
        private static void ApplyConfig()
        {
            // Before ObjectDB exists there is nothing to patch. The OnItemsRegistered call applies
            // the settings later.
            if (ObjectDB.instance == null) return;
            Recipes.Apply();
            Table.Apply();
            StaffItems.Refresh();
        }

        private void OnDestroy()
        {
            harmony?.UnpatchAll(harmony.Id);
        }

        private void AddContent()
        {
            Table.Add();
            StaffItems.AddAll();
            // Unsubscribing means the workbench and staff items are added only once, even if the
            // event fires again.
            PrefabManager.OnVanillaPrefabsAvailable -= AddContent;
        }
    }
}
