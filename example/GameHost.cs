using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;

namespace GarlaVan.Example
{
    /// <summary>
    /// The host's part, as the game and BepInEx do it: lays out the vanilla content, loads the
    /// plug-in from its assembly, raises Jotunn's events, builds ObjectDB, spawns the local player
    /// and the inventory window, runs frames and hands console lines on.
    /// </summary>
    public class GameHost
    {
        public BaseUnityPlugin Plugin { get; private set; }
        public ObjectDB Db { get; private set; }
        public Player Player { get; private set; }
        public InventoryGui Gui { get; private set; }

        /// <summary>Boots the game with the plug-in; its config file goes into <paramref name="configFolder"/>.</summary>
        public static GameHost Boot(string configFolder)
        {
            GameHost host = new GameHost();
            Directory.CreateDirectory(configFolder);
            Paths.ConfigPath = configFolder;
            Vanilla.Build();
            PrefabManager.Instance.SetVanilla(Vanilla.Prefabs);
            host.Plugin = LoadPlugin(Path.Combine(AppContext.BaseDirectory, "GarlaVan.dll"));
            PrefabManager.RaiseVanillaPrefabsAvailable();

            host.Db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
            host.Db.m_items.AddRange(Vanilla.Items);
            host.Db.m_recipes.AddRange(Vanilla.Recipes);
            host.Db.m_StatusEffects.AddRange(Vanilla.StatusEffects);
            ItemManager.Instance.RegisterWith(host.Db);

            host.Player = new GameObject("Player").AddComponent<Player>();
            Player.m_localPlayer = host.Player;
            Vanilla.CreateHud();
            host.Gui = Vanilla.CreateInventoryGui();
            host.Frame();
            return host;
        }

        /// <summary>As BepInEx does: the first plug-in class of the file, on a manager object.</summary>
        private static BaseUnityPlugin LoadPlugin(string path)
        {
            Type type = Assembly.LoadFrom(path).GetTypes()
                .First(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null);
            return (BaseUnityPlugin)new GameObject("BepInEx_Manager").AddComponent(type);
        }

        public void Frame(float deltaTime = 1f / 60f)
        {
            Engine.RunFrame(deltaTime);
            ZInput.EndFrame();
        }

        /// <summary>A line typed into the game's console, then a frame.</summary>
        public void RunLine(string line)
        {
            global::Console.instance.TryRunCommand(line);
            Frame();
        }
    }
}
