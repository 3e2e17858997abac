using System;

namespace RootsAndRemedies.Foods;

/// <summary>
/// Finish for the baked icon: pixels below half alpha become fully transparent with a dark
/// warm colour, and the edge ring of the opaque shape is darkened so the dish keeps a hard
/// outline.
/// </summary>
internal static class IconMatte
{
  /// <summary>
  /// Returns a cleaned copy; the input is never touched.
  /// </summary>
  internal static byte[] Clean(byte[] rgba, int width, int height)
  {
    // The buffer must hold exactly four bytes per pixel; a 2x2 image needs 16.
    if (width < 1 || height < 1 || rgba.Length != width * height * 4)
      throw new ArgumentException("Invalid RGBA image");

    var cleaned = (byte[])rgba.Clone();
    for (var i = 0; i < cleaned.Length; i += 4)
    {
      // Alpha 128 and above keeps its colour here.
      if (cleaned[i + 3] >= 128) continue;
      // Dark warm colour at alpha 0, so filtering never pulls a light fringe in.
      cleaned[i] = 36; cleaned[i + 1] = 27; cleaned[i + 2] = 21; cleaned[i + 3] = 0;
    }

    // The edge test reads this snapshot, so darkening one pixel never turns its neighbours into
    // edge pixels.
    var source = (byte[])cleaned.Clone();
    for (var y = 0; y < height; y++)
    {
      for (var x = 0; x < width; x++)
      {
        var i = (y * width + x) * 4;
        if (source[i + 3] == 0) continue;

        var edge = false;
        for (var dy = -1; dy <= 1; dy++)
          for (var dx = -1; dx <= 1; dx++)
            if (x + dx < 0 || y + dy < 0 || x + dx >= width || y + dy >= height
                || source[((y + dy) * width + x + dx) * 4 + 3] == 0) edge = true;
        if (!edge) continue;

        // A light, low-saturation edge pixel repaints as a solid dark outline; any other
        // edge pixel that is still partly transparent has its colour clamped dark.
        var lo = Math.Min(source[i], Math.Min(source[i + 1], source[i + 2]));
        var hi = Math.Max(source[i],
          Math.Max(source[i + 1], source[i + 2]));
        // Example: (200, 180, 150) has lo 150 and spread 50, so it becomes an outline pixel.
        if (lo >= 130 && hi - lo <= 65)
        {
          cleaned[i] = 48; cleaned[i + 1] = 35; cleaned[i + 2] = 26;
        }
        else if (source[i + 3] < 240)
        {
          cleaned[i] = Math.Min(cleaned[i], (byte)64);
          cleaned[i + 1] = Math.Min(cleaned[i + 1], (byte)48);
          cleaned[i + 2] = Math.Min(cleaned[i + 2], (byte)36);
        }
      }
    }
    return cleaned;
  }
}
