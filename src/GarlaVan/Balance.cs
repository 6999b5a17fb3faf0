/*
 * Turns the per-bench staff damage and eitr tables, stored in config as comma-separated text, into
 * arrays indexed by bench 1…7. Each parsed array is cached until its config text changes. Any bad
 * value makes the whole table fall back to the parsed defaults.
 */
using UnityEngine;

namespace GarlaVan
{
    /// <summary>
    /// Баланс посохов — открытые коэффициенты (в BepInEx/config).
    /// Чем выше жезловая скамья, тем сильнее базовый посох.
    /// </summary>
    internal static class Balance
    {
        public const string DefaultDamage = "16, 30, 45, 65, 85, 105, 125";
        public const string DefaultEitr = "8, 10, 12, 15, 18, 22, 26";
        public const float DefaultOverflowBonus = 5f;

        private static string damageText;
        private static string eitrText;
        private static float[] damage;
        private static float[] eitr;

        /// <summary>Урон базового посоха, по жезловой скамье 1…7.</summary>
        public static float Damage(int bench) => Get(ModConfig.TierDamage.Value, ref damageText, ref damage, FallbackDamage)[Clamp(bench)];

        /// <summary>Эйтр просто потраченного заряда, по жезловой скамье 1…7.</summary>
        public static float Eitr(int bench) => Get(ModConfig.TierEitr.Value, ref eitrText, ref eitr, FallbackEitr)[Clamp(bench)];

        public static float OverflowBonus => ModConfig.OverflowBonus.Value;

        private static int Clamp(int bench) => Mathf.Clamp(bench, 1, 7);

        /// <summary>
        /// Parses again only when the text differs from the last text seen, so a config edit takes
        /// effect on the next Damage or Eitr call.
        /// </summary>
        private static float[] Get(string text, ref string cachedText, ref float[] cached, float[] fallback)
        {
            if (cached == null || text != cachedText)
            {
                cachedText = text;
                cached = Parse(text, fallback);
            }
            return cached;
        }

        private static float[] Parse(string text, float[] fallback)
        {
            string[] parts = (text ?? "").Split(',');
            // Eight slots so that bench n reads index n; slot 0 stays at zero and Clamp never
            // selects it.
            var result = new float[8];
            // For example, "16, 30, 45" splits into 3 parts, so the fallback table is used instead
            // of a partial one.
            if (parts.Length != 7)
            {
                if (fallback != null)
                {
                    Jotunn.Logger.LogWarning($"Нужно 7 чисел через запятую, а не «{text}» — беру по умолчанию");
                }
                return fallback;
            }
            for (int i = 0; i < parts.Length; i++)
            {
                // Parsing uses the invariant culture, so "1.5" reads the same under any locale;
                // negative numbers are rejected like non-numbers.
                if (!float.TryParse(parts[i].Trim(), System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out float value) || value < 0)
                {
                    if (fallback != null)
                    {
                        Jotunn.Logger.LogWarning($"Не число: «{parts[i]}» в «{text}» — беру по умолчанию");
                    }
                    return fallback;
                }
                result[i + 1] = value;
            }
            return result;
        }

        /// <summary>
        /// These are parsed with a null fallback, so parsing the defaults logs no warnings.
        /// </summary>
        private static readonly float[] FallbackDamage = Parse(DefaultDamage, null);
        private static readonly float[] FallbackEitr = Parse(DefaultEitr, null);
    }
}
