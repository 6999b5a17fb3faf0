/*
 * Loads the English, Russian and German string tables embedded in the assembly into Jotunn's
 * localization, and looks up text through the game's Localization.
 */
using System.IO;
using System.Reflection;
using Jotunn.Managers;

namespace TalveBex
{
    internal static class Translations
    {
        private static readonly string[] Languages = { "English", "Russian", "German" };

        public static void Load()
        {
            var localization = LocalizationManager.Instance.GetLocalization();
            Assembly assembly = Assembly.GetExecutingAssembly();
            string root = assembly.GetName().Name;
            foreach (string lang in Languages)
            {
                // Resource names follow "<assembly name>.Translations.<language>.strings.json". A
                // missing table is warned about and skipped, and the others still load.
                string resource = root + ".Translations." + lang + ".strings.json";
                using (Stream stream = assembly.GetManifestResourceStream(resource))
                {
                    if (stream == null)
                    {
                        Jotunn.Logger.LogWarning($"Не нашёл перевод {resource}");
                        continue;
                    }
                    using (var reader = new StreamReader(stream))
                        localization.AddJsonFile(lang, reader.ReadToEnd());
                }
            }
        }

        /// <summary>
        /// Replaces "$" tokens such as "$garlavan_free" with the text for the current language.
        /// </summary>
        public static string Get(string text) => Localization.instance.Localize(text);
    }
}
