using System.Collections.Generic;
using UnityEngine;

namespace GarlaVan
{
    /// <summary>Grey copies of effect textures, so a material's colour alone sets their hue.</summary>
    internal static class TextureRecolor
    {
        /// <summary>
        /// Null results are cached as well, so an unreadable texture is tried only once.
        /// </summary>
        private static readonly Dictionary<Texture, Texture2D> cache = new Dictionary<Texture, Texture2D>();

        /// <summary>Returns a grey copy that keeps each pixel's brightness and alpha, or null when the texture can't be read.</summary>
        public static Texture Gray(Texture texture)
        {
            if (cache.TryGetValue(texture, out Texture2D gray))
            {
                return gray;
            }
            Texture2D source = texture as Texture2D;
            if (source != null && source.isReadable)
            {
                Color[] pixels = source.GetPixels();
                for (int i = 0; i < pixels.Length; i++)
                {
                    float value = Mathf.Max(pixels[i].r, Mathf.Max(pixels[i].g, pixels[i].b));
                    pixels[i] = new Color(value, value, value, pixels[i].a);
                }
                gray = new Texture2D(source.width, source.height) { name = source.name + " (gray)" };
                gray.SetPixels(pixels);
                gray.Apply();
            }
            else
            {
                Jotunn.Logger.LogWarning($"Текстура {texture.name} не читается — оставляю как есть");
            }
            cache[texture] = gray;
            return gray;
        }
    }
}
