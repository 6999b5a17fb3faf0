/*
 * Shows rising, swaying sparks over a UI button while the pointer is over it and Allowed is true.
 * The pointer enter and exit handlers only set a hovered flag. On its first Update the component
 * creates an overlay stretched over the button; after that it spawns sparks at a fixed rate and
 * animates each active spark by its age. Up to 20 spark objects are pooled and reused once hidden,
 * and disabling the component hides them all. Timing uses unscaled delta time, so the sparks keep
 * moving while the game's time scale is zero.
 */
using System;
using System.Collections.Generic;
using TalveBex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GarlaVan
{
    internal class UISparks : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private class Spark
        {
            public RectTransform Rect;
            public Image Image;
            /// <summary>
            /// Normalised position, converted in Update into a pixel offset from the button's
            /// centre.
            /// </summary>
            public Vector2 Pos; // 0…1 внутри области
            public float Speed;
            public float Sway;
            public float Phase;
            public float Size;
            public float Life;
            public float Age;
        }

        private const int MaxSparks = 20;
        private const float SpawnPerSecond = 22f;

        /// <summary>Цвет искр — цвет своей кнопки.</summary>
        public Color Color = Color.white;

        /// <summary>Под курсором не «своя» кнопка — искр нет.</summary>
        public bool Allowed = true;

        /// <summary>
        /// Static, so the sprite is loaded once and shared by every button.
        /// </summary>
        private static Sprite sprite;
        private RectTransform area;
        private readonly List<Spark> sparks = new List<Spark>();
        private bool hovered;
        private float spawnTimer;

        public void OnPointerEnter(PointerEventData eventData) { hovered = true; }
        public void OnPointerExit(PointerEventData eventData) { hovered = false; }

        /// <summary>
        /// Hiding the sparks and clearing hovered means a re-enabled button starts empty even if no
        /// exit event arrived.
        /// </summary>
        private void OnDisable()
        {
            hovered = false;
            foreach (var s in sparks)
            {
                s.Rect.gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            if (area == null)
            {
                Init();
            }

            float dt = Time.unscaledDeltaTime;
            Vector2 size = ((RectTransform)transform).rect.size;

            if (hovered && Allowed)
            {
                // Fractional accumulator: at 60 fps, 22 per second adds about 0.37 a frame, so a
                // spark appears every 2–3 frames, and a long frame can spawn several.
                spawnTimer += dt * SpawnPerSecond;
                while (spawnTimer >= 1f)
                {
                    spawnTimer -= 1f;
                    SpawnOne();
                }
            }
            else
            {
                // Reset so that hovering again does not release a burst from leftover time.
                spawnTimer = 0f;
            }

            foreach (var s in sparks)
            {
                if (!s.Rect.gameObject.activeSelf)
                {
                    continue;
                }
                s.Age += dt;
                if (s.Age >= s.Life)
                {
                    s.Rect.gameObject.SetActive(false);
                    continue;
                }
                float t = s.Age / s.Life;
                s.Pos.y += s.Speed * dt;
                float x = s.Pos.x + Mathf.Sin(s.Phase + s.Age * 5f) * s.Sway;
                // Subtracting 0.5 converts from the bottom-left-based fraction to the centre
                // anchor; e.g. x 0.92 on a 200-pixel-wide button is 84 pixels right of centre.
                s.Rect.anchoredPosition = new Vector2((x - 0.5f) * size.x, (s.Pos.y - 0.5f) * size.y);
                // Size is a fraction of button height and shrinks to 40% of it by the end of life.
                float px = s.Size * size.y * (1f - 0.6f * t); // усыхает к концу
                s.Rect.sizeDelta = new Vector2(px, px);
                // Alpha rises from 0 to 1 over the first 15% of life, then falls linearly to 0;
                // e.g. t = 0.575 gives 0.5.
                float a = t < 0.15f ? t / 0.15f : 1f - (t - 0.15f) / 0.85f; // вспышка → затухание
                s.Image.color = new Color(Color.r, Color.g, Color.b, a * 0.9f);
            }
        }

        private void Init()
        {
            if (sprite == null)
            {
                sprite = Icons.Get("MagicBench/spark");
            }
            // The overlay is a child of the button, and every spark is parented under it.
            area = MagicPanel.NewRect("Sparks", transform);
            MagicPanel.Stretch(area);
            area.SetAsLastSibling(); // поверх фона кнопки
        }

        private void SpawnOne()
        {
            // A hidden spark is reused first; if none is free and the pool holds 20, this spawn is
            // skipped.
            Spark s = sparks.Find(x => !x.Rect.gameObject.activeSelf);
            if (s == null)
            {
                if (sparks.Count >= MaxSparks)
                {
                    return;
                }
                var rect = MagicPanel.NewRect("Spark", area);
                rect.anchorMin = new Vector2(0.5f, 0.5f);
                rect.anchorMax = new Vector2(0.5f, 0.5f);
                var img = rect.gameObject.AddComponent<Image>();
                img.sprite = sprite;
                // Sparks do not catch pointer raycasts.
                img.raycastTarget = false;
                s = new Spark { Rect = rect, Image = img };
                sparks.Add(s);
            }
            s.Pos = new Vector2(UnityEngine.Random.Range(0.08f, 0.92f), UnityEngine.Random.Range(0.05f, 0.45f));
            s.Speed = UnityEngine.Random.Range(0.35f, 0.8f);
            s.Sway = UnityEngine.Random.Range(0.005f, 0.02f);
            s.Phase = UnityEngine.Random.Range(0f, 6.28f);
            s.Size = UnityEngine.Random.Range(0.06f, 0.13f);
            s.Life = UnityEngine.Random.Range(0.7f, 1.3f);
            s.Age = 0f;
            // Starts invisible; Update fades it in on the next frame.
            s.Image.color = new Color(Color.r, Color.g, Color.b, 0f);
            s.Rect.gameObject.SetActive(true);
        }
    }
}
