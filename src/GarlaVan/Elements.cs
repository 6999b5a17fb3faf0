/*
 * Builds the fixed list of element tabs, each with its button icon, unlock level and background
 * color. Each tab is paired with the StaffType whose Element matches its id. Build also copies the
 * unlock level into that StaffType, so StaffType.Tier gives shifted results only after Build has
 * run.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace GarlaVan
{
    /// <summary>Кнопка вкладки стихии.</summary>
    internal class ElementInfo
    {
        public string Id;
        public string Button;        // иконка кнопки
        public int UnlockLevel;
        public StaffType Type;
        public Color Color;          // фон кнопки

        /// <summary>
        /// For example, Id "Fire" gives "$garlavan_element_fire".
        /// </summary>
        public string NameKey => "$garlavan_element_" + Id.ToLower();
    }

    internal static class Elements
    {
        public static readonly List<ElementInfo> All = new List<ElementInfo>();

        public static void Build(List<StaffType> types)
        {
            // Clearing first keeps repeated Build calls from duplicating tabs.
            All.Clear();
            All.Add(Make("Fire", "fire", 1, new Color(1.00f, 0.45f, 0.12f), types));
            All.Add(Make("Ice", "ice", 4, new Color(0.75f, 0.92f, 1.00f), types));
            All.Add(Make("Water", "water", 1, new Color(0.25f, 0.55f, 1.00f), types));
            All.Add(Make("Poison", "poison", 3, new Color(0.45f, 0.95f, 0.25f), types));
            All.Add(Make("Earth", "earth", 2, new Color(0.85f, 0.65f, 0.35f), types));
            All.Add(Make("Arcane", "arcane", 6, new Color(0.72f, 0.38f, 1.00f), types));
        }

        private static ElementInfo Make(string id, string button, int unlock, Color color, List<StaffType> types)
        {
            // When no type matches, the tab is still added, with a null Type, and nothing else is
            // changed.
            StaffType type = types.Find(t => t.Element == id);
            if (type != null)
            {
                type.UnlockLevel = unlock;
            }
            return new ElementInfo { Id = id, Button = button, UnlockLevel = unlock, Color = color, Type = type };
        }
    }
}
