/*
 * Splits a crafting station's recipe list into pages supplied by a CraftTabSource and adds
 * previous and next buttons beside the craft tabs. Install stores the source and patches
 * InventoryGui in four places: Awake builds the buttons, a prefix filters UpdateRecipeList,
 * UpdateRecipe appends the page name to the station title, and Update shows the buttons and reads
 * the paging keys. These patches share static state: the current page, which pages have recipes in
 * the latest list, and the station that list was built for. Page 0 lists every recipe, and each
 * other page shows only its own.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TalveBex
{
    /// <summary>
    /// Supplies the pages: how many there are, their names, which stations use paging, the page of
    /// each recipe and the paging keys.
    /// </summary>
    internal abstract class CraftTabSource
    {
        public abstract int Count { get; }
        public abstract string Name(int page);
        public abstract bool IsActive(CraftingStation station);
        public abstract int PageOf(Recipe recipe);
        public abstract KeyCode NextKey { get; }
        public abstract KeyCode PrevKey { get; }

        /// <summary>
        /// Called each time the list is built for a different station than before, after Current
        /// has been reset to 0.
        /// </summary>
        public virtual void OnStationOpened(CraftingStation station)
        {
        }
    }

    internal static class CraftTabs
    {
        private const float Width = 130f;
        private const float Gap = 8f;
        private static CraftTabSource source;
        private static string buttonPrefix;

        /// <summary>
        /// Index of the page being shown. It resets to 0 on a new station or when the current page
        /// has no recipes.
        /// </summary>
        public static int Current = 0;
        /// <summary>
        /// One flag per page, rebuilt on every recipe list. Page 0 is always set.
        /// </summary>
        private static bool[] present;
        private static int presentCount = 0;
        private static CraftingStation openStation;
        /// <summary>
        /// Holds the last station passed to IsActive and its answer, so the source is asked again
        /// only when the station changes. ResetCache clears both.
        /// </summary>
        private static CraftingStation checkedStation;
        private static bool checkedActive;
        private static GameObject prevButton;
        private static GameObject nextButton;
        private static TMP_Text prevText;
        private static TMP_Text nextText;

        public static void Install(Harmony harmony, CraftTabSource tabSource, string namePrefix)
        {
            source = tabSource;
            buttonPrefix = namePrefix;
            // Install must run before the patched methods are called, because present is sized
            // here from source.Count.
            present = new bool[source.Count];

            Patch(harmony, "Awake", null, "AwakePostfix");
            Patch(harmony, "Update", null, "UpdatePostfix");
            Patch(harmony, "UpdateRecipeList", "RecipeListPrefix", null);
            Patch(harmony, "UpdateRecipe", null, "TitlePostfix");
        }

        private static void Patch(Harmony harmony, string method, string prefix = null, string postfix = null)
        {
            harmony.Patch(AccessTools.Method(typeof(InventoryGui), method),
                prefix: prefix != null ? new HarmonyMethod(typeof(CraftTabs), prefix) : null,
                postfix: postfix != null ? new HarmonyMethod(typeof(CraftTabs), postfix) : null);
        }

        private static CraftingStation ActiveStation()
        {
            Player player = Player.m_localPlayer;
            CraftingStation at = player != null ? player.GetCurrentCraftingStation() : null;
            if (at == null)
                return null;
            if (at != checkedStation)
            {
                checkedStation = at;
                checkedActive = source.IsActive(at);
            }
            return checkedActive ? at : null;
        }

        public static void ResetCache()
        {
            checkedStation = null;
            // Clearing openStation also makes the next recipe list start again at page 0.
            openStation = null;
        }

        public static string CurrentName => source.Name(Current);

        // Листать только вкладки, на которых в этом списке что-то есть.
        private static int Step(int dir)
        {
            // Walks up to Count steps in the given direction, wrapping around, and stops at the
            // first page that has recipes. With 4 pages, recipes on pages 0 and 2, and Current 0,
            // dir 1 visits 1 then 2, and dir -1 visits 3 then 2. If no other page has recipes, the
            // walk ends back at Current.
            int total = source.Count;
            int page = Current;
            for (int i = 0; i < total; i++)
            {
                page = (page + dir + total) % total;
                if (present[page])
                    return page;
            }
            return Current;
        }

        private static void Go(InventoryGui gui, int dir)
        {
            Current = Step(dir);
            // Rebuilds the crafting panel so the recipe list is built again for the new page.
            gui.UpdateCraftingPanel(true);
        }

        private static void RecipeListPrefix(InventoryGui __instance, List<Recipe> recipes)
        {
            if (!__instance.InCraftTab())
                return;
            CraftingStation station = ActiveStation();
            if (station == null)
                return;
            // A station different from the last one opens on page 0.
            if (station != openStation)
            {
                openStation = station;
                Current = 0;
                source.OnStationOpened(station);
            }

            Array.Clear(present, 0, present.Length);
            present[0] = true;
            foreach (Recipe recipe in recipes)
            {
                if (recipe != null)
                    present[Clamp(source.PageOf(recipe))] = true;
            }
            presentCount = 0;
            foreach (bool has in present)
            {
                if (has)
                    presentCount++;
            }
            // A page left empty by the new list falls back to page 0.
            if (!present[Current])
                Current = 0;
            // Filtering happens only on pages other than 0. The list passed in is edited in place
            // before the original method runs.
            if (Current != 0)
                recipes.RemoveAll(r => r == null || Clamp(source.PageOf(r)) != Current);
        }

        /// <summary>
        /// Pages outside 1 to Count-1, including 0, go to the last page: with 4 pages, both 0 and 5
        /// give 3, while 2 stays 2. A recipe is therefore never assigned to the all-recipes page.
        /// </summary>
        private static int Clamp(int page) => page >= 1 && page < source.Count ? page : source.Count - 1;

        private static void TitlePostfix(InventoryGui __instance)
        {
            if (!__instance.InCraftTab() || ActiveStation() == null)
                return;
            // Appends to the title the game has just set, for example "Station — Page". The button
            // labels name the pages that Step would move to.
            __instance.m_craftingStationName.text += " — " + CurrentName;
            if (prevText != null)
                prevText.text = "← " + source.Name(Step(-1));
            if (nextText != null)
                nextText.text = source.Name(Step(1)) + " →";
        }

        private static void UpdatePostfix(InventoryGui __instance)
        {
            bool shown = InventoryGui.IsVisible();
            // Closing the inventory forgets the open station, so reopening even the same station
            // starts at page 0.
            if (!shown)
                openStation = null;
            // The buttons appear only when more than one page holds recipes.
            bool visible = shown && __instance.InCraftTab() && ActiveStation() != null && presentCount > 1;
            Show(prevButton, visible);
            Show(nextButton, visible);
            // Paging keys are ignored while the split dialog is open.
            if (!visible || __instance.m_splitDialog.IsActive)
                return;

            if (ZInput.GetKeyDown(source.NextKey))
                Go(__instance, 1);
            else if (ZInput.GetKeyDown(source.PrevKey))
                Go(__instance, -1);
        }

        private static void AwakePostfix(InventoryGui __instance)
        {
            InventoryGui gui = __instance;
            // Both buttons are children of the upgrade tab and sit to the right of it.
            RectTransform parent = (RectTransform)gui.m_tabUpgrade.transform;
            // Якоря и размеры — на самой кнопке, иначе вилка растягивает её по шапке.
            prevButton = MakeButton(gui, parent, buttonPrefix + "Prev", () => Go(gui, -1));
            PlaceInTabRow(prevButton, Gap);
            nextButton = MakeButton(gui, parent, buttonPrefix + "Next", () => Go(gui, 1));
            // The next button starts at 142, past the previous button's 130 width from offset 8,
            // which leaves 4 units between them.
            PlaceInTabRow(nextButton, 142f);
            prevText = prevButton.GetComponentInChildren<TMP_Text>(true);
            nextText = nextButton.GetComponentInChildren<TMP_Text>(true);
            // Под кнопками свои имена станций могут переноситься на вторую строку.
            TMP_Text label = gui.m_craftingStationName;
            // Auto sizing is turned on only if the label was not already using it. The label then
            // shrinks from its current size down to at most 12.
            if (label != null && !label.enableAutoSizing)
            {
                label.fontSizeMax = label.fontSize;
                label.fontSizeMin = Mathf.Min(12f, label.fontSize);
                label.enableAutoSizing = true;
            }
        }

        private static void PlaceInTabRow(GameObject go, float offset)
        {
            RectTransform rect = (RectTransform)go.transform;
            // Anchored to the parent's right edge and stretched to the parent's height. The
            // left-middle pivot makes the offset the distance from that edge.
            rect.anchorMin = new Vector2(1f, 0f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(0f, 0.5f);
            rect.sizeDelta = new Vector2(Width, 0f);
            rect.anchoredPosition = new Vector2(offset, 0f);
        }

        private static GameObject MakeButton(InventoryGui gui, RectTransform parent, string name, UnityAction onClick)
        {
            GameObject go = UnityEngine.Object.Instantiate(gui.m_tabCraft.gameObject, parent);
            go.name = name;
            // Gamepad hint components and their hint objects are removed from the clone, followed
            // by any component whose type is named Localize.
            foreach (UIGamePad hint in go.GetComponentsInChildren<UIGamePad>(true))
            {
                if (hint.m_hint != null)
                    UnityEngine.Object.DestroyImmediate(hint.m_hint);
                UnityEngine.Object.DestroyImmediate(hint);
            }
            foreach (MonoBehaviour component in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (component.GetType().Name == "Localize")
                    UnityEngine.Object.DestroyImmediate(component);
            }
            TMP_Text text = go.GetComponentInChildren<TMP_Text>(true);
            if (text != null)
            {
                text.fontSizeMax = text.fontSize;
                text.fontSizeMin = 10f;
                text.enableAutoSizing = true;
            }
            go.transform.localScale = Vector3.one;
            Button button = go.GetComponent<Button>();
            // A new click event drops the listeners copied from the craft tab, so only onClick
            // runs.
            button.onClick = new Button.ButtonClickedEvent();
            button.interactable = true;
            button.onClick.AddListener(onClick);
            // Buttons start hidden, and UpdatePostfix shows them.
            go.SetActive(false);
            return go;
        }

        private static void Show(GameObject go, bool visible)
        {
            // Toggles the button only when its state differs.
            if (go != null && go.activeSelf != visible)
                go.SetActive(visible);
        }
    }
}
