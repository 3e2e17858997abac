// Stand-in for the Unity engine's maths types (vectors, quaternions, colours, rects, bounds, Mathf, Random).
using System;
using System.Globalization;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y) { this.x = x; this.y = y; }

    public static Vector2 zero => new(0f, 0f);
    public static Vector2 one => new(1f, 1f);
    public static Vector2 right => new(1f, 0f);

    public float magnitude => MathF.Sqrt(x * x + y * y);

    public static float Distance(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y).magnitude;

    public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);

    public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
    {
        t = Mathf.Clamp01(t);
        return new(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
    }

    public override string ToString() => ToString("F2");
    public string ToString(string format) => $"({F(x, format)}, {F(y, format)})";
    internal static string F(float v, string format) => v.ToString(format, CultureInfo.InvariantCulture);
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    public float this[int index]
    {
        // Any index other than 0 or 1 reads or writes z here, whereas Unity throws
        // IndexOutOfRangeException for an index outside 0..2.
        get => index == 0 ? x : index == 1 ? y : z;
        set { if (index == 0) x = value; else if (index == 1) y = value; else z = value; }
    }

    public static Vector3 zero => new(0f, 0f, 0f);
    public static Vector3 one => new(1f, 1f, 1f);
    public static Vector3 up => new(0f, 1f, 0f);
    public static Vector3 forward => new(0f, 0f, 1f);
    public static Vector3 down => new(0f, -1f, 0f);
    public static Vector3 back => new(0f, 0f, -1f);
    public static Vector3 right => new(1f, 0f, 0f);

    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public float sqrMagnitude => x * x + y * y + z * z;

    public Vector3 normalized { get { var m = magnitude; return m > 1e-5f ? this * (1f / m) : zero; } }

    public void Normalize() => this = normalized;

    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
    internal static Vector3 Min(Vector3 a, Vector3 b) => new(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z));
    internal static Vector3 Max(Vector3 a, Vector3 b) => new(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

    public override bool Equals(object o) => o is Vector3 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() => ToString("F2");
    public string ToString(string format) => $"({Vector2.F(x, format)}, {Vector2.F(y, format)}, {Vector2.F(z, format)})";
}

public struct Vector3Int
{
    public int x, y, z;

    public Vector3Int(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
}

public struct Vector4
{
    public float x, y, z, w;

    internal Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    internal static Vector4 zero => new(0f, 0f, 0f, 0f);

    public override string ToString() => $"({Vector2.F(x, "F2")}, {Vector2.F(y, "F2")}, {Vector2.F(z, "F2")}, {Vector2.F(w, "F2")})";
}

public struct Quaternion
{
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity => new(0f, 0f, 0f, 1f);

    /// <summary>Rotation by z degrees around Z, then x around X, then y around Y.</summary>
    public static Quaternion Euler(float x, float y, float z)
    {
        float hx = x * Mathf.Deg2Rad * 0.5f, hy = y * Mathf.Deg2Rad * 0.5f, hz = z * Mathf.Deg2Rad * 0.5f;
        var qx = new Quaternion(MathF.Sin(hx), 0f, 0f, MathF.Cos(hx));
        var qy = new Quaternion(0f, MathF.Sin(hy), 0f, MathF.Cos(hy));
        var qz = new Quaternion(0f, 0f, MathF.Sin(hz), MathF.Cos(hz));
        return qy * qx * qz;
    }

    public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

    /// <summary>
    /// This stub only lets code inside the library read eulerAngles; in Unity the property is
    /// public and can also be set.
    /// </summary>
    internal Vector3 eulerAngles
    {
        get
        {
            float sinX = 2f * (w * x - y * z);
            float ex, ey, ez;
            if (MathF.Abs(sinX) < 0.99999f)
            {
                ex = MathF.Asin(sinX);
                ey = MathF.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y));
                ez = MathF.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z));
            }
            else
            {
                ex = MathF.CopySign(MathF.PI / 2f, sinX);
                ey = MathF.Atan2(-2f * (x * z - w * y), 1f - 2f * (y * y + z * z));
                ez = 0f;
            }
            return new Vector3(Deg(ex), Deg(ey), Deg(ez));
        }
    }

    static float Deg(float rad)
    {
        float d = rad * Mathf.Rad2Deg % 360f;
        if (d < 0f) d += 360f;
        return d >= 359.9999f ? 0f : d + 0f;
    }

    public static Quaternion Inverse(Quaternion q)
    {
        float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
        if (n <= 0f) return identity;
        return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
    }

    /// <summary>The rotation t of the way from a to b along the shorter arc (t clamped to 0..1).</summary>
    public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
    {
        t = Mathf.Clamp01(t);
        float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        if (dot < 0f) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); dot = -dot; }
        float wa = 1f - t, wb = t;
        if (dot < 0.9995f)
        {
            float angle = MathF.Acos(dot), sin = MathF.Sin(angle);
            wa = MathF.Sin((1f - t) * angle) / sin;
            wb = MathF.Sin(t * angle) / sin;
        }
        var q = new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
        float n = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
        return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
    }

    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
        var f = forward.normalized;
        if (f.sqrMagnitude < 1e-10f) return identity;
        var r = Vector3.Cross(upwards, f);
        if (r.sqrMagnitude < 1e-10f) r = Vector3.Cross(MathF.Abs(f.y) < 0.99f ? Vector3.up : Vector3.forward, f);
        r = r.normalized;
        var u = Vector3.Cross(f, r);
        float m00 = r.x, m10 = r.y, m20 = r.z, m01 = u.x, m11 = u.y, m21 = u.z, m02 = f.x, m12 = f.y, m22 = f.z;
        float trace = m00 + m11 + m22;
        if (trace > 0f)
        {
            float s = MathF.Sqrt(trace + 1f) * 2f;
            return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
        }
        if (m00 > m11 && m00 > m22)
        {
            float s = MathF.Sqrt(1f + m00 - m11 - m22) * 2f;
            return new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
        }
        if (m11 > m22)
        {
            float s = MathF.Sqrt(1f + m11 - m00 - m22) * 2f;
            return new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
        }
        float s2 = MathF.Sqrt(1f + m22 - m00 - m11) * 2f;
        return new Quaternion((m02 + m20) / s2, (m12 + m21) / s2, 0.25f * s2, (m10 - m01) / s2);
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var u = new Vector3(q.x, q.y, q.z);
        var t = Vector3.Cross(u, v) * 2f;
        return v + t * q.w + Vector3.Cross(u, t);
    }

    public override string ToString() => $"({Vector2.F(x, "F5")}, {Vector2.F(y, "F5")}, {Vector2.F(z, "F5")}, {Vector2.F(w, "F5")})";
}

public static class Mathf
{
    public const float Deg2Rad = MathF.PI / 180f;
    public const float Rad2Deg = 180f / MathF.PI;

    public static float Abs(float f) => MathF.Abs(f);
    public static int Abs(int i) => Math.Abs(i);
    public static bool Approximately(float a, float b)
        => MathF.Abs(b - a) < MathF.Max(1E-06f * MathF.Max(MathF.Abs(a), MathF.Abs(b)), float.Epsilon * 8f);
    public static float Ceil(float f) => MathF.Ceiling(f);
    public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
    public static int FloorToInt(float f) => (int)MathF.Floor(f);
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
    public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
    public const float PI = MathF.PI;

    public static float Sin(float f) => MathF.Sin(f);
    public static float Cos(float f) => MathF.Cos(f);
    public static float Atan(float f) => MathF.Atan(f);
    public static float Sqrt(float f) => MathF.Sqrt(f);
    public static float Pow(float f, float p) => MathF.Pow(f, p);
    public static float Sign(float f) => f >= 0f ? 1f : -1f;
    /// <summary>
    /// An empty array throws IndexOutOfRangeException here at values[0], whereas Unity's Mathf.Max
    /// returns 0 when given no values.
    /// </summary>
    public static float Max(params float[] values) { var m = values[0]; foreach (var v in values) m = v > m ? v : m; return m; }
    public static float MoveTowards(float current, float target, float maxDelta) =>
        MathF.Abs(target - current) <= maxDelta ? target : current + MathF.Sign(target - current) * maxDelta;

    /// <summary>Smooth noise in 0..1 over the plane (value noise with smoothed cells).</summary>
    public static float PerlinNoise(float x, float y)
    {
        // This is hashed value noise, not Unity's gradient Perlin noise, so the same x and y give
        // other values than the engine does, though both vary smoothly across cells.
        int xi = (int)MathF.Floor(x), yi = (int)MathF.Floor(y);
        float xf = x - xi, yf = y - yi;
        float u = xf * xf * (3f - 2f * xf), v = yf * yf * (3f - 2f * yf);
        float a = Lerp(Cell(xi, yi), Cell(xi + 1, yi), u), b = Lerp(Cell(xi, yi + 1), Cell(xi + 1, yi + 1), u);
        return Lerp(a, b, v);
    }

    static float Cell(int x, int y)
    {
        uint h = (uint)(x * 374761393 + y * 668265263);
        h = (h ^ (h >> 13)) * 1274126177u;
        return (h ^ (h >> 16)) / (float)uint.MaxValue;
    }
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
    public static float Min(float a, float b) => a < b ? a : b;
    public static int Min(int a, int b) => a < b ? a : b;
    public static float Round(float f) => MathF.Round(f, MidpointRounding.ToEven);
    public static int RoundToInt(float f) => (int)MathF.Round(f, MidpointRounding.ToEven);
}

public static class Random
{
    /// <summary>
    /// With a fixed seed, every run draws the same sequence, whereas Unity seeds its generator
    /// differently at each start unless Random.InitState is called.
    /// </summary>
    static System.Random s_random = new(12345);

    public static float value => (float)s_random.NextDouble();

    /// <summary>min inclusive, max inclusive.</summary>
    public static float Range(float min, float max) => min + (max - min) * (float)s_random.NextDouble();

    /// <summary>min inclusive, max exclusive.</summary>
    public static int Range(int min, int max) => max <= min ? min : s_random.Next(min, max);

    /// <summary>A random point inside the circle of radius 1.</summary>
    public static Vector2 insideUnitCircle
    {
        get
        {
            var angle = value * MathF.PI * 2f;
            var radius = MathF.Sqrt(value);
            return new Vector2(MathF.Cos(angle) * radius, MathF.Sin(angle) * radius);
        }
    }
}

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public Color(float r, float g, float b) : this(r, g, b, 1f) { }

    public static Color white => new(1f, 1f, 1f, 1f);
    public static Color black => new(0f, 0f, 0f, 1f);

    public static Color Lerp(Color a, Color b, float t)
    {
        t = Mathf.Clamp01(t);
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }


    internal static Color From32(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

    public override string ToString() => $"RGBA({Vector2.F(r, "F3")}, {Vector2.F(g, "F3")}, {Vector2.F(b, "F3")}, {Vector2.F(a, "F3")})";
}

public struct Color32
{
    public byte r, g, b, a;

    public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

    internal static Color32 From(Color c) => new(To(c.r), To(c.g), To(c.b), To(c.a));

    static byte To(float v) => (byte)MathF.Round(Mathf.Clamp01(v) * 255f);

    public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
}

public static class ColorUtility
{
    static string Hex(float v) => ((int)MathF.Round(Mathf.Clamp01(v) * 255f)).ToString("X2");
    public static string ToHtmlStringRGB(Color c) => Hex(c.r) + Hex(c.g) + Hex(c.b);
    public static string ToHtmlStringRGBA(Color c) => Hex(c.r) + Hex(c.g) + Hex(c.b) + Hex(c.a);
}

public struct Rect
{
    float m_x, m_y, m_width, m_height;

    public Rect(float x, float y, float width, float height) { m_x = x; m_y = y; m_width = width; m_height = height; }

    public float x { get => m_x; set => m_x = value; }
    public float y { get => m_y; set => m_y = value; }
    public float width { get => m_width; set => m_width = value; }
    public float height { get => m_height; set => m_height = value; }
    public float xMin => m_x;
    public float yMin => m_y;
    public float xMax => m_x + m_width;
    public float yMax => m_y + m_height;
    public Vector2 center => new(m_x + m_width / 2f, m_y + m_height / 2f);

    public override string ToString() => $"(x:{Vector2.F(m_x, "F2")}, y:{Vector2.F(m_y, "F2")}, width:{Vector2.F(m_width, "F2")}, height:{Vector2.F(m_height, "F2")})";
}

public struct RectInt
{
    public RectInt(int x, int y, int width, int height) { this.x = x; this.y = y; this.width = width; this.height = height; }

    public int x { get; set; }
    public int y { get; set; }
    public int width { get; set; }
    public int height { get; set; }
}

public struct Bounds
{
    Vector3 m_center, m_extents;

    public Bounds(Vector3 center, Vector3 size) { m_center = center; m_extents = size * 0.5f; }

    public Vector3 center { get => m_center; set => m_center = value; }
    public Vector3 extents { get => m_extents; set => m_extents = value; }
    public Vector3 size { get => m_extents * 2f; set => m_extents = value * 0.5f; }
    public Vector3 min => m_center - m_extents;
    public Vector3 max => m_center + m_extents;

    void SetMinMax(Vector3 lo, Vector3 hi) { m_extents = (hi - lo) * 0.5f; m_center = lo + m_extents; }

    public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));

    public void Encapsulate(Bounds bounds)
    {
        Encapsulate(bounds.m_center - bounds.m_extents);
        Encapsulate(bounds.m_center + bounds.m_extents);
    }

    public void Expand(float amount) => m_extents += new Vector3(amount, amount, amount) * 0.5f;

    public bool Intersects(Bounds b)
    {
        Vector3 lo = min, hi = max, blo = b.min, bhi = b.max;
        return lo.x <= bhi.x && hi.x >= blo.x && lo.y <= bhi.y && hi.y >= blo.y && lo.z <= bhi.z && hi.z >= blo.z;
    }

    public override string ToString() => $"Center: {m_center}, Extents: {m_extents}";
}

/// <summary>A 4x4 matrix, column vectors (as the engine): m[row, column].</summary>
public struct Matrix4x4
{
    /// <summary>
    /// A default Matrix4x4 has a null array and reads as the identity here, whereas Unity's default
    /// matrix is all zeros.
    /// </summary>
    float[] m;

    float this[int row, int col] { get => m is null ? (row == col ? 1f : 0f) : m[row * 4 + col]; set { m ??= Identity(); m[row * 4 + col] = value; } }

    static float[] Identity() => new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

    public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
    {
        var r = new Matrix4x4 { m = new float[16] };
        for (int i = 0; i < 4; i++)
            for (int j = 0; j < 4; j++)
            {
                float sum = 0f;
                for (int k = 0; k < 4; k++) sum += a[i, k] * b[k, j];
                r[i, j] = sum;
            }
        return r;
    }

    /// <summary>Translation, then rotation, then scale applied to a point: T * R * S.</summary>
    internal static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale)
    {
        var r = new Matrix4x4 { m = Identity() };
        var x = rotation * new Vector3(scale.x, 0f, 0f);
        var y = rotation * new Vector3(0f, scale.y, 0f);
        var z = rotation * new Vector3(0f, 0f, scale.z);
        r[0, 0] = x.x; r[1, 0] = x.y; r[2, 0] = x.z;
        r[0, 1] = y.x; r[1, 1] = y.y; r[2, 1] = y.z;
        r[0, 2] = z.x; r[1, 2] = z.y; r[2, 2] = z.z;
        r[0, 3] = position.x; r[1, 3] = position.y; r[2, 3] = position.z;
        return r;
    }

    /// <summary>The inverse of TRS(position, rotation, scale): S^-1 * R^-1 * T^-1.</summary>
    internal static Matrix4x4 InverseTRS(Vector3 position, Quaternion rotation, Vector3 scale)
    {
        var inverse = new Vector3(1f / scale.x, 1f / scale.y, 1f / scale.z);
        return TRS(Vector3.zero, Quaternion.identity, inverse) * TRS(Vector3.zero, Quaternion.Inverse(rotation), Vector3.one) * TRS(-position, Quaternion.identity, Vector3.one);
    }
}
