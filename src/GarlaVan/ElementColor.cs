/*
 * Gives the hue and saturation values for each staff element by its name. An unknown name logs a
 * warning and gets the same values as Fire.
 */
namespace GarlaVan
{
    internal struct ElementColor
    {
        public float Hue, MinSaturation, MaxSaturation, TrailHue, TrailSaturation;

        /// <summary>
        /// A MaxSaturation left at 0, as for Fire, Poison, Water and Arcane, means full saturation
        /// 1; only Earth and Ice set a cap.
        /// </summary>
        public float Max => MaxSaturation > 0 ? MaxSaturation : 1f;

        public static ElementColor For(string element)
        {
            switch (element)
            {
                case "Fire":    return new ElementColor { Hue = 0f,   MinSaturation = 0.85f, TrailHue = 0.05f, TrailSaturation = 0.8f };
                case "Poison":  return new ElementColor { Hue = 0.30f, MinSaturation = 0.7f,  TrailHue = 0.27f, TrailSaturation = 0.45f };
                case "Water":   return new ElementColor { Hue = 0.60f, MinSaturation = 0.75f, TrailHue = 0.54f, TrailSaturation = 0.4f };
                case "Earth":   return new ElementColor { Hue = 0.08f, MinSaturation = 0.55f, MaxSaturation = 0.8f, TrailHue = 0.10f, TrailSaturation = 0.35f };
                case "Ice":     return new ElementColor { Hue = 0.53f, MinSaturation = 0.25f, MaxSaturation = 0.45f, TrailHue = 0.52f, TrailSaturation = 0.15f };
                case "Arcane":  return new ElementColor { Hue = 0.78f, MinSaturation = 0.7f,  TrailHue = 0.82f, TrailSaturation = 0.45f };
                // The fallback values repeat the Fire case exactly.
                default: Jotunn.Logger.LogWarning($"Нет цвета для стихии {element} — беру красный");
                    return new ElementColor { Hue = 0f, MinSaturation = 0.85f, TrailHue = 0.05f, TrailSaturation = 0.8f };
            }
        }
    }
}
