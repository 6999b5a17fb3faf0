// Stand-in for the Unity engine (UnityEngine.ParticleSystem and its modules): plain, nothing is drawn or simulated.
namespace UnityEngine;

public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
public enum ParticleSystemCustomData { Custom1, Custom2 }
public enum ParticleSystemCustomDataMode { Disabled, Vector, Color }
public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }

public sealed class ParticleSystemRenderer : Renderer { }

// The modules are views: structs that read and write through to their ParticleSystem.
public sealed class ParticleSystem : Component
{
    private MinMaxGradient m_startColor = new MinMaxGradient(Color.white);
    private ParticleSystemScalingMode m_scalingMode = ParticleSystemScalingMode.Local;
    private bool m_colorOverLifetimeEnabled;
    private MinMaxGradient m_colorOverLifetime = new MinMaxGradient(new Gradient());
    private bool m_customDataEnabled;
    private ParticleSystemCustomDataMode[] m_customModes = new ParticleSystemCustomDataMode[2];
    private MinMaxGradient[] m_customColors = { new MinMaxGradient(Color.white), new MinMaxGradient(Color.white) };

    public MainModule main => new MainModule { ps = this };
    public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule { ps = this };
    public CustomDataModule customData => new CustomDataModule { ps = this };

    public struct MainModule
    {
        internal ParticleSystem ps;

        public MinMaxGradient startColor { get => ps.m_startColor; set => ps.m_startColor = value; }
        public ParticleSystemScalingMode scalingMode { get => ps.m_scalingMode; set => ps.m_scalingMode = value; }
    }

    public struct ColorOverLifetimeModule
    {
        internal ParticleSystem ps;

        public bool enabled { get => ps.m_colorOverLifetimeEnabled; set => ps.m_colorOverLifetimeEnabled = value; }
        public MinMaxGradient color { get => ps.m_colorOverLifetime; set => ps.m_colorOverLifetime = value; }
    }

    public struct CustomDataModule
    {
        internal ParticleSystem ps;

        public bool enabled { get => ps.m_customDataEnabled; set => ps.m_customDataEnabled = value; }
        public ParticleSystemCustomDataMode GetMode(ParticleSystemCustomData stream) => ps.m_customModes[(int)stream];
        public void SetMode(ParticleSystemCustomData stream, ParticleSystemCustomDataMode mode) => ps.m_customModes[(int)stream] = mode;
        public MinMaxGradient GetColor(ParticleSystemCustomData stream) => ps.m_customColors[(int)stream];
        public void SetColor(ParticleSystemCustomData stream, MinMaxGradient gradient) => ps.m_customColors[(int)stream] = gradient;
    }

    // One colour, two colours, one gradient or two gradients, as mode says.
    public struct MinMaxGradient
    {
        public ParticleSystemGradientMode mode;
        /// <summary>
        /// Here color and colorMax, like gradient and gradientMax, are separate fields. In Unity,
        /// color reads and writes colorMax and gradient reads and writes gradientMax, so a value
        /// set under one name is visible under the other there but not here.
        /// </summary>
        public Color color, colorMin, colorMax;
        public Gradient gradient, gradientMin, gradientMax;

        public MinMaxGradient(Color color) : this() => (mode, this.color) = (ParticleSystemGradientMode.Color, color);
        public MinMaxGradient(Color min, Color max) : this() => (mode, colorMin, colorMax) = (ParticleSystemGradientMode.TwoColors, min, max);
        public MinMaxGradient(Gradient gradient) : this() => (mode, this.gradient) = (ParticleSystemGradientMode.Gradient, gradient);
        public MinMaxGradient(Gradient min, Gradient max) : this() => (mode, gradientMin, gradientMax) = (ParticleSystemGradientMode.TwoGradients, min, max);
        public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
    }
}
