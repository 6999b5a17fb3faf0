/*
 * Builds and runs a custom board that replaces the vanilla crafting panel while the player stands
 * at a station that StationLevel.IsOurs accepts. Create builds the whole UI tree once. It lays out
 * a header, the board image, an item slot, one button per Elements.All entry, and repair and
 * bench-upgrade buttons, placing each piece by fractional anchors from Areas, and leaves it
 * inactive. Tick counts a timer down by Time.deltaTime, so it is meant to run every frame. It
 * shows or hides the panel, hides vanilla pieces while shown and restores them on close, animates
 * pulsing frames, and calls Refresh every 0.25 s. Refresh derives each button's gray overlay,
 * interactability and label from slotItem and the bench level. Clicks go to MagicConfirm, the
 * repair loop or Upgrade, and all state is static and shared by these paths.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using Jotunn.Utils;
using TalveBex;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ItemData = ItemDrop.ItemData;

namespace GarlaVan
{
    // Панель магического верстака: макет от руки, всё в долях фона.
    internal static class MagicPanel
    {
        /// <summary>
        /// The board's AspectRatioFitter runs in FitInParent mode with this ratio, so the art is
        /// letterboxed inside BoardArea without stretching. Every Areas rect is a fraction of that
        /// fitted board, so the hit areas stay on the painted buttons at any window size.
        /// </summary>
        private const float BoardAspect = 1.8045113f; // ширина / высота фонового арта

        /// <summary>
        /// Holds the UI pieces built for one element. Refresh writes Pulse, and Tick reads it to
        /// decide which Frame alphas to animate.
        /// </summary>
        private class ElementButton
        {
            public ElementInfo Info;
            public GameObject Gray;
            public Image Frame;
            public TMP_Text Label;
            public Button Button;
            public UISparks Sparks;
            public bool Pulse;
        }

        private const float HeaderHeight = 0.12f;
        /// <summary>
        /// Root uses WidthControlsHeight with this ratio, so its height follows the width of the
        /// crafting panel. For example, a width of 600 gives a height of about 404.5.
        /// </summary>
        private const float PanelAspect = 1.4833127f;

        /// <summary>
        /// Normalized board rectangles built as MinMaxRect(xMin, yMin, xMax, yMax), with the origin
        /// at the bottom-left as Unity anchors use. The keys must match ElementInfo.Button values
        /// plus "anvil", "up", "slot" and "slotName". CreateButtonArea and Place index this table
        /// directly, so a missing key throws KeyNotFoundException during Create.
        /// </summary>
        private static readonly Dictionary<string, Rect> Areas = new Dictionary<string, Rect>
        {
            { "fire",   Rect.MinMaxRect(0.3358f, 0.7263f, 0.6158f, 0.8947f) },
            { "ice",    Rect.MinMaxRect(0.6475f, 0.7263f, 0.9408f, 0.8947f) },
            { "water",  Rect.MinMaxRect(0.3358f, 0.5188f, 0.6158f, 0.6947f) },
            { "poison", Rect.MinMaxRect(0.6475f, 0.5188f, 0.9408f, 0.6947f) },
            { "earth",  Rect.MinMaxRect(0.3358f, 0.3113f, 0.6158f, 0.4887f) },
            { "arcane", Rect.MinMaxRect(0.6467f, 0.3113f, 0.9408f, 0.4887f) },
            { "anvil",  Rect.MinMaxRect(0.1842f, 0.0782f, 0.4867f, 0.2331f) },
            { "up",     Rect.MinMaxRect(0.5133f, 0.0782f, 0.8192f, 0.2331f) },
            // Прямоугольная ячейка под квадратную иконку: доска шире квадрата.
            { "slot",     Rect.MinMaxRect(0.0822f, 0.40f, 0.2775f, 0.7524f) },
            { "slotName", Rect.MinMaxRect(0.04f, 0.275f, 0.32f, 0.38f) },
        };

        // Тепло костра: золото с лёгким тёплым наклоном.
        public static readonly Color GoldGlow = new Color(1f, 0.78f, 0.35f);

        /// <summary>
        /// The fraction of root height where the board area ends. The top part (about 17.8%) is the
        /// header, and the title and hint share it.
        /// </summary>
        private const float BoardTop = 0.8220025f;
        /// <summary>
        /// Each glow extends past its button by these fractions of the button's own size on every
        /// side. With anchors at -0.045 and 1.045, the glow is about 9.1% wider and 26.7% taller
        /// than the hit area.
        /// </summary>
        private const float GlowPadX = 0.045454547f;
        private const float GlowPadY = 0.13333334f;
        /// <summary>
        /// Filled in Create in Elements.All order. Refresh rebuilds each entry's state from
        /// scratch, and Tick only animates entries whose Pulse is set.
        /// </summary>
        private static readonly List<ElementButton> elements = new List<ElementButton>();
        /// <summary>
        /// Only objects this class switched from active to inactive; RestoreHidden turns them back
        /// on and empties the list.
        /// </summary>
        private static readonly List<GameObject> hidden = new List<GameObject>();

        private static GameObject root;
        private static TMP_Text title;
        private static TMP_Text hint;
        private static TMP_Text slotName;
        private static Image slotIcon;
        private static GameObject anvilGray;
        private static GameObject upGray;
        /// <summary>
        /// A reference to an item that stays in the player's inventory. Tick drops it once the
        /// inventory no longer contains it, and closing the panel clears it.
        /// </summary>
        private static ItemData slotItem;
        /// <summary>
        /// Seconds until the next Refresh. Refresh sets it to 0.25, and opening the panel zeroes it
        /// so the first shown frame refreshes.
        /// </summary>
        private static float refreshTimer;
        private static Image craftingBg;
        /// <summary>
        /// True only when HideVanilla itself disabled craftingBg, so RestoreHidden never enables a
        /// background that was already off.
        /// </summary>
        private static bool craftingBgHidden;

        public static void SetSlot(ItemData item)
        {
            // Refreshes immediately instead of waiting for the timer; Refresh also restarts the
            // 0.25 s countdown.
            slotItem = item;
            Refresh();
        }

        public static void Create(InventoryGui gui)
        {
            // Create is a no-op while root exists. When the board sprite is missing, it returns
            // with root still null, so Tick does nothing and a later call can try again.
            if (root != null)
            {
                return;
            }
            elements.Clear();
            hidden.Clear();
            slotItem = null;
            craftingBgHidden = false;

            Sprite board = Icons.Get("MagicBench/board");
            if (board == null)
            {
                Jotunn.Logger.LogError("Окно верстака: нет картинки MagicBench/board");
                return;
            }

            // Cached so the header can copy its sprite and HideVanilla can disable it while the
            // board covers the panel.
            RectTransform craftingPanel = gui.m_crafting;
            craftingBg = craftingPanel.GetComponent<Image>();

            // Своя панель поверх ванильной, родитель — m_crafting.
            root = new GameObject("GarlaVanPanel", typeof(RectTransform));
            RectTransform rt = (RectTransform)root.transform;
            rt.SetParent(craftingPanel, false);
            // The panel is pinned to the top edge and stretched across the width with a top pivot.
            // The AspectRatioFitter then supplies the height downward from the top.
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            AspectRatioFitter fit = root.AddComponent<AspectRatioFitter>();
            fit.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
            fit.aspectRatio = PanelAspect;
            rt.SetAsLastSibling(); // сверху ванильного CraftMenu / UpgradeMenu

            // Шапка над доской: фон ванильной панели, без прозрачности.
            RectTransform header = NewRect("Header", rt);
            Place(header, Rect.MinMaxRect(0f, BoardTop, 1f, 1f));
            Image headerImage = header.gameObject.AddComponent<Image>();
            // The header copies the vanilla background's sprite, slicing and tint but forces alpha
            // to 1. When the vanilla image has no sprite, a solid dark brown is used instead.
            if (craftingBg != null && craftingBg.sprite != null)
            {
                headerImage.sprite = craftingBg.sprite;
                headerImage.type = craftingBg.type;
                headerImage.pixelsPerUnitMultiplier = craftingBg.pixelsPerUnitMultiplier;
                headerImage.color = new Color(craftingBg.color.r, craftingBg.color.g, craftingBg.color.b, 1f);
            }
            else
            {
                headerImage.color = new Color(0.13f, 0.1f, 0.07f, 1f);
            }

            // Cloning vanilla texts keeps the game's font and style. CloneText strips layout and
            // localization, so the anchors set by Place decide their size.
            title = CloneText(gui.m_craftingStationName, rt, "Title");
            // The title fills the upper part of the header, from about 0.897 to 0.995 of the root
            // height. The hint below it runs from BoardTop up to the title's lower edge.
            Place(title.transform, Rect.MinMaxRect(0.03f, 0.8967614f, 0.97f, 0.995f));
            title.alignment = TextAlignmentOptions.Center;
            AutoSize(title, 12f);

            hint = CloneText(gui.m_recipeDecription, rt, "Hint");
            Place(hint.transform, Rect.MinMaxRect(0.04f, 0.82912236f, 0.96f, 0.8967614f));
            hint.alignment = TextAlignmentOptions.Center;
            AutoSize(hint, 9f);

            // Доска под шапкой: вписана в свою область с пропорциями картинки.
            RectTransform boardArea = NewRect("BoardArea", rt);
            Place(boardArea, Rect.MinMaxRect(0f, 0f, 1f, BoardTop));

            RectTransform boardRt = NewRect("Board", boardArea);
            Image boardImage = boardRt.gameObject.AddComponent<Image>();
            boardImage.sprite = board;
            boardImage.raycastTarget = true; // клики по резьбе верстака не проваливаются в инвентарь
            AspectRatioFitter boardFit = boardRt.gameObject.AddComponent<AspectRatioFitter>();
            boardFit.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
            boardFit.aspectRatio = BoardAspect;

            // Ячейка предмета.
            CreateSlot(gui, boardRt);
            // The slot caption is a child of the board, not the cell, so it sits in its own Areas
            // rectangle under the icon.
            slotName = CloneText(gui.m_recipeDecription, boardRt, "SlotName");
            Place(slotName.transform, Areas["slotName"]);
            slotName.alignment = TextAlignmentOptions.Center;
            AutoSize(slotName, 8f);

            // Each ElementInfo needs an Areas rect under its Button key and a
            // "MagicBench/gray_<Button>" sprite, because CreateElement looks up both.
            foreach (ElementInfo element in Elements.All)
            {
                elements.Add(CreateElement(gui, boardRt, element));
            }
            // Passing glow as null gives the tool buttons the GoldGlow tint and the weaker hover
            // alphas.
            RectTransform anvil = CreateButtonArea(boardRt, "anvil", Areas, OnRepair, null, strong: false);
            // Refresh reaches this button's Button through anvilGray.transform.parent, so the gray
            // overlay must stay a direct child of the button area.
            anvilGray = CreateGray(anvil, "MagicBench/gray_anvil");
            Tip(anvil, RepairTip);

            RectTransform up = CreateButtonArea(boardRt, "up", Areas, OnUpgradeBench, null, strong: false);
            upGray = CreateGray(up, "MagicBench/gray_up");
            Tip(up, BenchTip);

            RectTransform inventoryRoot = (RectTransform)gui.m_inventoryRoot;
            MagicConfirm.Create(gui, inventoryRoot);
            MagicTooltip.Create(inventoryRoot, gui.m_recipeDecription);

            // The panel starts hidden; only Tick activates it, once the player is at a matching
            // station.
            root.SetActive(false);
            Jotunn.Logger.LogInfo("Окно магического верстака создано");
        }

        /// <summary>
        /// The slot is a fully transparent Image with a Button and no transition: it catches clicks
        /// but draws nothing. The icon is inset 18% on each side and ignores raycasts, so clicks on
        /// the icon still reach the cell. The tooltip title is the item's translated name, or empty
        /// while the slot is empty.
        /// </summary>
        private static void CreateSlot(InventoryGui gui, RectTransform board)
        {
            // Прозрачная кнопка на ячейке, внутри — иконка предмета.
            RectTransform cell = NewRect("Slot", board);
            Place(cell, Areas["slot"]);
            Image hit = cell.gameObject.AddComponent<Image>();
            hit.color = new Color(1f, 1f, 1f, 0f);
            Button button = cell.gameObject.AddComponent<Button>();
            button.transition = Selectable.Transition.None;
            button.onClick.AddListener(() => OnSlotClick(gui));

            RectTransform iconRt = NewRect("Icon", cell);
            Place(iconRt, Rect.MinMaxRect(0.18f, 0.18f, 0.82f, 0.82f));
            slotIcon = iconRt.gameObject.AddComponent<Image>();
            slotIcon.preserveAspect = true;
            slotIcon.raycastTarget = false;
            Tip(cell, () => (
                slotItem != null ? Translations.Get(slotItem.m_shared.m_name) : "",
                Translations.Get("$garlavan_slot_hint")
            ));
        }

        /// <summary>
        /// Element buttons use their own element color for both the hover glow and the sparks, with
        /// strong hover alphas. The selection frame and the gray overlay start inactive, and
        /// Refresh turns them on as the slot and bench state require.
        /// </summary>
        private static ElementButton CreateElement(InventoryGui gui, RectTransform board, ElementInfo element)
        {
            ElementButton e = new ElementButton { Info = element };
            RectTransform rt = CreateButtonArea(board, element.Button, Areas, () => OnElementClick(element), element.Color,
                                                strong: true);
            e.Button = rt.GetComponent<Button>();
            e.Sparks = rt.gameObject.AddComponent<UISparks>();
            e.Sparks.Color = element.Color;
            e.Gray = CreateGray(rt, "MagicBench/gray_" + element.Button);

            // Золотая рамка-свечение: подсвечивает кнопку подходящего посоха.
            RectTransform framebgRt = NewRect("Selected", rt);
            Stretch(framebgRt);
            e.Frame = framebgRt.gameObject.AddComponent<Image>();
            e.Frame.sprite = Icons.Get("MagicBench/frame_selected");
            e.Frame.raycastTarget = false;
            framebgRt.gameObject.SetActive(false);

            // Подпись нижней полосы пергамента.
            e.Label = CloneText(gui.m_recipeDecription, rt, "Label");
            // The label takes the lower band of the button, from 4% to 36% of its height. It does
            // not wrap, so the text shrinks through auto-size (down to 7) instead of breaking into
            // two lines.
            Place(e.Label.transform, Rect.MinMaxRect(0.05f, 0.04f, 0.95f, 0.36f));
            e.Label.alignment = TextAlignmentOptions.Center;
            e.Label.textWrappingMode = TextWrappingModes.NoWrap;
            AutoSize(e.Label, 7f);

            // Карточка на всю область кнопки, а не только на полосу с подписью.
            Tip(rt, () => ElementTip(element));
            return e;
        }

        // Показываем панель только у своей станции: прячем и восстанавливаем
        // ванильные куски окна, подсвечиваем доступные кнопки.
        public static void Tick(InventoryGui gui)
        {
            if (root == null)
            {
                return;
            }
            Player player = Player.m_localPlayer;
            CraftingStation station = player != null ? player.GetCurrentCraftingStation() : null;
            // The panel shows only while the inventory GUI is visible and the current station is
            // recognized as this mod's station.
            bool show = InventoryGui.IsVisible() && StationLevel.IsOurs(station);

            if (!show)
            {
                // Closing work runs once, on the frame the panel goes from shown to hidden. It
                // closes the confirm dialog and tooltip, restores vanilla pieces and empties the
                // slot.
                if (root.activeSelf)
                {
                    MagicConfirm.Close();
                    MagicTooltip.Hide(null);
                    root.SetActive(false);
                    RestoreHidden();
                    slotItem = null;
                }
                return;
            }
            if (!root.activeSelf)
            {
                root.SetActive(true);
                refreshTimer = 0f;
            }
            // This runs on every shown frame. Hide skips objects that are already inactive, so
            // repeated calls only catch vanilla pieces that have become active again.
            HideVanilla(gui);
            if (slotItem != null && !player.GetInventory().ContainsItem(slotItem))
            {
                SetSlot(null); // предмет пропал из инвентаря
            }

            // Кнопки, на которые прямо сейчас можно поднести посох, мягко дышат.
            float pulse = 0.55f + 0.45f * Mathf.Sin(Time.unscaledTime * 4f);
            foreach (ElementButton e in elements)
            {
                if (e.Pulse)
                {
                    // Only pulsing frames are written here. Refresh resets non-pulsing frames to
                    // opaque white so they do not freeze at a mid-pulse alpha.
                    e.Frame.color = new Color(1f, 1f, 1f, pulse);
                }
            }
            MagicTooltip.Refresh();

            refreshTimer -= Time.deltaTime;
            // The full state rebuild, including the inventory scan for repairs, runs at most about
            // four times per second and not every frame.
            if (refreshTimer <= 0f)
            {
                Refresh();
                MagicConfirm.Refresh();
            }
        }

        private static void HideVanilla(InventoryGui gui)
        {
            // Every child of m_crafting except root is hidden, so root is the only visible content
            // of the vanilla panel.
            foreach (Transform child in gui.m_crafting)
            {
                if (child.gameObject != root)
                {
                    Hide(child.gameObject);
                }
            }
            Hide(gui.m_tabCraft.gameObject);
            Hide(gui.m_tabUpgrade.gameObject);
            Hide(gui.m_craftingStationName.gameObject);
            Hide(gui.m_craftingStationIcon.gameObject);
            Hide(gui.m_craftingStationLevelRoot.gameObject);
            // When the repair panel field is null, only the repair button is hidden.
            if (gui.m_repairPanel != null)
            {
                Hide(gui.m_repairPanel.gameObject);
            }
            else
            {
                Hide(gui.m_repairButton.gameObject);
            }
            if (craftingBg != null && craftingBg.enabled)
            {
                craftingBg.enabled = false; // своя плита подложена под рамку
                craftingBgHidden = true;
            }
        }

        private static void Hide(GameObject go)
        {
            // Уже спрятанное мы больше "своим" не считаем — иначе при закрытии
            // окна "восстановить" включит то, что было выключено до нас.
            if (go == null || !go.activeSelf)
            {
                return;
            }
            go.SetActive(false);
            // The Contains check keeps an object that is hidden, shown again by other code, and
            // hidden once more from being listed twice.
            if (!hidden.Contains(go))
            {
                hidden.Add(go);
            }
        }

        private static void RestoreHidden()
        {
            foreach (GameObject go in hidden)
            {
                // Unity's null check skips objects destroyed while they were hidden.
                if (go != null)
                {
                    go.SetActive(true);
                }
            }
            hidden.Clear();
            if (craftingBgHidden && craftingBg != null)
            {
                craftingBg.enabled = true;
            }
            // Reset even when no restore was needed, so the next HideVanilla records its own
            // change afresh.
            craftingBgHidden = false;
        }

        // --- состояние ---

        // Посох какого уровня этого направления стал бы из текущего предмета.
        private static bool StepFor(ElementInfo element, out StaffType type, out int level)
        {
            type = element.Type;
            level = 0;
            if (slotItem == null || type == null)
            {
                return false;
            }
            if (Enchant.IsBlank(slotItem))
            {
                level = 1;
                return true;
            }
            StaffType current;
            int currentLevel;
            if (Enchant.TryGetStaff(slotItem, out current, out currentLevel) &&
                current == type && currentLevel < StaffType.MaxLevel)
            {
                level = currentLevel + 1;
                return true;
            }
            return false;
        }

        private static void Refresh()
        {
            // The timer is reset before the guard, so even a refresh that returns early waits
            // another 0.25 s before the next try.
            refreshTimer = 0.25f;
            Player player = Player.m_localPlayer;
            CraftingStation station = player != null ? player.GetCurrentCraftingStation() : null;
            if (root == null || player == null || !StationLevel.IsOurs(station))
            {
                return;
            }
            int benchLevel = StationLevel.Get(station);

            // Example title: "<station> — <lvl> 3 (<biome>)". The biome name comes from the bench
            // level.
            title.text = Translations.Get(Table.StationName) + " — " + Translations.Get("$garlavan_lvl") + " " + benchLevel +
                        " (" + Biomes.NameForLevel(benchLevel) + ")";

            // With an empty slot the sprite is null and the Image is disabled, so no white square
            // is drawn.
            slotIcon.sprite = slotItem?.GetIcon();
            slotIcon.enabled = slotItem != null;
            slotName.text = slotItem != null
                ? Translations.Get(slotItem.m_shared.m_name)
                : Translations.Get("$garlavan_slot_empty");

            // The blank flag and the staff type and level are worked out once for the slot item
            // and shared by every element and the hint below.
            bool blank = Enchant.IsBlank(slotItem);
            StaffType slotType;
            int slotLevel;
            Enchant.TryGetStaff(slotItem, out slotType, out slotLevel);

            foreach (ElementButton e in elements)
            {
                ElementInfo info = e.Info;
                // Elements without a StaffType are placeholders and are always locked. Typed
                // elements unlock once the bench reaches UnlockLevel.
                bool locked = info.Type == null || benchLevel < info.UnlockLevel;
                bool otherStaff = slotType != null && slotType != info.Type; // посох другого направления
                StaffType step;
                int stepLevel;
                bool canStep = StepFor(info, out step, out stepLevel) && !locked;
                // The step can exist but still need a higher bench. For example, bench 2 with
                // RequiredBench(stepLevel) of 3 gives canStep true and benchOk false, and the
                // label shows the red "need bench 3".
                bool benchOk = canStep && benchLevel >= step.RequiredBench(stepLevel);

                // An empty slot or a blank item leaves every unlocked element active. A staff in
                // the slot grays out and disables all other elements, so only its own line stays
                // clickable.
                e.Gray.SetActive(locked || otherStaff);
                e.Button.interactable = !locked && !otherStaff;
                e.Sparks.Allowed = !locked && !otherStaff;

                // Pulsing is only for upgrading a staff that is already in the slot. A blank item
                // shows plain enchant labels without the breathing frame.
                e.Pulse = canStep && benchOk && slotType != null; // посох в ячейке можно улучшить
                // The staff's own element keeps a steady frame even at max level or with too low a
                // bench. The frame is animated only when Pulse is set.
                e.Frame.gameObject.SetActive(e.Pulse || (slotType != null && slotType == info.Type));
                if (!e.Pulse)
                {
                    e.Frame.color = Color.white;
                }

                // Label priority runs: locked, then the step needs a higher bench, then enchant a
                // blank, then the next upgrade level, then max reached, else empty. The first
                // matching case wins.
                if (locked)
                {
                    e.Label.text = info.Type == null
                        ? Translations.Get("$garlavan_soon") + " · " + Translations.Get("$garlavan_bench_short") +
                          " " + info.UnlockLevel
                        : Translations.Get("$garlavan_need_bench_short") + " " + info.UnlockLevel;
                }
                else if (canStep && !benchOk)
                {
                    e.Label.text = "<color=#FF7070>" + Translations.Get("$garlavan_need_bench_short") + " " +
                                   step.RequiredBench(stepLevel) + "</color>";
                }
                else if (canStep && blank)
                {
                    e.Label.text = Translations.Get("$garlavan_label_enchant");
                }
                else if (canStep)
                {
                    e.Label.text = "<color=#FFD94A>" + Translations.Get("$garlavan_label_upgrade") + " " +
                                   Translations.Get("$garlavan_lvl") + " " + stepLevel + "</color>";
                }
                else if (slotType == info.Type && slotLevel >= StaffType.MaxLevel)
                {
                    e.Label.text = Translations.Get("$garlavan_label_max");
                }
                else
                {
                    e.Label.text = "";
                }
            }
            // Runs after every label is set, so the shared font size is measured on the current
            // texts.
            UniformSize(elements.ConvertAll(b => b.Label));

            if (slotItem == null)
            {
                hint.text = Translations.Get("$garlavan_slot_hint");
            }
            else if (blank)
            {
                hint.text = Translations.Get("$garlavan_hint_choose");
            }
            else if (slotType != null && slotLevel >= StaffType.MaxLevel)
            {
                hint.text = Translations.Get("$garlavan_max");
            }
            else if (slotType != null)
            {
                // Finds the element whose type matches the staff, to put its name in the hint.
                // With no match, the name part is an empty translation key.
                ElementInfo own = Elements.All.Find(e => e.Type == slotType);
                hint.text = Translations.Get("$garlavan_hint_upgrade") + " <color=#FFD94A>" +
                            Translations.Get(own?.NameKey ?? "") + "</color>";
            }
            else
            {
                hint.text = "";
            }

            // инструменты
            bool repairEmpty = RepairableItems(player).Count == 0;
            anvilGray.SetActive(repairEmpty);
            anvilGray.transform.parent.GetComponent<Button>().interactable = !repairEmpty;

            // The upgrade button switches off once the bench is at StationLevel.MaxLevel.
            bool benchMax = benchLevel >= StationLevel.MaxLevel;
            upGray.SetActive(benchMax);
            upGray.transform.parent.GetComponent<Button>().interactable = !benchMax;
        }

        // --- карточки подсказок ---

        // Карточка стихии: нужный уровень верстака, следующий шаг посоха
        // или описание направления.
        private static (string, string) ElementTip(ElementInfo e)
        {
            Player player = Player.m_localPlayer;
            CraftingStation station = player != null ? player.GetCurrentCraftingStation() : null;
            int benchLevel = station != null ? StationLevel.Get(station) : 1;
            string name = Translations.Get(e.NameKey);

            if (e.Type == null)
            {
                return (name, Translations.Get("$garlavan_soon") + "\n" +
                              Translations.Get("$garlavan_need_bench") + " " + e.UnlockLevel);
            }
            if (benchLevel < e.UnlockLevel)
            {
                return (name, Translations.Get("$garlavan_need_bench") + " " + e.UnlockLevel);
            }
            StaffType step;
            int stepLevel;
            if (StepFor(e, out step, out stepLevel))
            {
                return (name, Translations.Get(step.ItemName(stepLevel)) + "\n" + LevelText(step, stepLevel));
            }
            return (name, Translations.Get(e.Type.Description));
        }

        /// <summary>
        /// The count comes from the same RepairableItems scan that the anvil gray state uses, so
        /// the tooltip and the button agree.
        /// </summary>
        private static (string, string) RepairTip()
        {
            Player player = Player.m_localPlayer;
            int count = player != null ? RepairableItems(player).Count : 0;
            return (Translations.Get("$garlavan_repair"),
                    count > 0 ? Translations.Get("$garlavan_repair_count") + ": " + count
                              : Translations.Get("$garlavan_nothing_to_repair"));
        }

        /// <summary>
        /// The tooltip describes the next level (current + 1). Past MaxLevel, it shows only the
        /// "max" title with an empty body.
        /// </summary>
        private static (string, string) BenchTip()
        {
            Player player = Player.m_localPlayer;
            CraftingStation station = player != null ? player.GetCurrentCraftingStation() : null;
            if (station == null)
            {
                return ("", "");
            }
            int next = StationLevel.Get(station) + 1;
            if (next > StationLevel.MaxLevel)
            {
                return (Translations.Get("$garlavan_bench_max"), "");
            }
            return (Translations.Get("$garlavan_upgrade_title") + ": " + Biomes.NameForLevel(next),
                    Upgrade.CostText(player, next));
        }

        // Характеристики посоха на уровне: урон, эффекты, расход эйтра
        // и свойства, которые появляются на этом уровне.
        public static string LevelText(StaffType type, int level)
        {
            int bolts = type.Shots(level); // снарядов за выстрел несколько — умножаем
            string mult = bolts > 1 ? bolts + " × " : "";
            string text = Translations.Get("$garlavan_dmg") + ": " + mult + type.Damage(level).ToString("0.#");
            if (type.HasBurn)
            {
                text += "   " + Translations.Get(type.DotLabelKey) + ": " + mult + type.Burn(level).ToString("0.#");
            }
            if (type.HasAoe(level))
            {
                text += "   " + Translations.Get(type.AoeLabelKey);
            }
            text += "   " + Translations.Get("$garlavan_eitr") + ": " + type.Eitr(level).ToString("0.#");
            foreach (Special special in type.Specials)
            {
                if (special.Level == level)
                {
                    text += "\n<color=#7CFC7C>+ " + Translations.Get(special.LabelKey) + "</color>";
                }
            }
            return text;
        }

        // --- действия ---

        private static void OnSlotClick(InventoryGui gui)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }
            // A slot click while dragging only accepts an item from the player's own inventory
            // that Enchant.CanGoInSlot allows. SetupDragItem(null, null, 1) ends the drag without
            // moving the item, so the slot only references it.
            if (gui.m_dragItem != null)
            {
                ItemData drag = gui.m_dragItem;
                if (gui.m_dragInventory == player.GetInventory() && Enchant.CanGoInSlot(drag))
                {
                    // Предмет остаётся в инвентаре, ячейка окна лишь ссылается на него.
                    gui.SetupDragItem(null, null, 1);
                    SetSlot(drag);
                }
                else
                {
                    player.Message(MessageHud.MessageType.Center, Translations.Get("$garlavan_slot_wrong"));
                }
                return;
            }
            // A click with nothing dragged empties the slot.
            SetSlot(null); // клик без предмета очищает ячейку
        }

        private static void OnElementClick(ElementInfo element)
        {
            Player player = Player.m_localPlayer;
            CraftingStation station = player != null ? player.GetCurrentCraftingStation() : null;
            // The same lock rules as Refresh are checked again, since a click can land between two
            // refreshes.
            if (station == null || element.Type == null || StationLevel.Get(station) < element.UnlockLevel)
            {
                return;
            }
            if (slotItem == null)
            {
                player.Message(MessageHud.MessageType.Center, Translations.Get("$garlavan_slot_hint"));
                return;
            }
            StaffType step;
            int stepLevel;
            // StepFor rejects staffs of another type and max-level staffs, so a click on those
            // only returns. Otherwise the confirm dialog gets the item, the target type and the
            // level.
            if (StepFor(element, out step, out stepLevel))
            {
                MagicConfirm.Open(slotItem, step, stepLevel);
            }
        }

        // Все надетые и носимые предметы, годные к починке, чиним до полного.
        private static void OnRepair()
        {
            Player player = Player.m_localPlayer;
            CraftingStation station = player != null ? player.GetCurrentCraftingStation() : null;
            // Repair needs a current station that passes CheckUsable for the player.
            if (station == null || !station.CheckUsable(player, true))
            {
                return;
            }
            List<ItemData> items = RepairableItems(player);
            if (items.Count == 0)
            {
                player.Message(MessageHud.MessageType.Center, Translations.Get("$garlavan_nothing_to_repair"));
                return;
            }
            foreach (ItemData it in items)
            {
                // Durability is set straight to the maximum for each item, with no per-item cost
                // in this method.
                it.m_durability = it.GetMaxDurability();
            }
            station.m_repairItemDoneEffects.Create(station.transform.position, Quaternion.identity);
            player.Message(MessageHud.MessageType.Center,
                           Translations.Get("$garlavan_repaired") + ": " + items.Count);
            // Refreshes at once so the anvil grays out right after everything is repaired.
            Refresh();
        }

        /// <summary>
        /// Only worn items are scanned and filtered by InventoryGui.CanRepair. Without an
        /// InventoryGui instance, the list is empty.
        /// </summary>
        private static List<ItemData> RepairableItems(Player player)
        {
            List<ItemData> worn = new List<ItemData>();
            List<ItemData> result = new List<ItemData>();
            InventoryGui gui = InventoryGui.instance;
            if (gui == null)
            {
                return result;
            }
            player.GetInventory().GetWornItems(worn);
            foreach (ItemData it in worn)
            {
                if (gui.CanRepair(it)) // та же проверка, что у ванильной починки
                {
                    result.Add(it);
                }
            }
            return result;
        }

        private static void OnUpgradeBench()
        {
            Player player = Player.m_localPlayer;
            CraftingStation station = player != null ? player.GetCurrentCraftingStation() : null;
            if (!StationLevel.IsOurs(station))
            {
                return;
            }
            // Refresh follows so the title level, the element locks and the upgrade button state
            // show the new bench level at once.
            Upgrade.TryUpgrade(player, station);
            Refresh();
        }

        // --- построение ---

        public static RectTransform NewRect(string name, Transform parent)
        {
            // SetParent with worldPositionStays false places the new rect in the parent's local
            // layout space instead of keeping a world position.
            RectTransform rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rt.SetParent(parent, false);
            return rt;
        }

        public static void Stretch(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// Anchors are set to the fractional rect and offsets to zero, so the child always covers
        /// exactly that fraction of its parent. For example, the "slot" area covers x 0.0822–0.2775
        /// and y 0.40–0.7524 of the board.
        /// </summary>
        public static void Place(Transform transform, Rect area)
        {
            RectTransform rt = (RectTransform)transform;
            rt.anchorMin = area.min;
            rt.anchorMax = area.max;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        // Прозрачная кнопка по области, под ней мягкое свечение, по наведению
        // свечение проступает. У посохов glow = свой оттенок; у инструментов —
        // тепло костра. strong усиливает тон для стихийных посохов.
        public static RectTransform CreateButtonArea(RectTransform parent, string name, Dictionary<string, Rect> areas,
                                                     UnityAction onClick, Color? glow = null, bool strong = false)
        {
            RectTransform rt = NewRect("Button_" + name, parent);
            // The name is both the Areas key and the suffix of the object name.
            Place(rt, areas[name]);
            // A fully transparent Image makes the invisible area a raycast target, so clicks
            // register on the painted art.
            Image hit = rt.gameObject.AddComponent<Image>();
            hit.color = new Color(1f, 1f, 1f, 0f);

            // Свечение выходит за кнопку: мягкий край не должен сидеть строго
            // по контуру — иначе выглядит как наклеенный на картинку квадрат.
            RectTransform glowRt = NewRect("Glow", rt);
            glowRt.anchorMin = new Vector2(-GlowPadX, -GlowPadY);
            glowRt.anchorMax = new Vector2(1f + GlowPadX, 1f + GlowPadY);
            glowRt.offsetMin = glowRt.offsetMax = Vector2.zero;
            Image img = glowRt.gameObject.AddComponent<Image>();
            img.sprite = Icons.Get("MagicBench/frame_hover");
            img.color = glow ?? GoldGlow;
            img.raycastTarget = false;

            Button btn = rt.gameObject.AddComponent<Button>();
            // The glow, not the hit image, is the tint target. Button transitions therefore fade
            // the glow's alpha: 0 at rest, 0.45 or 0.65 on hover, and 0.7 or 0.85 when pressed,
            // over 0.12 s.
            btn.targetGraphic = img;
            ColorBlock colors = btn.colors;
            colors.normalColor = new Color(1f, 1f, 1f, 0f);
            colors.highlightedColor = new Color(1f, 1f, 1f, strong ? 0.65f : 0.45f);
            colors.pressedColor = new Color(1f, 1f, 1f, strong ? 0.85f : 0.7f);
            colors.selectedColor = new Color(1f, 1f, 1f, 0f); // после клика рамка не залипает
            // Disabled buttons show no glow at all. Their state is shown by the gray overlay that
            // Refresh switches on.
            colors.disabledColor = new Color(1f, 1f, 1f, 0f);
            colors.colorMultiplier = 1f;
            colors.fadeDuration = 0.12f;
            btn.colors = colors;
            btn.onClick.AddListener(() =>
            {
                // Фокус-рамка: после клика Button остаётся выбранным и рисует
                // кольцо поверх картинки — оно наезжало на соседнюю кнопку.
                if (EventSystem.current != null)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
                onClick();
            });
            return rt;
        }

        // Серая заглушка поверх выключенной кнопки.
        public static GameObject CreateGray(RectTransform parent, string sprite)
        {
            // The overlay covers the whole button, ignores raycasts and starts inactive. Refresh
            // toggles it.
            RectTransform rt = NewRect("Gray", parent);
            Stretch(rt);
            Image image = rt.gameObject.AddComponent<Image>();
            image.sprite = Icons.Get(sprite);
            image.raycastTarget = false;
            rt.gameObject.SetActive(false);
            return rt.gameObject;
        }

        private static void Tip(RectTransform target, Func<(string, string)> content)
        {
            // The content is a delegate, so the text reflects the state at the moment it is
            // invoked and not the state when the tip was attached.
            target.gameObject.AddComponent<HoverTip>().Content = content;
        }

        // Растягиваемое обрамление: края по border, центр тянется.
        public static Sprite SlicedSprite(string name, float border)
        {
            // Returns null when the icon is missing. Otherwise it builds a new sprite over the
            // whole texture, with a center pivot, 100 pixels per unit and the same border in
            // texture pixels on all four sides.
            Sprite s = Icons.Get(name);
            if (s == null)
            {
                return null;
            }
            Texture2D tex = s.texture;
            return Sprite.Create(tex,
                new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f, 0,
                SpriteMeshType.FullRect, new Vector4(border, border, border, border));
        }

        // Текст с шрифтом и метриками ванильного окна.
        public static TMP_Text CloneText(TMP_Text template, Transform parent, string name)
        {
            // The clone is activated explicitly so it shows even if the template was inactive.
            GameObject go = UnityEngine.Object.Instantiate(template.gameObject, parent, false);
            go.name = name;
            go.SetActive(true);
            // Localize шаблона заново переводил бы текст поверх нашего.
            foreach (MonoBehaviour mono in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // Localize is matched by type name, so no reference to its type is needed.
                // DestroyImmediate removes it before this method sets any text.
                if (mono.GetType().Name == "Localize")
                {
                    UnityEngine.Object.DestroyImmediate(mono);
                }
            }
            // Children are destroyed from the last index down, because each removal shifts the
            // indices of those after it.
            for (int i = go.transform.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.DestroyImmediate(go.transform.GetChild(i).gameObject);
            }
            // Layout components are removed so that the anchors set by Place alone decide the
            // text's size.
            foreach (ContentSizeFitter fitter in go.GetComponents<ContentSizeFitter>())
            {
                UnityEngine.Object.DestroyImmediate(fitter);
            }
            foreach (LayoutElement layout in go.GetComponents<LayoutElement>())
            {
                UnityEngine.Object.DestroyImmediate(layout);
            }
            TMP_Text text = go.GetComponent<TMP_Text>();
            text.text = "";
            text.raycastTarget = false;
            // Rich text stays on because Refresh writes color tags into labels, the title and the
            // hint.
            text.richText = true;
            text.textWrappingMode = TextWrappingModes.Normal;
            return text;
        }

        // Auto-Size считает каждую подпись отдельно — у кнопок выходят
        // разные размеры. Берём самый мелкий из нужных и фиксируем его на
        // всех: ряд читается как одна строка.
        public static void UniformSize(params IList<TMP_Text> texts)
        {
            // Auto-sizing is switched back on before measuring, so labels can grow again after an
            // earlier pass fixed them small. ForceMeshUpdate makes TextMeshPro compute the fitted
            // size right away. For example, sizes 9, 8.2 and 7.5 fix all labels at 7.5.
            float min = float.MaxValue;
            foreach (TMP_Text text in texts)
            {
                text.enableAutoSizing = true;
                if (!string.IsNullOrEmpty(text.text))
                {
                    text.ForceMeshUpdate();
                    min = Mathf.Min(min, text.fontSize);
                }
            }
            // When every label is empty, nothing is fixed and auto-sizing stays on.
            if (min == float.MaxValue)
            {
                return;
            }
            foreach (TMP_Text text in texts)
            {
                text.enableAutoSizing = false;
                text.fontSize = min;
            }
        }

        // Максимум — размер шрифта шаблона, ужимаем не ниже min.
        public static void AutoSize(TMP_Text text, float min)
        {
            // The upper bound is the template's current size. For example, a template size of 14
            // with min 8 lets the text shrink from 14 down to 8.
            text.fontSizeMax = text.fontSize;
            text.fontSizeMin = min;
            text.enableAutoSizing = true;
        }
    }
}
