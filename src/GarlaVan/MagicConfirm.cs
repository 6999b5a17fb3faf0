/*
 * Builds and drives a modal window that confirms an enchant or upgrade of an item at a crafting
 * station. Create builds the hidden UI once under a given parent. Open stores the source item,
 * target StaffType and level in static fields, shows the window and fills it through Refresh,
 * which rebuilds every title, icon, stat column and cost line from that shared state. Refresh
 * closes the window instead when its preconditions fail. OK runs Enchant.Apply and then closes or
 * refreshes, while Cancel and the corner button call Close; Open does nothing until Create has
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TalveBex;

namespace GarlaVan
{
    /// <summary>
    /// Окно подтверждения зачарования или улучшения: слева предмет как есть,
    /// справа — что получится, ниже цена и кнопки.
    /// </summary>
    internal static class MagicConfirm
    {
        private const float Aspect = 0.77079105f;
        private const float WindowHeight = 760f;

        /// <summary>
        /// Rectangles are fractions of the window keyed by name, given as xmin, ymin, xmax, ymax;
        /// Text, Icon and CreateButtonArea look them up by key, so an unknown key throws
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, Rect> Areas = new Dictionary<string, Rect>
        {
            ["titleL"] = Rect.MinMaxRect(0.0917f, 0.8822f, 0.4380f, 0.9522f),
            ["titleR"] = Rect.MinMaxRect(0.5537f, 0.8822f, 0.9009f, 0.9522f),

            ["circleL"] = Rect.MinMaxRect(0.1120f, 0.6410f, 0.4000f, 0.8594f),
            ["circleR"] = Rect.MinMaxRect(0.5750f, 0.6417f, 0.8639f, 0.8601f),

            ["descL"] = Rect.MinMaxRect(0.0856f, 0.3534f, 0.4264f, 0.6039f),
            ["descR"] = Rect.MinMaxRect(0.5800f, 0.3534f, 0.8900f, 0.6039f),

            ["cost"]  = Rect.MinMaxRect(0.5400f, 0.1700f, 0.8980f, 0.3400f),

            ["ok"]     = Rect.MinMaxRect(0.0731f, 0.0579f, 0.4593f, 0.1514f),
            ["cancel"] = Rect.MinMaxRect(0.5352f, 0.0579f, 0.9231f, 0.1514f),

            ["close"] = Rect.MinMaxRect(0.9167f, 0.9393f, 0.9991f, 0.9986f),
        };

        /// <summary>
        /// Stays null until Create finishes, and IsOpen, Open and Close all test it, so calls made
        /// before Create, or after a missing sprite, change nothing.
        /// </summary>
        private static GameObject root;
        private static TMP_Text titleL, titleR, descL, descR, cost, okText, cancelText;
        private static Image iconL, iconR;
        private static GameObject okGray;
        private static Button okButton;
        private static Image okGlow;
        private static UISparks okSparks;

        /// <summary>
        /// The pending operation shared by Refresh and OnOk; Close clears item and type, which
        /// makes both of them stop early.
        /// </summary>
        private static ItemDrop.ItemData item;
        private static StaffType type;
        private static int level;

        public static bool IsOpen => root != null && root.activeSelf;

        /// <summary>
        /// Строит окно: затемнитель во весь кадр, панель с полями и кнопками.
        /// Окно создаётся скрытым.
        /// </summary>
        public static void Create(InventoryGui gui, RectTransform parent)
        {
            Sprite panel = TalveBex.Icons.Get("MagicBench/confirm");
            // Returning here leaves root null, so the window never exists for this session.
            if (panel == null)
            {
                Jotunn.Logger.LogError("Окно подтверждения: нет картинки MagicBench/confirm");
                return;
            }

            root = MagicPanel.NewRect("GarlaVanConfirm", parent).gameObject;
            RectTransform rootRect = (RectTransform)root.transform;
            rootRect.anchorMin = rootRect.anchorMax = new Vector2(0.5f, 0.5f);
            // A 10000-unit square centred on the parent covers the screen, and its Image catches
            // clicks meant for the UI behind the window.
            rootRect.sizeDelta = new Vector2(10000f, 10000f);      // затемнитель во весь кадр
            Image dim = root.AddComponent<Image>();
            dim.color = new Color(0f, 0f, 0f, 0.55f);

            RectTransform window = MagicPanel.NewRect("Window", rootRect);
            window.anchorMin = window.anchorMax = new Vector2(0.5f, 0.5f);
            // The width follows Aspect, so the panel sprite is not stretched.
            window.sizeDelta = new Vector2(WindowHeight * Aspect, WindowHeight);
            window.gameObject.AddComponent<Image>().sprite = panel;

            // Texts are cloned from the game's recipe name and description labels, so the window
            // reuses their font and style.
            TMP_Text sample = gui.m_recipeDecription;
            TMP_Text nameSample = gui.m_recipeName;
            titleL = Text(nameSample, window, "titleL", TextAlignmentOptions.Center, 10f);
            titleR = Text(nameSample, window, "titleR", TextAlignmentOptions.Center, 10f);
            titleL.textWrappingMode = TextWrappingModes.NoWrap;
            titleR.textWrappingMode = TextWrappingModes.NoWrap;
            iconL = Icon(window, "circleL");
            iconR = Icon(window, "circleR");

            descL = Text(sample, window, "descL", TextAlignmentOptions.TopLeft, 10f);
            descR = Text(sample, window, "descR", TextAlignmentOptions.TopLeft, 10f);

            RectTransform costPlate = MagicPanel.NewRect("CostPlate", window);
            MagicPanel.Place(costPlate, Areas["cost"]);
            Image costBg = costPlate.gameObject.AddComponent<Image>();
            costBg.color = new Color(0f, 0f, 0f, 0.45f);
            // The plate only darkens the background and takes no clicks.
            costBg.raycastTarget = false;
            cost = MagicPanel.CloneText(sample, costPlate, "Cost");
            RectTransform costRect = (RectTransform)cost.transform;
            costRect.anchorMin = Vector2.zero;
            costRect.anchorMax = Vector2.one;
            // The cost text fills the plate minus 10 units left and right and 6 units top and
            // bottom.
            costRect.offsetMin = new Vector2(10f, 6f);
            costRect.offsetMax = new Vector2(-10f, -6f);
            cost.alignment = TextAlignmentOptions.TopLeft;
            MagicPanel.AutoSize(cost, min: 9f);

            // Кнопки — через общий билдер; у «ОК» есть серая плашка
            // недоступности, свечение и искры.
            RectTransform okArea = MagicPanel.CreateButtonArea(window, "ok", Areas, OnOk,
                null, strong: true);
            okGray = MagicPanel.CreateGray(okArea, "MagicBench/gray_ok");
            okButton = okArea.GetComponent<Button>();
            // Relies on CreateButtonArea having built a child named Glow under the button.
            okGlow = okArea.Find("Glow").GetComponent<Image>();
            okSparks = okArea.gameObject.AddComponent<UISparks>();
            okText = Text(nameSample, okArea, null, TextAlignmentOptions.Center, 10f);
            okText.textWrappingMode = TextWrappingModes.NoWrap;
            RectTransform cancelArea = MagicPanel.CreateButtonArea(window, "cancel",
                Areas, Close, null, false);
            cancelText = Text(nameSample, cancelArea, null, TextAlignmentOptions.Center, 10f);
            cancelText.textWrappingMode = TextWrappingModes.NoWrap;

            // The close button's area is not kept, since nothing updates it later.
            MagicPanel.CreateButtonArea(window, "close", Areas, Close, null, false);

            // Hidden at the end, so IsOpen stays false until Open.
            root.SetActive(false);
        }

        /// <summary>
        /// Clones a template text into the named area, or over the whole parent when area is null,
        /// then applies an 8 by 4 unit inset, the alignment and auto-sizing with the given minimum
        /// size.
        /// </summary>
        private static TMP_Text Text(
            TMP_Text template, RectTransform parent, string area,
            TextAlignmentOptions align, float min)
        {
            TMP_Text text = MagicPanel.CloneText(template, parent, area ?? "Label");
            RectTransform rect = (RectTransform)text.transform;
            // Без области — на весь родитель (подпись кнопки).
            if (area != null) MagicPanel.Place(rect, Areas[area]);
            else MagicPanel.Place(rect, new Rect(0f, 0f, 1f, 1f));
            rect.offsetMin = new Vector2(8f, 4f);
            rect.offsetMax = new Vector2(-8f, -4f);
            text.alignment = align;
            MagicPanel.AutoSize(text, min);
            return text;
        }

        /// <summary>
        /// Places an anchor on the named area and an icon over its middle 60%, leaving a 20% margin
        /// on each side inside the circle.
        /// </summary>
        private static Image Icon(RectTransform parent, string area)
        {
            RectTransform anchor = MagicPanel.NewRect(area, parent);
            MagicPanel.Place(anchor, Areas[area]);
            RectTransform icon = MagicPanel.NewRect("Icon", anchor);
            MagicPanel.Place(icon, Rect.MinMaxRect(0.2f, 0.2f, 0.8f, 0.8f));
            Image image = icon.gameObject.AddComponent<Image>();
            image.preserveAspect = true;
            image.raycastTarget = false;
            return image;
        }

        public static void Open(ItemDrop.ItemData from, StaffType toType, int toLevel)
        {
            if (root == null) return;
            item = from;
            type = toType;
            level = toLevel;
            root.SetActive(true);
            // Moves the window to the end of its parent's children so it draws above its siblings.
            root.transform.SetAsLastSibling();
            // Refresh may close the window again at once if the item or station is no longer
            // valid.
            Refresh();
        }

        public static void Close()
        {
            if (root != null) root.SetActive(false);
            item = null;
            type = null;
        }

        public static void Refresh()
        {
            Player player = Player.m_localPlayer;
            CraftingStation curStation = player != null ? player.GetCurrentCraftingStation() : null;
            // Closes the window when it is hidden, the player, item or target is missing, the
            // station fails StationLevel.IsOurs, or the item has left the inventory.
            if (!IsOpen || player == null || item == null || type == null
                || !StationLevel.IsOurs(curStation)
                || !player.GetInventory().ContainsItem(item))
            {
                Close();
                return;
            }

            // A blank item changes the left column, the OK label and the cost heading; for a blank
            // item the staff read here is not used on the left.
            bool blank = Enchant.IsBlank(item);
            Enchant.TryGetStaff(item, out StaffType before, out int beforeLevel);

            titleL.text = Translations.Get(item.m_shared.m_name);
            titleR.text = Translations.Get(type.ItemName(level));
            iconL.sprite = item.GetIcon();
            iconR.sprite = Enchant.IconOf(type, level);
            // Hides the right icon when Enchant has no sprite, since an Image without a sprite
            // draws as a plain white block.
            iconR.enabled = iconR.sprite != null;

            descL.text = blank ? Translations.Get("$garlavan_no_magic")
                : Stats(before, beforeLevel, null, 0);
            descR.text = Stats(type, level, before, beforeLevel);

            okText.text = Translations.Get(blank ? "$garlavan_label_enchant" : "$garlavan_label_upgrade_short");
            cancelText.text = Translations.Get("$garlavan_cancel");
            // Each pair gets one common text size, so the two sides match.
            MagicPanel.UniformSize(titleL, titleR);
            MagicPanel.UniformSize(okText, cancelText);
            // Оба столбца описания — одним кеглем.
            MagicPanel.UniformSize(descL, descR);

            StringBuilder sb = new StringBuilder();
            sb.Append("<color=#FFD94A>" + Translations.Get(blank ? "$garlavan_cost_enchant" : "$garlavan_cost_upgrade") + "</color>\n");

            int needBench = type.RequiredBench(level);
            bool benchOk;
            // Materials are listed only once the station level is high enough. Example: a step
            // needs bench 3 at a level 2 station, so the cost shows the red bench line and OK
            // stays disabled.
            if (StationLevel.Get(curStation) < needBench)
            {
                sb.Append($"<color=#FF5050>{Translations.Get("$garlavan_need_bench")} {needBench}</color>");
                benchOk = false;
            }
            else
            {
                List<Piece.Requirement> costs = Enchant.Cost(type, level);
                sb.Append(Enchant.CostText(player, costs));
                benchOk = Enchant.HaveAll(player, costs);
            }
            cost.text = sb.ToString();

            okGray.SetActive(!benchOk);
            okButton.interactable = benchOk;
            // The glow and sparks take the colour of the Elements entry with the same type, or
            // GoldGlow if there is none.
            Color glow = Elements.All.Find(e => e.Type == type)?.Color ?? MagicPanel.GoldGlow;
            okGlow.color = glow;
            okSparks.Color = glow;
            okSparks.Allowed = benchOk;
        }

        /// <summary>
        /// Список эффектов ступени: урон, горение, эйтр, область, эффект,
        /// добыча и пометки; новое против прежнего — зелёным с «+».
        /// </summary>
        private static string Stats(StaffType t, int lvl, StaffType prev, int prevLvl)
        {
            // Comparisons apply only when the target is the same type at a level above zero;
            // otherwise -1 is passed down as no baseline and nothing turns green.
            bool same = prev == t && prevLvl > 0;
            StringBuilder sb = new StringBuilder();

            // Totals shots times damage on both sides. Example: before 1 × 20 = 20, now 3 × 8 =
            // 24, and 24 > 20.05, so ShotLine shows "3 × 8 ↑" in green.
            sb.Append(ShotLine("$garlavan_dmg", t.Shots(lvl), t.Damage(lvl),
                same ? prev.Shots(prevLvl) * prev.Damage(prevLvl) : -1));
            if (t.HasBurn)
            {
                sb.Append(ShotLine(t.DotLabelKey, t.Shots(lvl), t.Burn(lvl),
                    same ? prev.Shots(prevLvl) * prev.Burn(prevLvl) : -1));
            }
            // Eitr is never compared, because -1 is passed as its baseline.
            sb.Append(Line("$garlavan_eitr", t.Eitr(lvl), -1));
            if (t.HasAoe(lvl))
            {
                string label = Translations.Get(t.AoeLabelKey);
                // The area label is green with "+" only if the same type lacked area at the
                // previous level.
                bool gained = same && !prev.HasAoe(prevLvl);
                sb.Append(gained ? $"<color=#7CFC7C>+ {label}</color>\n" : $"{label}\n");
            }
            if (t.EffectKey != null) sb.Append(Translations.Get(t.EffectKey) + "\n");
            if (t.HasMining) sb.Append(MiningLine(t, lvl, same ? prevLvl : 0));
            // With no baseline this passes -1, so SpecialLines marks nothing as new; the left
            // column always takes this path.
            sb.Append(SpecialLines(t, lvl, same ? prevLvl : -1));
            return sb.ToString();
        }

        /// <summary>
        /// Пометки, открытые к уровню (новые — зелёным), и следующая по очереди.
        /// </summary>
        public static string SpecialLines(StaffType t, int lvl, int prevLvl)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Special s in t.Specials)
            {
                // Lists only specials already unlocked at or below lvl.
                if (s.Level > lvl) continue;
                string label = Translations.Get(s.LabelKey);
                // Example: prevLvl 2 and a special at level 3 reached at lvl 3 gives a green "+"
                // line; prevLvl -1 marks nothing.
                sb.Append(prevLvl >= 0 && s.Level > prevLvl
                    ? $"<color=#7CFC7C>+ {label}</color>\n"
                    : label + "\n");
            }
            // The next locked special is shown in grey with the level that unlocks it.
            Special? next = t.NextSpecial(lvl);
            if (next.HasValue)
            {
                sb.Append($"<color=#9A9A9A>{Translations.Get("$garlavan_lvl")} {next.Value.Level}: "
                    + Translations.Get(next.Value.LabelKey) + "</color>\n");
            }
            return sb.ToString();
        }

        private static string ShotLine(string key, int shots, float perShot, float beforeTotal)
        {
            // With one shot the per-shot value is the total, so the plain Line comparison fits.
            if (shots <= 1) return Line(key, perShot, beforeTotal);
            string text = $"{shots} × {perShot:0.#}";
            // The 0.05 margin keeps float rounding from marking equal totals as higher.
            bool up = beforeTotal >= 0 && shots * perShot > beforeTotal + 0.05f;
            return Translations.Get(key) + ": "
                + (up ? $"<color=#7CFC7C>{text} ↑</color>\n" : text + "\n");
        }

        /// <summary>
        /// «Руда: …» по уровню; уровень ниже 2 руды не добывает.
        /// </summary>
        private static string MiningLine(StaffType t, int lvl, int prevLvl)
        {
            string label = Translations.Get("$garlavan_mining") + "\n";
            // Levels below 2 mine no ore, and this branch returns before any green arrow.
            if (lvl < 2) return label + Translations.Get("$garlavan_ore_none") + "\n";
            string name = Translations.Get("$garlavan_ore") + ": " + Biomes.NameForLevel(lvl);
            // Green only when there is a real previous level (above 0) and the new level is
            // higher.
            return label + (prevLvl > 0 && lvl > prevLvl
                ? $"<color=#7CFC7C>{name} ↑</color>\n" : name + "\n");
        }

        private static string Line(string key, float value, float before)
        {
            string head = Translations.Get(key) + ": ";
            // "0.#" prints at most one decimal: 12.34 gives "12.3" and 12.0 gives "12".
            if (before >= 0 && value > before + 0.05f)
            {
                return $"{head}<color=#7CFC7C>{value:0.#} ↑</color>\n";
            }
            return $"{head}{value:0.#}\n";
        }

        private static void OnOk()
        {
            Player player = Player.m_localPlayer;
            CraftingStation station = player != null ? player.GetCurrentCraftingStation() : null;
            // A missing station or a cleared target leaves the window as it is.
            if (station == null || item == null || type == null) return;
            // Whether Apply succeeds decides the path: success closes the window, and failure
            // refreshes it so the costs and OK state show the player's current inventory.
            if (Enchant.Apply(player, station, item, type, level)) Close();
            else Refresh();
        }
    }
}
