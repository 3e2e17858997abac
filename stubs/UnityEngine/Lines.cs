// Stand-in for the Unity engine's line and trail renderers and colour gradients: storage only, nothing is drawn.
namespace UnityEngine;

public class LineRenderer : Renderer
{
    Vector3[] m_positions = new Vector3[0];

    public bool loop { get; set; }
    public bool useWorldSpace { get; set; } = true;
    public float widthMultiplier { get; set; } = 1f;
    public Color startColor { get; set; } = Color.white;
    public Color endColor { get; set; } = Color.white;

    public int positionCount
    {
        get => m_positions.Length;
        set => System.Array.Resize(ref m_positions, value);
    }

    public void SetPosition(int index, Vector3 position) => m_positions[index] = position;
}

public class TrailRenderer : Renderer
{
    public Gradient colorGradient { get; set; }
}

public enum GradientMode { Blend = 0 }

public struct GradientColorKey
{
    public Color color;
    public float time;

    public GradientColorKey(Color col, float time)
    {
        color = col;
        this.time = time;
    }
}

public struct GradientAlphaKey
{
    public float alpha;
    public float time;

    public GradientAlphaKey(float alpha, float time)
    {
        this.alpha = alpha;
        this.time = time;
    }
}

public class Gradient
{
    public GradientColorKey[] colorKeys { get; set; } = new GradientColorKey[0];
    public GradientAlphaKey[] alphaKeys { get; set; } = new GradientAlphaKey[0];
    public GradientMode mode { get; set; }

    public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
    {
        // Both arrays are kept by reference here, so later changes to them show in the gradient;
        // Unity copies the keys into the gradient.
        this.colorKeys = colorKeys;
        this.alphaKeys = alphaKeys;
    }
}
