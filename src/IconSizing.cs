/*
 * Builds an inventory sprite from a baked dish texture so that it matches a vanilla sprite's pixel
 * size, pivot and pixels-per-unit. Fit first mattes the input in place, then copies the original
 * sprite's region into a readable plate and finds the opaque box of both images. It then
 * box-averages the dish into that box, or into a centred fill box, and mattes the result again.
 * With no original or no graphics device, it wraps the cleaned input with a centre pivot.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace RootsAndRemedies.Foods;

/// <summary>
/// Fits a baked icon to the size, pivot and pixels-per-unit of a vanilla sprite. The dish
/// is cropped to its visible pixels and scaled into the opaque area of the original, or
/// into a centred box when a fill fraction is given.
/// </summary>
internal static class IconSizing
{
  /// <summary>
  /// True when the graphics device type is Null, so no GPU work such as blits or ReadPixels can
  /// run.
  /// </summary>
  internal static bool NoGpu =>
    SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null;

  internal static Sprite Fit(Texture2D input, Sprite original, float fill = 0f)
  {
    // Clean writes back into the caller's texture, so the input is altered even on the
    // early-return path.
    Clean(input);
    if (!original || NoGpu)
      return Sprite.Create(input, new Rect(0, 0, input.width, input.height),
        new Vector2(0.5f, 0.5f));

    var width = Mathf.RoundToInt(original.rect.width);
    var height = Mathf.RoundToInt(original.rect.height);
    var spriteRect = original.textureRect;
    var target = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32);
    var previous = RenderTexture.active;
    Texture2D plate = null;
    try
    {
      // Scale and offset are the sprite's texture rect in UV units, so only its region of a shared
      // atlas is copied. For example, a 64×64 sprite at x 128 in a 512-wide atlas gives scale
      // 0.125 and offset 0.25.
      Graphics.Blit(original.texture, target,
        new Vector2(spriteRect.width / original.texture.width,
          spriteRect.height / original.texture.height),
        new Vector2(spriteRect.x / original.texture.width, spriteRect.y / original.texture.height));
      // ReadPixels reads from the active render texture; the previous one is restored in the
      // finally block.
      RenderTexture.active = target;
      plate = new Texture2D(width, height, TextureFormat.RGBA32, false);
      plate.ReadPixels(new Rect(0, 0, width, height), 0, 0);
      plate.Apply();

      var inner = Bounds(plate);
      var dish = Bounds(input);
      if (fill > 0f)
      {
        // The caller pins the result's visual size to a centred box.
        var boxW = Mathf.RoundToInt(width * fill);
        var boxH = Mathf.RoundToInt(height * fill);
        inner = new RectInt((width - boxW) / 2, (height - boxH) / 2, boxW, boxH);
      }
      // Taking the smaller ratio keeps the aspect ratio and fits both sides: inner 60×50 with dish
      // 100×40 gives min(0.6, 1.25) = 0.6, so the image is 60×24 and is centred 13 rows up.
      var scale = Mathf.Min(inner.width / (float)dish.width,
        inner.height / (float)dish.height);
      var imageWidth = Mathf.Max(1, Mathf.RoundToInt(dish.width * scale));
      var imageHeight = Mathf.Max(1, Mathf.RoundToInt(dish.height * scale));
      var left = inner.x + (inner.width - imageWidth) / 2;
      var bottom = inner.y + (inner.height - imageHeight) / 2;

      var pixels = new Color32[width * height];
      var source = input.GetPixels32();
      for (var y = 0; y < imageHeight; y++)
        for (var x = 0; x < imageWidth; x++)
        {
          var px = left + x;
          var py = bottom + y;
          if (px < 0 || py < 0 || px >= width || py >= height) continue;
          // Integer division maps output column x to the source span [from0, from1); the Max keeps
          // at least one source pixel when upscaling. With dish width 40 and image width 80, x = 5
          // reads only column dish.x + 2.
          var from0 = dish.x + x * dish.width / imageWidth;
          var from1 = Mathf.Max(from0 + 1, dish.x + (x + 1) * dish.width / imageWidth);
          var row0 = dish.y + y * dish.height / imageHeight;
          var row1 = Mathf.Max(row0 + 1, dish.y + (y + 1) * dish.height / imageHeight);
          // Alpha-weighted mean over the source block: colour comes only from the dish,
          // and the edge keeps its partial coverage.
          float r = 0, g = 0, b = 0, a = 0;
          var count = 0;
          for (var sy = row0; sy < row1 && sy < input.height; sy++)
            for (var sx = from0; sx < from1 && sx < input.width; sx++)
            {
              var src = source[sy * input.width + sx];
              r += src.r * src.a; g += src.g * src.a; b += src.b * src.a; a += src.a;
              count++;
            }
          // Fully transparent blocks leave the pixel at its default of all zeros.
          if (a <= 0) continue;
          pixels[py * width + px] = new Color32((byte)(r / a), (byte)(g / a), (byte)(b / a),
            (byte)(a / count));
        }

      var baked = new Texture2D(width, height, TextureFormat.RGBA32, false);
      baked.SetPixels32(pixels);
      // A second matte pass redoes the threshold and dark outline on the resampled edges.
      Clean(baked);
      baked.Apply();
      baked.filterMode = FilterMode.Point;
      baked.wrapMode = TextureWrapMode.Clamp;

      // Same size, pivot and pixels-per-unit as the original sprite.
      return Sprite.Create(baked, new Rect(0, 0, width, height),
        new Vector2(original.pivot.x / original.rect.width,
          original.pivot.y / original.rect.height), original.pixelsPerUnit);
    }
    finally
    {
      RenderTexture.active = previous;
      RenderTexture.ReleaseTemporary(target);
      // Only the plate is freed here; the baked texture belongs to the returned sprite.
      if (plate) Object.Destroy(plate);
    }
  }

  private static void Clean(Texture2D texture)
  {
    var pixels32 = texture.GetPixels32();
    var bytes = new byte[pixels32.Length * 4];
    for (var i = 0; i < pixels32.Length; i++)
    {
      bytes[i * 4] = pixels32[i].r;
      bytes[i * 4 + 1] = pixels32[i].g;
      bytes[i * 4 + 2] = pixels32[i].b;
      bytes[i * 4 + 3] = pixels32[i].a;
    }
    bytes = IconMatte.Clean(bytes, texture.width, texture.height);
    for (var i = 0; i < pixels32.Length; i++)
      pixels32[i] = new Color32(bytes[i * 4], bytes[i * 4 + 1], bytes[i * 4 + 2],
        bytes[i * 4 + 3]);
    texture.SetPixels32(pixels32);
    texture.Apply();
  }

  /// <summary>
  /// Returns the tight box of pixels with alpha above 16, or the whole texture when none qualify,
  /// so Fit never divides by a zero width.
  /// </summary>
  private static RectInt Bounds(Texture2D texture)
  {
    var pixels = texture.GetPixels32();
    var x0 = texture.width;
    var x1 = -1;
    var y0 = texture.height;
    var y1 = -1;
    for (var y = 0; y < texture.height; y++)
      for (var x = 0; x < texture.width; x++)
        if (pixels[y * texture.width + x].a > 16)
        {
          x0 = Mathf.Min(x0, x);
          x1 = Mathf.Max(x1, x);
          y0 = Mathf.Min(y0, y);
          y1 = Mathf.Max(y1, y);
        }
    return x1 < x0 ? new RectInt(0, 0, texture.width, texture.height)
      : new RectInt(x0, y0, x1 - x0 + 1, y1 - y0 + 1);
  }
}
