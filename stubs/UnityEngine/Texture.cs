// Stand-in for the Unity engine's textures and sprites (real RGBA pixels; PNG through StbImageSharp/StbImageWriteSharp).
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine;

public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

public enum FilterMode { Point = 0, Bilinear = 1 }

public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

public enum RenderTextureFormat { ARGB32 = 0 }

public enum RenderTextureReadWrite { sRGB = 2 }

public class Texture : Object
{
    internal int m_width, m_height;

    public int width => m_width;
    public int height => m_height;
    public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    public TextureWrapMode wrapMode { get; set; }
}

/// <summary>Pixels are kept row by row from the bottom row up, as the engine does.</summary>
public class Texture2D : Texture
{
    internal Color32[] m_pixels;

    public int anisoLevel { get; set; } = 1;

    /// <summary>
    /// The format and mipChain arguments are ignored: pixels are always kept as Color32, while
    /// Unity keeps the requested format.
    /// </summary>
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
    {
        Allocate(width, height);
    }

    internal void Allocate(int w, int h)
    {
        m_width = Math.Max(0, w);
        m_height = Math.Max(0, h);
        m_pixels = new Color32[m_width * m_height];
    }

    public Color32[] GetPixels32() => (Color32[])m_pixels.Clone();

    public Color[] GetPixels()
    {
        var result = new Color[m_pixels.Length];
        for (int i = 0; i < result.Length; i++) result[i] = Color.From32(m_pixels[i]);
        return result;
    }

    public void SetPixel(int x, int y, Color color)
    {
        if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
        m_pixels[y * m_width + x] = Color32.From(color);
    }

    public void SetPixels(Color[] colors) => SetPixels(0, 0, m_width, m_height, colors);

    public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
    {
        if (colors is null || colors.Length < blockWidth * blockHeight)
            throw new ArgumentException("Array size must be at least width*height");
        for (int j = 0; j < blockHeight; j++)
            for (int i = 0; i < blockWidth; i++)
                SetPixel(x + i, y + j, colors[j * blockWidth + i]);
    }

    public void SetPixels32(Color32[] colors)
    {
        if (colors is null || colors.Length < m_pixels.Length)
            throw new ArgumentException("Array size must be at least width*height");
        Array.Copy(colors, m_pixels, m_pixels.Length);
    }

    /// <summary>
    /// Empty here, since pixels are read straight from m_pixels; in Unity Apply uploads them to the
    /// GPU.
    /// </summary>
    public void Apply() { }

    /// <summary>
    /// Copies nothing, unlike Unity, which reads from the active render target into this texture.
    /// </summary>
    public void ReadPixels(Rect source, int destX, int destY) { }
}

public class RenderTexture : Texture
{
    public RenderTexture(int width, int height, int depth) { m_width = width; m_height = height; }

    public static RenderTexture active { get; set; }

    /// <summary>
    /// Each call makes a new texture with no pixel data, whereas Unity hands out pooled ones.
    /// </summary>
    public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        => new RenderTexture(width, height, depthBuffer);

    public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        => new RenderTexture(width, height, depthBuffer);

    /// <summary>
    /// Empty here; in Unity the texture goes back to the pool.
    /// </summary>
    public static void ReleaseTemporary(RenderTexture temp) { }
}

public static class ImageConversion
{
    /// <summary>Decodes PNG/JPG bytes into the texture, which takes the image's size; false on bad data.</summary>
    public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
    {
        if (tex is null || data is null || data.Length == 0) return false;
        ImageResult image;
        try
        {
            image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
        }
        catch (Exception)
        {
            return false;
        }
        if (image is null || image.Data is null) return false;
        tex.Allocate(image.Width, image.Height);
        var src = image.Data;
        for (int y = 0; y < image.Height; y++)
        {
            int row = (image.Height - 1 - y) * image.Width * 4;
            for (int x = 0; x < image.Width; x++)
            {
                int i = row + x * 4;
                tex.m_pixels[y * image.Width + x] = new Color32(src[i], src[i + 1], src[i + 2], src[i + 3]);
            }
        }
        return true;
    }

    public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

    public static byte[] EncodeToPNG(this Texture2D tex)
    {
        if (tex is null || tex.width == 0 || tex.height == 0) return null;
        int w = tex.width, h = tex.height;
        var bytes = new byte[w * h * 4];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                var c = tex.m_pixels[y * w + x];
                int i = ((h - 1 - y) * w + x) * 4;
                bytes[i] = c.r; bytes[i + 1] = c.g; bytes[i + 2] = c.b; bytes[i + 3] = c.a;
            }
        using var stream = new MemoryStream();
        new ImageWriter().WritePng(bytes, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
        return stream.ToArray();
    }
}

public class Sprite : Object
{
    Texture2D m_texture;
    Rect m_rect;
    Vector2 m_pivot;
    float m_pixelsPerUnit;

    Sprite() { }

    /// <summary>pivot is given relative to the rect (0..1) and kept in pixels.</summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
    {
        if (texture is null) throw new ArgumentNullException(nameof(texture));
        return new Sprite
        {
            m_texture = texture,
            m_rect = rect,
            m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
            m_pixelsPerUnit = pixelsPerUnit,
        };
    }

    public Texture2D texture => m_texture;
    public Rect rect => m_rect;
    public Rect textureRect => m_rect;
    public Vector2 pivot => m_pivot;
    public float pixelsPerUnit => m_pixelsPerUnit;
    public Vector4 border => Vector4.zero;
}
