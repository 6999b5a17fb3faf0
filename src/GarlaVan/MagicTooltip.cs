/*
 * Keeps one tooltip panel, built once by Create under a given parent, and shares it between every
 * HoverTip. A HoverTip calls Show on pointer enter, and Hide on pointer exit or when disabled, and
 * the current owner is recorded so that only that owner's Hide closes the panel. Refresh asks the
 * owner for its title and body, sizes the panel to fit the wrapped text, and places it next to the
 * mouse, clamped inside the parent's rect. Show and Refresh do nothing until Create has run.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GarlaVan
{
    /// <summary>
    /// One shared tooltip for the bench panel: it follows the mouse and shows a bold title
    /// above the body text of whichever control is hovered.
    /// </summary>
    internal static class MagicTooltip
    {
        /// <summary>
        /// Only the width is fixed; Refresh derives the height from the text each time.
        /// </summary>
        private const float Width = 300f;
        private const float Padding = 16f;
        private const float Border = 40f;

        /// <summary>
        /// Moves the panel right of and below the cursor, because the pivot is its top-left corner.
        /// </summary>
        private static readonly Vector2 Offset = new Vector2(18f, -18f);

        private static RectTransform root;
        private static TMP_Text text;
        private static Canvas canvas;
        /// <summary>
        /// The HoverTip whose content is shown; Hide calls from any other tip are ignored.
        /// </summary>
        private static HoverTip owner;

        public static void Create(RectTransform parent, TMP_Text template)
        {
            Sprite sprite = MagicPanel.SlicedSprite("MagicBench/tooltip", Border);
            root = MagicPanel.NewRect("GarlaVanTooltip", parent);
            Vector2 center = new Vector2(0.5f, 0.5f);
            root.anchorMin = center;
            root.anchorMax = center;
            // The top-left pivot makes anchoredPosition the panel's top-left corner, which is the
            // point Refresh positions and clamps.
            root.pivot = new Vector2(0f, 1f);

            Image background = root.gameObject.AddComponent<Image>();
            background.sprite = sprite;
            background.type = Image.Type.Sliced;
            background.pixelsPerUnitMultiplier = 2.5f;
            // Keeps the panel out of UI raycasts, so it never takes the pointer from the control
            // that is being hovered.
            background.raycastTarget = false;

            text = MagicPanel.CloneText(template, root, "Text");
            RectTransform textRect = (RectTransform)text.transform;
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            // Insets the text by Padding on every side; Refresh adds 2 × Padding to the text
            // height to match.
            textRect.offsetMin = new Vector2(Padding, Padding);
            textRect.offsetMax = new Vector2(-Padding, -Padding);
            text.alignment = TextAlignmentOptions.TopLeft;
            text.enableAutoSizing = false;

            // Kept so that Refresh can choose the camera for the screen-to-local conversion.
            canvas = parent.GetComponentInParent<Canvas>();
            root.gameObject.SetActive(false);
        }

        public static void Show(HoverTip from)
        {
            if (root == null)
            {
                return;
            }
            owner = from;
            root.gameObject.SetActive(true);
            // Drawing last puts the panel above its siblings.
            root.SetAsLastSibling();
            Refresh();
        }

        /// <summary>Hides the tooltip; a null caller hides it regardless of who opened it.</summary>
        public static void Hide(HoverTip from)
        {
            // A null caller skips the owner check and always hides; a non-null caller only hides
            // its own tooltip.
            if (root == null || (from != null && from != owner))
            {
                return;
            }
            owner = null;
            root.gameObject.SetActive(false);
        }

        public static void Refresh()
        {
            if (root == null || owner == null || !root.gameObject.activeSelf)
            {
                return;
            }
            // An owner that was disabled without an exit event would otherwise leave a stale
            // tooltip, so this hides it.
            if (!owner.isActiveAndEnabled)
            {
                Hide(null);
                return;
            }

            (string title, string body) = owner.Content();
            // An empty title shows the body alone; otherwise a bold yellow title line sits above
            // the body.
            string content = string.IsNullOrEmpty(title) ? body : "<color=#FFD94A><b>" + title + "</b></color>\n" + body;
            text.text = content;
            // Measures height at the wrap width 300 − 32 = 268; a preferred height of 100 gives a
            // panel 132 tall.
            Vector2 preferred = text.GetPreferredValues(content, Width - 2f * Padding, 0f);
            root.sizeDelta = new Vector2(Width, preferred.y + 2f * Padding);

            Canvas rootCanvas = canvas != null ? canvas.rootCanvas : null;
            // Screen Space Overlay canvases need a null camera for the conversion; other modes use
            // the canvas's world camera.
            Camera camera = rootCanvas != null && rootCanvas.renderMode != RenderMode.ScreenSpaceOverlay ? rootCanvas.worldCamera : null;
            RectTransform parent = (RectTransform)root.parent;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, Input.mousePosition, camera, out Vector2 local))
            {
                Vector2 position = local + Offset;
                Rect bounds = parent.rect;
                // With the top-left pivot, x is capped so the right edge stays inside and y is
                // held so the bottom edge stays inside. For example, with xMax 500 and width 300,
                // a mouse at local x 400 gives 418, which is capped to 200.
                position.x = Mathf.Min(position.x, bounds.xMax - root.sizeDelta.x);
                position.y = Mathf.Max(position.y, bounds.yMin + root.sizeDelta.y);
                root.anchoredPosition = position;
            }
        }
    }

    /// <summary>Attach to a UI element to show <see cref="MagicTooltip"/> while hovered.</summary>
    internal class HoverTip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Returns (title, body); the default gives an empty tooltip until the owner assigns its
        /// own.
        /// </summary>
        public Func<(string, string)> Content = () => ("", "");

        public void OnPointerEnter(PointerEventData eventData)
        {
            MagicTooltip.Show(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            MagicTooltip.Hide(this);
        }

        /// <summary>
        /// Disabling fires no pointer exit, so this closes the tooltip if this control owned it.
        /// </summary>
        private void OnDisable()
        {
            MagicTooltip.Hide(this);
        }
    }
}
