/*
 * Draws a staff's level as a Roman numeral over item icons in the inventory grid and the hotbar.
 * Two Harmony postfixes run after each grid or hotbar refresh and pass each slot's quality or
 * amount text to Show. Show keeps one extra text object, named BadgeName, beside that template
 * text. The badge is cloned from the template the first time, reused after that, and hidden for
 * any item that TryGetStaff does not recognise, including empty slots.
 */
using System;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GarlaVan
{
    // Уровень посоха римской цифрой в углу иконки, как у оружия и брони.
    internal static class LevelBadge
    {
        private const string BadgeName = "ValbedexStaffLevel";
        /// <summary>
        /// The index is the level, and index 0 is unused.
        /// </summary>
        private static readonly string[] Roman = { "", "I", "II", "III", "IV", "V", "VI", "VII" };

        /// <summary>
        /// Levels 1 to 7 map to numerals and anything else prints as digits, so 8 gives "8" and 0
        /// gives "0".
        /// </summary>
        public static string RomanOf(int level) => level >= 1 && level < Roman.Length ? Roman[level] : level.ToString();

        public static Color ColorOf(StaffType type)
        {
            // Takes the element's colour, or white when no element matches the type, and moves it
            // a quarter of the way toward white.
            Color c = Elements.All.Find(e => e.Type == type)?.Color ?? Color.white;
            return Color.Lerp(c, Color.white, 0.25f);
        }

        public static void Show(TMP_Text template, ItemDrop.ItemData item, bool corner)
        {
            if (template == null)
                return;
            Transform parent = template.transform.parent;
            // The badge is found by name among the template's siblings, so later refreshes reuse
            // it instead of cloning again.
            Transform existing = parent.Find(BadgeName);

            if (!Enchant.TryGetStaff(item, out StaffType type, out int level))
            {
                if (existing != null)
                    existing.gameObject.SetActive(false);
                return;
            }

            TMP_Text badge = existing != null ? existing.GetComponent<TMP_Text>() : Create(template, corner);
            badge.gameObject.SetActive(true);
            badge.enabled = true;
            badge.text = RomanOf(level);
            badge.color = ColorOf(type);
        }

        private static TMP_Text Create(TMP_Text template, bool corner)
        {
            GameObject go = UnityEngine.Object.Instantiate(template.gameObject, template.transform.parent, false);
            go.name = BadgeName;
            // The clone keeps only its transform, text, canvas renderer and mesh effects. Every
            // other component and all of its children are destroyed.
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is Transform || c is TMP_Text || c is CanvasRenderer || c is BaseMeshEffect)
                    continue;
                UnityEngine.Object.Destroy(c);
            }
            foreach (Transform child in go.transform)
                UnityEngine.Object.Destroy(child.gameObject);

            TMP_Text text = go.GetComponent<TMP_Text>();
            text.raycastTarget = false;
            text.fontStyle |= FontStyles.Bold;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.overflowMode = TextOverflowModes.Overflow;
            text.alignment = TextAlignmentOptions.TopRight;
            // Hotbar badges are pinned to the slot's top-right corner, 3 units in and 1 down, in a
            // 40 by 22 box. Grid badges keep the template's layout.
            if (corner)
            {
                var rect = (RectTransform)go.transform;
                rect.pivot = rect.anchorMax = rect.anchorMin = new Vector2(1f, 1f);
                rect.anchoredPosition = new Vector2(-3f, -1f);
                rect.sizeDelta = new Vector2(40f, 22f);
            }
            return text;
        }
    }

    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui))]
    internal static class LevelBadge_Grid
    {
        private static void Postfix(InventoryGrid __instance)
        {
            if (__instance.m_inventory == null || __instance.m_elements == null)
                return;
            foreach (InventoryElement element in __instance.m_elements)
            {
                Vector2i pos = element.Position;
                LevelBadge.Show(element.m_quality, __instance.m_inventory.GetItemAt(pos.x, pos.y), false);
            }
        }
    }

    [HarmonyPatch(typeof(HotkeyBar), nameof(HotkeyBar.UpdateIcons))]
    internal static class LevelBadge_Hotbar
    {
        private static void Postfix(HotkeyBar __instance)
        {
            if (__instance.m_elements == null)
                return;
            for (int i = 0; i < __instance.m_elements.Count; i++)
            {
                ItemDrop.ItemData item = null;
                if (__instance.m_items != null)
                    item = __instance.m_items.Find(it => it.m_gridPos.x == i && it.m_gridPos.y == 0);
                LevelBadge.Show(__instance.m_elements[i].m_amount, item, true);
            }
        }
    }
}
