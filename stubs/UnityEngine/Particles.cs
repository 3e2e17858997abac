// Stand-in for the Unity engine's particle and audio components: settings are kept, nothing is simulated or played.
namespace UnityEngine;

public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3 }

public enum ParticleSystemRenderMode { Billboard = 0 }

public enum ParticleSystemShapeType { Circle = 10 }

public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }

public class ParticleSystem : Component
{
    public struct MinMaxCurve
    {
        public float constantMin;
        public float constantMax;

        public MinMaxCurve(float min, float max)
        {
            constantMin = min;
            constantMax = max;
        }

        public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant, constant);
    }

    public struct MinMaxGradient
    {
        public ParticleSystemGradientMode mode { get; }
        public Color color { get; }
        public Color colorMin { get; }
        public Color colorMax { get; }
        public Gradient gradient { get; }
        public Gradient gradientMin { get; }
        public Gradient gradientMax { get; }

        public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; this.color = colorMin = colorMax = color; }
        public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
        public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; }
        public MinMaxGradient(Gradient min, Gradient max) : this() { mode = ParticleSystemGradientMode.TwoGradients; gradientMin = min; gradientMax = max; }

        public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
    }

    // The modules are views of their system's settings, as in the engine: a copy writes into the system.
    public struct MainModule
    {
        internal ParticleSystem m_system;
        public bool loop { get => m_system.m_loop; set => m_system.m_loop = value; }
        public int maxParticles { get => m_system.m_maxParticles; set => m_system.m_maxParticles = value; }
        public ParticleSystemSimulationSpace simulationSpace { get => m_system.m_space; set => m_system.m_space = value; }
        public MinMaxGradient startColor { get => m_system.m_startColor; set => m_system.m_startColor = value; }
        public MinMaxCurve startLifetime { get => m_system.m_lifetime; set => m_system.m_lifetime = value; }
        public MinMaxCurve startSize { get => m_system.m_size; set => m_system.m_size = value; }
        public MinMaxCurve startSpeed { get => m_system.m_speed; set => m_system.m_speed = value; }
        public MinMaxCurve gravityModifier { get => m_system.m_gravity; set => m_system.m_gravity = value; }
    }

    public struct EmissionModule
    {
        internal ParticleSystem m_system;
        public bool enabled { get => m_system.m_emission; set => m_system.m_emission = value; }
        public MinMaxCurve rateOverTime { get => m_system.m_rate; set => m_system.m_rate = value; }
    }

    public struct ShapeModule
    {
        internal ParticleSystem m_system;
        public bool enabled { get => m_system.m_shape; set => m_system.m_shape = value; }
        public ParticleSystemShapeType shapeType { get => m_system.m_shapeType; set => m_system.m_shapeType = value; }
        public float radius { get => m_system.m_radius; set => m_system.m_radius = value; }
        public float radiusThickness { get => m_system.m_thickness; set => m_system.m_thickness = value; }
    }

    public struct ColorOverLifetimeModule
    {
        internal ParticleSystem m_system;
        public bool enabled { get => m_system.m_colorOverLifetime; set => m_system.m_colorOverLifetime = value; }
        public MinMaxGradient color { get => m_system.m_lifetimeColor; set => m_system.m_lifetimeColor = value; }
    }

    bool m_loop = true, m_emission = true, m_shape = true, m_colorOverLifetime;
    int m_maxParticles = 1000;
    ParticleSystemSimulationSpace m_space;
    MinMaxGradient m_startColor = Color.white, m_lifetimeColor = Color.white;
    MinMaxCurve m_lifetime = 5f, m_size = 1f, m_speed = 5f, m_gravity = 0f, m_rate = 10f;
    ParticleSystemShapeType m_shapeType;
    float m_radius = 1f, m_thickness = 1f;

    public MainModule main => new MainModule { m_system = this };
    public EmissionModule emission => new EmissionModule { m_system = this };
    public ShapeModule shape => new ShapeModule { m_system = this };
    public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule { m_system = this };

    /// <summary>
    /// Empty here, so no particles are ever emitted, unlike Unity, where Play starts the system
    /// emitting.
    /// </summary>
    public void Play() { }

    /// <summary>
    /// Does nothing in this stub, while Unity's Clear removes every live particle of the system.
    /// </summary>
    public void Clear() { }
}

public class ParticleSystemRenderer : Renderer
{
    public ParticleSystemRenderMode renderMode { get; set; }
}

/// <summary>
/// Has no members in this stub, unlike Unity's AudioSource, which carries a clip, volume and Play.
/// </summary>
public class AudioSource : Behaviour { }
