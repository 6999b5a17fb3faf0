// Stand-in for the Unity engine (UnityEngine.Rendering.ShaderPropertyType): plain, nothing is drawn.
namespace UnityEngine.Rendering;

public enum ShaderPropertyType { Color, Vector, Float, Texture }
