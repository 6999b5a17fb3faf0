/*
 * Makes element-coloured variants of effect prefabs. CloneEffects copies each entry of an
 * EffectList and points the copy at a clone from ClonePrefab. ClonePrefab reuses a prefab already
 * registered under the requested name; otherwise it clones, runs the optional prepare callback,
 * tints through Apply and registers the result. Apply walks every particle system, renderer
 * material, trail or line gradient and light under the object, replacing the hue and clamping the
 * saturation while keeping value and alpha. Children named in NotTinted are left alone. Materials
 * are copied before they are shifted, so the source prefab's materials stay as they were.
 * ScaleVisual is a separate resize helper.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.Rendering;

namespace GarlaVan
{
    /// <summary>
    /// Clones vanilla effect prefabs and shifts their particles, materials, trails and lights
    /// to an element's hue.
    /// </summary>
    internal static class Recolor
    {
        /// <summary>
        /// Object.MemberwiseClone is protected, so reflection lets ShallowCopy copy any class
        /// instance: fields are copied and the objects they reference are shared.
        /// </summary>
        private static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly int MainTex = Shader.PropertyToID("_MainTex");

        /// <summary>Child objects left in their original colours.</summary>
        private static readonly HashSet<string> NotTinted = new HashSet<string> { "Chunks" };

        /// <summary>
        /// Of these streams, only those in Color mode hold colours that Apply shifts.
        /// </summary>
        private static readonly ParticleSystemCustomData[] CustomStreams = new ParticleSystemCustomData[]
        {
            ParticleSystemCustomData.Custom1,
            ParticleSystemCustomData.Custom2
        };

        /// <summary>
        /// A null input returns null without invoking the clone.
        /// </summary>
        public static T ShallowCopy<T>(T obj) where T : class
        {
            if (obj != null)
            {
                return (T)CloneMethod.Invoke(obj, null);
            }
            return default(T);
        }

        /// <summary>Returns the already registered clone by that name, or clones, prepares, tints and registers a new one.</summary>
        public static GameObject ClonePrefab(GameObject original, string name, ElementColor? color, Action<GameObject> prepare = null)
        {
            if (original == null)
            {
                return null;
            }

            // The name acts as a cache key: a later call with the same name returns the first
            // clone, even if it passes a different colour or prepare callback.
            GameObject existing = PrefabManager.Instance.GetPrefab(name);
            if (existing != null)
            {
                return existing;
            }

            GameObject clone = PrefabManager.Instance.CreateClonedPrefab(name, original);
            // Prepare runs before tinting, so anything it adds or changes is tinted too.
            prepare?.Invoke(clone);
            if (color.HasValue)
            {
                Apply(clone, color.Value.Hue, color.Value.MinSaturation, color.Value.Max);
            }
            PrefabManager.Instance.AddPrefab(clone);
            return clone;
        }

        public static EffectList CloneEffects(EffectList list, string prefix, ElementColor? color, Action<GameObject> prepare = null)
        {
            EffectList result = new EffectList();
            if (list == null || list.m_effectPrefabs == null)
            {
                return result;
            }

            List<EffectList.EffectData> effects = new List<EffectList.EffectData>();
            foreach (EffectList.EffectData effect in list.m_effectPrefabs)
            {
                if (effect == null)
                {
                    continue;
                }
                // The copy keeps the entry's other settings and only gets a new prefab, so the
                // source list is left as it was.
                EffectList.EffectData copy = ShallowCopy(effect);
                if (effect.m_prefab != null)
                {
                    // The clone's name is prefix_original; prefix "Frost" and prefab "vfx_hit"
                    // give "Frost_vfx_hit".
                    copy.m_prefab = ClonePrefab(effect.m_prefab, prefix + "_" + effect.m_prefab.name, color, prepare);
                }
                effects.Add(copy);
            }
            result.m_effectPrefabs = effects.ToArray();
            return result;
        }

        public static void ScaleVisual(GameObject go, float factor)
        {
            // A factor of 1 changes nothing.
            if (Mathf.Approximately(factor, 1f))
            {
                return;
            }

            // A projectile's own scale would change its collider too, so only its children grow.
            if (go.GetComponent<Projectile>() != null)
            {
                foreach (Transform child in go.transform)
                {
                    child.localScale *= factor;
                }
            }
            else
            {
                go.transform.localScale *= factor;
            }

            foreach (ParticleSystem particles in go.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = particles.main;
                // Hierarchy mode makes particles follow the scale of parent transforms as well as
                // their own, so they grow with the object.
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }
            foreach (Light light in go.GetComponentsInChildren<Light>(true))
            {
                // Light range does not follow transform scale, so it is multiplied separately.
                light.range *= factor;
            }
        }

        public static void Apply(GameObject go, float hue, float minSaturation, float maxSaturation = 1f)
        {
            foreach (ParticleSystem particles in go.GetComponentsInChildren<ParticleSystem>(true))
            {
                if (Skip(particles.transform))
                {
                    continue;
                }

                ParticleSystem.MainModule main = particles.main;
                // The start colour is always shifted; colour over lifetime and custom data are
                // shifted only when their modules are enabled.
                main.startColor = Shift(main.startColor, hue, minSaturation, maxSaturation);

                ParticleSystem.ColorOverLifetimeModule colorOverLifetime = particles.colorOverLifetime;
                if (colorOverLifetime.enabled)
                {
                    colorOverLifetime.color = Shift(colorOverLifetime.color, hue, minSaturation, maxSaturation);
                }

                ParticleSystem.CustomDataModule customData = particles.customData;
                if (customData.enabled)
                {
                    foreach (ParticleSystemCustomData stream in CustomStreams)
                    {
                        if (customData.GetMode(stream) == ParticleSystemCustomDataMode.Color)
                        {
                            customData.SetColor(stream, Shift(customData.GetColor(stream), hue, minSaturation, maxSaturation));
                        }
                    }
                }
            }

            foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
            {
                if (Skip(renderer.transform))
                {
                    continue;
                }

                // sharedMaterials hands back an array, so the shifted copies take effect only once
                // the array is assigned back.
                Material[] materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (materials[i] != null)
                    {
                        materials[i] = ShiftMaterial(materials[i], hue, minSaturation, maxSaturation);
                    }
                }
                renderer.sharedMaterials = materials;

                // Trail and line renderers also carry their own colour gradients beyond their
                // materials.
                if (renderer is TrailRenderer trail)
                {
                    trail.colorGradient = Shift(trail.colorGradient, hue, minSaturation, maxSaturation);
                }
                else if (renderer is LineRenderer line)
                {
                    line.colorGradient = Shift(line.colorGradient, hue, minSaturation, maxSaturation);
                }
            }

            foreach (Light light in go.GetComponentsInChildren<Light>(true))
            {
                light.color = Shift(light.color, hue, minSaturation, maxSaturation);
            }
        }

        private static Material ShiftMaterial(Material original, float hue, float minSaturation, float maxSaturation)
        {
            // Strips the suffix before adding it, so tinting an already tinted material keeps a
            // single " (valbedex)".
            Material material = new Material(original) { name = original.name.Replace(" (valbedex)", "") + " (valbedex)" };
            Shader shader = material.shader;

            // The main texture is swapped for TextureRecolor.Gray's result when that result is
            // non-null; otherwise the copied texture stays.
            if (material.HasProperty(MainTex) && material.GetTexture(MainTex) != null)
            {
                Texture gray = TextureRecolor.Gray(material.GetTexture(MainTex));
                if (gray != null)
                {
                    material.SetTexture(MainTex, gray);
                }
            }

            // Every colour-typed property of the shader is shifted, whatever its name.
            for (int i = 0; i < shader.GetPropertyCount(); i++)
            {
                if (shader.GetPropertyType(i) == ShaderPropertyType.Color)
                {
                    int id = shader.GetPropertyNameId(i);
                    material.SetColor(id, Shift(material.GetColor(id), hue, minSaturation, maxSaturation));
                }
            }
            return material;
        }

        private static bool Skip(Transform t)
        {
            return NotTinted.Contains(t.name);
        }

        /// <summary>
        /// Sets the hue, clamps saturation into [min, max], and keeps value and alpha; HDR output
        /// allows channels above 1. Pure red with hue 0.6 and minimum 0.5 keeps saturation 1,
        /// giving HSV (0.6, 1, 1). Grey (0.5, 0.5, 0.5) has saturation 0, which is raised to 0.5,
        /// so grey is tinted too.
        /// </summary>
        public static Color Shift(Color c, float hue, float minSaturation, float maxSaturation = 1f)
        {
            Color.RGBToHSV(c, out float _, out float saturation, out float value);
            Color shifted = Color.HSVToRGB(hue, Mathf.Clamp(saturation, minSaturation, maxSaturation), value, true);
            shifted.a = c.a;
            return shifted;
        }

        private static Gradient Shift(Gradient g, float hue, float minSaturation, float maxSaturation)
        {
            if (g == null)
            {
                return null;
            }

            // colorKeys is a copy, so the shifted keys go into a new Gradient with the original
            // alpha keys and blend mode.
            GradientColorKey[] keys = g.colorKeys;
            for (int i = 0; i < keys.Length; i++)
            {
                keys[i].color = Shift(keys[i].color, hue, minSaturation, maxSaturation);
            }
            Gradient shifted = new Gradient { mode = g.mode };
            shifted.SetKeys(keys, g.alphaKeys);
            return shifted;
        }

        /// <summary>
        /// Each gradient mode keeps its own shape. The single-gradient constructor yields Gradient
        /// mode, so RandomColor is set again afterwards; any other mode is returned unchanged.
        /// </summary>
        private static ParticleSystem.MinMaxGradient Shift(ParticleSystem.MinMaxGradient g, float hue, float min, float max)
        {
            switch (g.mode)
            {
                case ParticleSystemGradientMode.Color:
                    return new ParticleSystem.MinMaxGradient(Shift(g.color, hue, min, max));
                case ParticleSystemGradientMode.TwoColors:
                    return new ParticleSystem.MinMaxGradient(Shift(g.colorMin, hue, min, max), Shift(g.colorMax, hue, min, max));
                case ParticleSystemGradientMode.Gradient:
                    return new ParticleSystem.MinMaxGradient(Shift(g.gradient, hue, min, max));
                case ParticleSystemGradientMode.TwoGradients:
                    return new ParticleSystem.MinMaxGradient(Shift(g.gradientMin, hue, min, max), Shift(g.gradientMax, hue, min, max));
                case ParticleSystemGradientMode.RandomColor:
                    return new ParticleSystem.MinMaxGradient(Shift(g.gradient, hue, min, max)) { mode = ParticleSystemGradientMode.RandomColor };
                default:
                    return g;
            }
        }
    }
}
