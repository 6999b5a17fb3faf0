using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using GarlaVan.Example;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The plug-in's state is static, so the tests run one at a time on one booted game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarlaVan.Tests
{
    /// <summary>
    /// The game booted once per run through the example's host, and what a player does in it.
    /// </summary>
    internal static class Game
    {
        public static readonly List<string> Log = new List<string>();
        private static GameHost host;

        public static GameHost Host
        {
            get
            {
                if (host == null)
                {
                    Jotunn.Logger.OnLog += (level, text) => Log.Add(level + ": " + text);
                    host = GameHost.Boot(Path.Combine(Path.GetTempPath(), "garlavan-tests-" + Guid.NewGuid().ToString("N")));
                }
                return host;
            }
        }

        public static Player Player => Host.Player;
        public static InventoryGui Gui => Host.Gui;
        public static Inventory Inventory => Player.GetInventory();
        public static string LastMessage => MessageHud.instance.LastCenter;

        /// <summary>A clean start: the window closed, nothing carried, the config at its defaults.</summary>
        public static void Reset()
        {
            Gui.Hide();
            Player.SetCraftingStation(null);
            Player.m_localPlayer = Player;
            Inventory.GetAllItems().Clear();
            foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> entry in Host.Plugin.Config)
            {
                entry.Value.BoxedValue = entry.Value.DefaultValue;
            }
            CraftingStation.HostRoof = true;
            CraftingStation.HostFire = false;
            Frames(2);
        }

        public static void Frames(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                Host.Frame();
            }
        }

        public static ItemDrop.ItemData Give(string prefab, int amount = 1) =>
            Inventory.AddItem(ObjectDB.instance.GetItemPrefab(prefab), amount);

        /// <summary>Places our bench, sets its level and opens the inventory at it.</summary>
        public static CraftingStation OpenBench(int level = 1)
        {
            CraftingStation station = UnityEngine.Object.Instantiate(PrefabManager.Instance.GetPrefab("Valbedex_MagicTable"))
                .GetComponent<CraftingStation>();
            station.m_nview.GetZDO().Set(StationLevel.ZdoKey, level);
            Open(station);
            return station;
        }

        public static void Open(CraftingStation station)
        {
            Player.SetCraftingStation(station);
            Gui.Show();
            Frames();
        }

        public static Transform Find(string name) => Find(Gui.transform, name);

        private static Transform Find(Transform root, string name)
        {
            if (root.name == name)
            {
                return root;
            }
            foreach (Transform child in root)
            {
                Transform found = Find(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static string Text(string name) => Find(name).GetComponent<TMPro.TMP_Text>().text;

        public static bool Shown(string name) => Find(name).gameObject.activeInHierarchy;

        /// <summary>A pointer click on the named object, then a frame.</summary>
        public static void Click(string name)
        {
            ExecuteEvents.Execute(Find(name).gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            Frames();
        }

        public static void Hover(string name, bool enter)
        {
            GameObject target = Find(name).gameObject;
            PointerEventData data = new PointerEventData(EventSystem.current);
            if (enter)
            {
                ExecuteEvents.Execute(target, data, ExecuteEvents.pointerEnterHandler);
            }
            else
            {
                ExecuteEvents.Execute(target, data, ExecuteEvents.pointerExitHandler);
            }
        }

        /// <summary>Drags the item out of an inventory and drops it on the bench's slot.</summary>
        public static void PutInSlot(ItemDrop.ItemData item, Inventory from = null)
        {
            Gui.SetupDragItem(item, from ?? Inventory, 1);
            Click("Slot");
        }

        /// <summary>A projectile of the item's attack, fired by the player, hitting the target.</summary>
        public static void Hit(ItemDrop.ItemData weapon, GameObject target)
        {
            Projectile shot = UnityEngine.Object.Instantiate(weapon.m_shared.m_attack.m_attackProjectile).GetComponent<Projectile>();
            shot.Setup(Player, weapon);
            shot.OnHit(target, target.transform.position);
        }

        public static T Target<T>(string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.position = new Vector3(0f, 0f, 100f);
            return go.AddComponent<T>();
        }
    }
}
