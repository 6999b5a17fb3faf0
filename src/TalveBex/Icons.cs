/*
 * Loads PNG icons embedded in the assembly as sprites and caches them by name, so each name is
 * read from the assembly only once.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Jotunn.Utils;
using UnityEngine;

namespace TalveBex
{
    internal static class Icons
    {
        private static readonly Dictionary<string, Sprite> cache = new Dictionary<string, Sprite>();

        public static Sprite Get(string name)
        {
            if (cache.TryGetValue(name, out Sprite sprite))
                return sprite;
            sprite = Load(name);
            if (sprite == null)
                Jotunn.Logger.LogWarning($"Иконка {name} не загрузилась");
            // Failures are cached as null too, so a missing icon is warned about and loaded only
            // once.
            cache[name] = sprite;
            return sprite;
        }

        private static Sprite Load(string name)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // A name such as "a/b" maps to the resource "<assembly name>.Assets.a.b.png".
            string resource = assembly.GetName().Name + ".Assets." + name.Replace("/", ".") + ".png";
            using (Stream stream = assembly.GetManifestResourceStream(resource))
            {
                if (stream == null)
                {
                    Jotunn.Logger.LogWarning($"Не нашёл ресурс {resource}");
                    return null;
                }
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                Texture2D texture = AssetUtils.LoadImage(data);
                if (texture == null)
                    return null;
                // The sprite covers the whole texture and has a centred pivot.
                return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }

        public static void LogResourceNames()
        {
            string[] names = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            // Logs every embedded resource name on a single line.
            Jotunn.Logger.LogInfo("Встроенные ресурсы: " + string.Join(", ", names));
        }
    }
}
