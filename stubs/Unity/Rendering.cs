// Stand-in for the Unity engine (textures, sprites, shaders, materials, renderers, lights, gradients): plain, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine;

public class Texture : Object
{
    public int width { get; protected set; }
    public int height { get; protected set; }
    public bool isReadable { get; set; } = true; // host-facing setter: a GPU-only texture is not readable
}

public class Texture2D : Texture
{
    private Color[] m_pixels;

    public Texture2D(int width, int height) => (this.width, this.height, m_pixels) = (width, height, new Color[width * height]);

    // Rows from the bottom up.
    public Color[] GetPixels() => (Color[])Readable().Clone();
    public void Apply() => Readable();

    public void SetPixels(Color[] colors)
    {
        if (colors.Length != Readable().Length)
            throw new ArgumentException("SetPixels: wrong number of colours");
        colors.CopyTo(m_pixels, 0);
    }

    private Color[] Readable() => isReadable ? m_pixels
        : throw new UnityException("Texture '" + name + "' is not readable");
}

public enum SpriteMeshType { FullRect, Tight }

public sealed class Sprite : Object
{
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    public Vector4 border { get; private set; }

    /// <summary>
    /// Of the arguments, only the texture, rect and border are kept: pivot, pixelsPerUnit, extrude
    /// and meshType are ignored. A Unity sprite records its pivot and pixels per unit.
    /// </summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
                                SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
        => new Sprite { texture = texture, rect = rect, border = border, name = texture != null ? texture.name : "" };
}

public sealed class Shader : Object
{
    private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
    private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
    private (int id, ShaderPropertyType type)[] m_properties;

    private Shader() { }

    public static int PropertyToID(string name) => ids.TryGetValue(name, out int id) ? id : ids[name] = ids.Count + 1;
    public static Shader Find(string name) => shaders.TryGetValue(name, out Shader s) ? s : null;

    // Host-facing: makes a shader with these properties, known to Find from then on.
    public static Shader Create(string name, params (string name, ShaderPropertyType type)[] properties)
        => shaders[name] = new Shader { name = name, m_properties = Array.ConvertAll(properties, p => (PropertyToID(p.name), p.type)) };

    public int GetPropertyCount() => m_properties.Length;
    public ShaderPropertyType GetPropertyType(int propertyIndex) => m_properties[propertyIndex].type;
    public int GetPropertyNameId(int propertyIndex) => m_properties[propertyIndex].id;
    internal bool Has(int id) => Array.Exists(m_properties, p => p.id == id);
}

public class Material : Object
{
    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

    public Material(Shader shader) => this.shader = shader;

    public Material(Material source)
    {
        (name, shader) = (source.name, source.shader);
        foreach (KeyValuePair<int, object> pair in source.m_values)
            m_values[pair.Key] = pair.Value;
    }

    public Shader shader { get; set; }
    public bool HasProperty(int nameID) => shader != null && shader.Has(nameID);
    public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
    public Texture GetTexture(int nameID) => m_values.TryGetValue(nameID, out object v) ? v as Texture : null;
    public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
    public void SetTexture(int nameID, Texture value) => m_values[nameID] = value;
    public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
    /// <summary>
    /// A property that was never set gives default, a transparent black, here. Unity returns the
    /// value the shader declares for that property.
    /// </summary>
    public Color GetColor(int nameID) => m_values.TryGetValue(nameID, out object v) && v is Color c ? c : default;
    public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
    public void SetColor(int nameID, Color value) => m_values[nameID] = value;
    public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
}

public class Renderer : Component
{
    private Material[] m_materials = new Material[0];

    public Material[] sharedMaterials { get => (Material[])m_materials.Clone(); set => m_materials = (Material[])value.Clone(); }
    public Material sharedMaterial { get => m_materials.Length > 0 ? m_materials[0] : null; set => m_materials = new[] { value }; }
}

public class MeshRenderer : Renderer { }

public class TrailRenderer : Renderer
{
    public Gradient colorGradient { get; set; } = new Gradient();
}

public class LineRenderer : Renderer
{
    public Gradient colorGradient { get; set; } = new Gradient();
}

public sealed class CanvasRenderer : Component { }

public sealed class Light : Behaviour
{
    public Color color { get; set; } = Color.white;
    public float range { get; set; } = 10f;
}

public enum GradientMode { Blend, Fixed }

public struct GradientColorKey
{
    public Color color;
    public float time;

    public GradientColorKey(Color col, float time) => (color, this.time) = (col, time);
}

public struct GradientAlphaKey
{
    public float alpha, time;

    public GradientAlphaKey(float alpha, float time) => (this.alpha, this.time) = (alpha, time);
}

[Serializable]
public class Gradient
{
    private GradientColorKey[] m_colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
    private GradientAlphaKey[] m_alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

    public GradientMode mode { get; set; }
    // Keys go in and come out as copies.
    public GradientColorKey[] colorKeys { get => (GradientColorKey[])m_colorKeys.Clone(); set => m_colorKeys = (GradientColorKey[])value.Clone(); }
    public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])m_alphaKeys.Clone(); set => m_alphaKeys = (GradientAlphaKey[])value.Clone(); }
    public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) => (this.colorKeys, this.alphaKeys) = (colorKeys, alphaKeys);
}
