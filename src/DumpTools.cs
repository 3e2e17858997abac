/*
 * Writes diagnostic dumps of the running game to an RnR-dump folder under the BepInEx root, and
 * copies and pastes groups of world objects. Command parses the console arguments, sends each verb
 * to its own handler, and catches any exception to report it on the terminal. Sprite dumps go
 * through SaveAll and Save, which crop each sprite out of its atlas texture through a
 * RenderTexture. The location, room and nearby-object dumps share MeshBounds, a union-find
 * clustering step and a six-column contact sheet built from icons that IconRender.RenderIcon
 * returns. CopyArea writes a tab-separated text file of ZDO positions relative to a centre, and
 * Paste reads that same format back into local copies without network objects, which it keeps in
 * the shared Pasted list until paste clear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RootsAndRemedies.Foods
{
  /// <summary>
  /// Apart from the Pasted list the class keeps no state; its handlers are private and reached
  /// through Command, except Combined.
  /// </summary>
  internal static class DumpTools
  {
    /// <summary>
    /// Shown for an unknown dumpsprites sub-command; the first four entries are separate verbs, and
    /// the rest are dumpsprites sub-commands.
    /// </summary>
    internal const string Help =
        "rnr paste <name>|clear | rnr copyarea <name> <x> <y> <z> [radius] [filter] | rnr dumpnear [radius] [filter] | rnr dumploc <location> | rnr dumpsprites ui | status | items [filter] | " +
        "sprites <filter> | questitems | screen [seconds]";

    /// <summary>
    /// Cap on the PNGs written per SaveAll call; only successful saves count, so sprites that Save
    /// rejects or that throw do not use up the limit.
    /// </summary>
    private const int MaxFiles = 600;
    /// <summary>
    /// Recomputed on each access; Folder and the handlers create it with Directory.CreateDirectory
    /// before they write.
    /// </summary>
    private static string Root => Path.Combine(Paths.BepInExRootPath, "RnR-dump");

    /// <summary>
    /// Returns false only when the first argument is none of dumploc, paste, copyarea, dumpnear or
    /// dumpsprites, so the caller can pass the arguments on; every recognised verb returns true,
    /// whether it worked, failed or printed its usage.
    /// </summary>
    internal static bool Command(string[] a, Terminal t)
    {
      // `rnr dumploc <id>` — needs a graphics device: a dedicated server has nothing to dump.
      if (a.Length > 0 && a[0] == "dumploc")
      {
        // GraphicsDeviceType.Null is what a headless process reports, and the dump renders meshes
        // into icons, so the check comes before any work.
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
        {
          t.AddString("No graphics device (dedicated server): nothing to dump.");
          return true;
        }
        if (a.Length < 2) { t.AddString("rnr dumploc <location>   e.g. rnr dumploc GoblinCamp2"); return true; }
        // The exception message goes to the console, and the whole exception, stack trace
        // included, goes to the plugin log.
        try { DumpLocation(t, a[1]); }
        catch (Exception ex) { t.AddString("Dump failed: " + ex.Message); Plugin.Instance.LogInfo("dumploc: " + ex); }
        return true;
      }
      // `rnr paste <name>` — places a saved copy in front of the player, instantiated on the client only.
      if (a.Length > 0 && a[0] == "paste")
      {
        if (a.Length < 2)
        {
          t.AddString("rnr paste <name> [distance, default 8]   places a saved copy (RnR-dump/copy-<name>.txt) in front of you;  rnr paste clear  removes the pasted copies");
          return true;
        }
        // TryParse writes 0 into dist when it fails, so the default of 8 is set again; a parsed
        // value is clamped to 2..60, so 100 becomes 60 and 1 becomes 2.
        float dist = 8f;
        if (a.Length > 2 && !float.TryParse(a[2], NumberStyles.Float, CultureInfo.InvariantCulture, out dist)) dist = 8f;
        try { Paste(t, a[1], Mathf.Clamp(dist, 2f, 60f)); }
        catch (Exception ex) { ZNetView.m_forceDisableInit = false; t.AddString("Paste failed: " + ex.Message); Plugin.Instance.LogInfo("paste: " + ex); }
        return true;
      }
      // `rnr copyarea <name> <x> <y> <z> [radius] [filter]` — saves the Zones' object data around a point.
      if (a.Length > 0 && a[0] == "copyarea")
      {
        // The coordinates and radius accept a decimal comma: each ',' becomes '.' before parsing
        // with the invariant culture, so "12,5" reads as 12.5.
        var inv = CultureInfo.InvariantCulture;
        if (a.Length < 5
            || !float.TryParse(a[2].Replace(',', '.'), NumberStyles.Float, inv, out float cx)
            || !float.TryParse(a[3].Replace(',', '.'), NumberStyles.Float, inv, out float cy)
            || !float.TryParse(a[4].Replace(',', '.'), NumberStyles.Float, inv, out float cz))
        {
          t.AddString("rnr copyarea <name> <x> <y> <z> [radius 3-60, default 15] [name filter]   (the coordinates are the 'pos' of the console or the map: x east-west, y height, z north-south)");
          return true;
        }
        // The radius defaults to 15 and is clamped to 3..60; a radius that does not parse stops
        // the command instead of falling back to the default.
        float cr = 15f;
        if (a.Length > 5 && !float.TryParse(a[5].Replace(',', '.'), NumberStyles.Float, inv, out cr))
        { t.AddString("radius must be a number"); return true; }
        // The optional seventh argument is a substring that a prefab name must contain, ignoring
        // case; an empty filter keeps every prefab.
        try { CopyArea(t, a[1], new Vector3(cx, cy, cz), Mathf.Clamp(cr, 3f, 60f), a.Length > 6 ? a[6] : ""); }
        catch (Exception ex) { t.AddString("Copy failed: " + ex.Message); Plugin.Instance.LogInfo("copyarea: " + ex); }
        return true;
      }
      // `rnr dumpnear [radius] [filter]` — describes the networked objects around the player, with pictures.
      if (a.Length > 0 && a[0] == "dumpnear")
      {
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
        {
          t.AddString("No graphics device (dedicated server): nothing to dump.");
          return true;
        }
        // The radius defaults to 45 m and is clamped to 5..120; the third argument picks which
        // prefabs are clustered into buildings and defaults to "goblin".
        float radius = 45f;
        if (a.Length > 1 && !float.TryParse(a[1], NumberStyles.Float, CultureInfo.InvariantCulture, out radius))
        { t.AddString("rnr dumpnear [radius 5-120]   (stand in the camp; default 45 m)"); return true; }
        try { Near(t, Mathf.Clamp(radius, 5f, 120f), a.Length > 2 ? a[2] : "goblin"); }
        catch (Exception ex) { t.AddString("Dump failed: " + ex.Message); Plugin.Instance.LogInfo("dumpnear: " + ex); }
        return true;
      }
      // Only dumpsprites is left at this point; its second argument picks the dump, and the third
      // is a filter or, for screen, a delay.
      if (a.Length == 0 || a[0] != "dumpsprites") return false;
      if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
      {
        t.AddString("No graphics device (dedicated server): nothing to dump."); return true;
      }
      string what = a.Length > 1 ? a[1].ToLowerInvariant() : "";
      string filter = a.Length > 2 ? a[2] : "";
      try
      {
        switch (what)
        {
          case "ui": Ui(t); break;
          case "status": Status(t); break;
          case "items": Items(t, filter); break;
          case "sprites":
            if (filter.Length == 0) { t.AddString("rnr dumpsprites sprites <filter>"); break; }
            Sprites(t, filter);
            break;
          // The delay is read from the third argument and clamped to 0..60 seconds; a missing
          // value or one that does not parse gives 5.
          case "screen": Screen(t, a.Length > 2 && float.TryParse(a[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float s) ? Mathf.Clamp(s, 0f, 60f) : 5f); break;
          // An unknown or missing sub-command prints the whole command summary.
          default: t.AddString(Help); break;
        }
      }
      catch (Exception ex)
      {
        t.AddString("Dump failed: " + ex.Message);
        Plugin.Instance.LogInfo("dumpsprites: " + ex);
      }
      return true;
    }

    /// <summary>
    /// Creates Root/name, and Root with it, because CreateDirectory makes every missing parent; for
    /// a folder that already exists it only returns the path.
    /// </summary>
    private static string Folder(string name)
    {
      string d = Path.Combine(Root, name);
      Directory.CreateDirectory(d);
      return d;
    }

    /// <summary>
    /// Turns any string into part of a file name: each character from Path.GetInvalidFileNameChars
    /// becomes '_', and the result is cut to 80 characters, so "a/b" becomes "a_b". Used for
    /// sprite, location, filter and copy names.
    /// </summary>
    private static string Safe(string s)
    {
      foreach (char c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
      return s.Length > 80 ? s.Substring(0, 80) : s;
    }

    /// <summary>A sprite may be packed into an atlas: crop it out and write a PNG.
    /// The readable copy of the source texture is obtained through a RenderTexture
    /// because most game textures are not flagged readable.</summary>
    private static bool Save(Sprite s, string folder, HashSet<string> used)
    {
      if (s == null || s.texture == null) return false;
      Rect r = s.textureRect;
      int w = (int)r.width, h = (int)r.height;
      // Sprites under 2 pixels or over 4096 on a side are skipped with false, and SaveAll does not
      // count them.
      if (w < 2 || h < 2 || w > 4096 || h > 4096) return false;
      string file = Safe(s.name), name = file;
      // Finds a free name within this dump: if "icon" is taken the loop tries "icon_1", "icon_2"
      // and so on, and registers the chosen name in used.
      for (int n = 1; !used.Add(name); n++) name = file + "_" + n;
      Texture2D atlas = s.texture;
      // The temporary target has the full atlas size, so after the blit the sprite's textureRect
      // can be read at the same pixel coordinates.
      RenderTexture tmp = RenderTexture.GetTemporary(atlas.width, atlas.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
      // ReadPixels reads from RenderTexture.active, so the previous target is kept and restored in
      // finally, and the temporary texture is released there too, even when encoding or writing
      // fails.
      RenderTexture prev = RenderTexture.active;
      try
      {
        Graphics.Blit(atlas, tmp);
        RenderTexture.active = tmp;
        var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
        // Copies only the sprite's rectangle into the new w×h texture, starting at its corner
        // (0,0).
        tex.ReadPixels(new Rect(r.x, r.y, w, h), 0, 0);
        tex.Apply();
        File.WriteAllBytes(Path.Combine(folder, name + ".png"), tex.EncodeToPNG());
        // Only the readable copy is destroyed; the atlas texture is never changed.
        UnityEngine.Object.Destroy(tex);
        return true;
      }
      finally
      {
        RenderTexture.active = prev;
        RenderTexture.ReleaseTemporary(tmp);
      }
    }

    private static int SaveAll(IEnumerable<Sprite> sprites, string folder)
    {
      var used = new HashSet<string>();
      int ok = 0;
      // Null entries are dropped, then duplicates are merged by instance id, so a sprite that
      // several images or items share is written once.
      foreach (Sprite s in sprites.Where(x => x != null).GroupBy(x => x.GetInstanceID()).Select(g => g.First()))
      {
        if (ok >= MaxFiles) break;
        // A failing sprite is logged and skipped, so one bad texture does not end the whole dump.
        try { if (Save(s, folder, used)) ok++; }
        catch (Exception ex) { Plugin.Instance.LogInfo("dumpsprites " + s.name + ": " + ex.Message); }
      }
      return ok;
    }

    // ---------------------------------------------------------------------------------------- ui

    private static string PathOf(Transform t)
    {
      // Builds the full hierarchy path by walking the parents up to the root, for example
      // Canvas/Panel/Button.
      string s = t.name;
      for (Transform p = t.parent; p != null; p = p.parent) s = p.name + "/" + s;
      return s;
    }

    private static void Ui(Terminal t)
    {
      string folder = Folder("ui");
      var sb = new StringBuilder();
      var img = new List<Sprite>();
      var fonts = new SortedDictionary<string, int>();
      // Only root canvases whose scene is valid: nested canvases are reached through their root's
      // GetComponentsInChildren, and FindObjectsOfTypeAll also returns prefab and asset canvases
      // that have no valid scene.
      var roots = Resources.FindObjectsOfTypeAll<Canvas>()
          .Where(c => c.isRootCanvas && c.gameObject.scene.IsValid()).ToList();
      // The Screen method hides UnityEngine.Screen in this class, so the window size is read
      // through Screen_.
      sb.AppendLine($"Root canvases: {roots.Count}  (screen {Screen_.W}x{Screen_.H})");
      int n = 0;
      foreach (Canvas c in roots)
      {
        sb.AppendLine().AppendLine($"== CANVAS {c.name} mode {c.renderMode} scale {c.scaleFactor} active={c.gameObject.activeInHierarchy}");
        foreach (Graphic g in c.GetComponentsInChildren<Graphic>(true))
        {
          // n counts graphics across all canvases together; 8001 are written (n from 0 to 8000),
          // and after that each further canvas still gets its header line but no entries.
          if (n++ > 8000) break;
          RectTransform rt = g.rectTransform;
          // Inactive graphics are included, because GetComponentsInChildren is called with true,
          // and are marked "(off)".
          sb.Append(g.gameObject.activeInHierarchy ? "  " : "  (off) ");
          sb.Append(PathOf(g.transform)).Append(" [").Append(g.GetType().Name).Append("] size ")
            .Append(Mathf.Round(rt.rect.width)).Append('x').Append(Mathf.Round(rt.rect.height))
            .Append(" color ").Append(ColorUtility.ToHtmlStringRGBA(g.color));
          if (g is Image im && im.sprite != null)
          {
            sb.Append(" sprite ").Append(im.sprite.name).Append(' ').Append(im.type).Append(" border ").Append(im.sprite.border);
            // Every image sprite is collected, duplicates included; SaveAll merges the duplicates
            // before writing.
            img.Add(im.sprite);
          }
          else if (g is TMP_Text txt)
          {
            sb.Append(" font ").Append(txt.font ? txt.font.name : "?").Append(" size ").Append(txt.fontSize)
              .Append(" text \"").Append((txt.text ?? "").Replace("\n", " ").Replace("\r", "")).Append('"');
            // Counts graphics per font name, with "?" when no font is set; the SortedDictionary
            // keeps the FONTS section in alphabetical order.
            fonts[txt.font ? txt.font.name : "?"] = fonts.TryGetValue(txt.font ? txt.font.name : "?", out int f) ? f + 1 : 1;
          }
          else if (g is Text legacy)
          {
            sb.Append(" font ").Append(legacy.font ? legacy.font.name : "?").Append(" size ").Append(legacy.fontSize)
              .Append(" text \"").Append((legacy.text ?? "").Replace("\n", " ").Replace("\r", "")).Append('"');
            fonts[legacy.font ? legacy.font.name : "?"] = fonts.TryGetValue(legacy.font ? legacy.font.name : "?", out int f) ? f + 1 : 1;
          }
          sb.AppendLine();
        }
      }
      sb.AppendLine().AppendLine("== FONTS");
      foreach (KeyValuePair<string, int> kv in fonts) sb.AppendLine("  " + kv.Key + " x" + kv.Value);
      // The report goes to Root/ui-hierarchy.txt, and the sprites go to the Root/ui folder.
      File.WriteAllText(Path.Combine(Root, "ui-hierarchy.txt"), sb.ToString());
      int ok = SaveAll(img, folder);
      t.AddString("UI dump: hierarchy in " + Path.Combine(Root, "ui-hierarchy.txt") + ", " + ok + " sprites in " + folder);
    }

    /// <summary>
    /// Root objects created by Paste; paste clear destroys them and empties the list. It is static,
    /// so it lives in memory as long as the class is loaded.
    /// </summary>
    private static readonly List<GameObject> Pasted = new List<GameObject>();

    // ------------------------------------------------------------------------------------- status

    private static void Status(Terminal t)
    {
      // ObjectDB.instance is a Unity object, so the bool test is false both when it is missing and
      // when it has been destroyed.
      if (!ObjectDB.instance) { t.AddString("Enter a world first."); return; }
      // Effects without an icon give null, which SaveAll drops.
      int ok = SaveAll(ObjectDB.instance.m_StatusEffects.Where(s => s != null).Select(s => s.m_icon), Folder("status"));
      t.AddString("Status effect icons: " + ok + " in " + Folder("status"));
    }

    // -------------------------------------------------------------------------------------- items

    private static void Items(Terminal t, string filter)
    {
      if (!ObjectDB.instance) { t.AddString("Enter a world first."); return; }
      var sprites = new List<Sprite>();
      foreach (GameObject go in ObjectDB.instance.m_items)
      {
        ItemDrop d = go ? go.GetComponent<ItemDrop>() : null;
        // Prefabs without an ItemDrop, or without any icon, are skipped; only the first icon of
        // each item is saved.
        if (d == null || (d.m_itemData.m_shared.m_icons == null || d.m_itemData.m_shared.m_icons.Length == 0)) continue;
        // The filter matches the prefab name as a substring, ignoring case.
        if (filter.Length > 0 && go.name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0) continue;
        Sprite s = d.m_itemData.m_shared.m_icons[0];
        if (s != null) sprites.Add(s);
      }
      int ok = SaveAll(sprites, Folder("items"));
      // The note appears when more icons were collected than MaxFiles; the count is taken before
      // SaveAll merges duplicates.
      t.AddString("Item icons: " + ok + " in " + Folder("items")
          + (sprites.Count > MaxFiles ? " (limited to " + MaxFiles + "; use a filter)" : ""));
    }

    // ------------------------------------------------------------------------------------ sprites

    private static void Sprites(Terminal t, string filter)
    {
      // FindObjectsOfTypeAll also returns sprites held by loaded assets, not only those used by
      // active objects.
      var found = Resources.FindObjectsOfTypeAll<Sprite>()
          .Where(s => s && s.name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
      // Each filter gets its own folder, "sprites_" plus the sanitised filter, so runs with
      // different filters stay apart.
      int ok = SaveAll(found, Folder("sprites_" + Safe(filter)));
      t.AddString("Sprites matching '" + filter + "': " + found.Count + " found, " + ok + " saved in " + Folder("sprites_" + Safe(filter)));
    }

    // ------------------------------------------------------------------------- render one mesh

    private static Bounds MeshBounds(Renderer r)
    {
      // Only a MeshRenderer (through its MeshFilter) or a SkinnedMeshRenderer supplies a mesh
      // here; any other renderer, or a missing mesh, gives zero-size bounds at the transform
      // position, which every caller discards by testing size.sqrMagnitude.
      Mesh m = null;
      if (r is MeshRenderer) { MeshFilter f = r.GetComponent<MeshFilter>(); m = f ? f.sharedMesh : null; }
      else if (r is SkinnedMeshRenderer sk) m = sk.sharedMesh;
      if (m == null) return new Bounds(r.transform.position, Vector3.zero);
      Bounds local = m.bounds;
      bool any = false;
      Bounds world = default;
      // Moves each of the 8 corners of the local box into world space and wraps them in an
      // axis-aligned box. Bits 0, 1 and 2 of i pick the sign on x, y and z, so i = 5 (binary 101)
      // is the corner at +x, -y, +z. Rotation and scale are taken into account, though the box can
      // be larger than the mesh.
      for (int i = 0; i < 8; i++)
      {
        Vector3 c = local.center + Vector3.Scale(local.extents,
            new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
        Vector3 p = r.transform.TransformPoint(c);
        if (!any) { world = new Bounds(p, Vector3.zero); any = true; }
        else world.Encapsulate(p);
      }
      return world;
    }

    // ------------------------------------------------------------- a whole location, described

    private static void DumpLocation(Terminal t, string name)
    {
      ZoneSystem zs = ZoneSystem.instance;
      if (zs == null) { t.AddString("Enter a world first."); return; }
      // Looks the location up by prefab name, ignoring case; entries whose soft reference is not
      // valid are passed over.
      ZoneSystem.ZoneLocation l = zs.m_locations.FirstOrDefault(x =>
          x != null && x.m_prefab.IsValid && x.m_prefab.name.Equals(name, StringComparison.OrdinalIgnoreCase));
      if (l == null)
      {
        // The suggestions are up to 12 locations whose names contain the first four letters of the
        // request, or the whole request if it has four letters or fewer; "GoblinCamp9" suggests
        // names containing "Gobl".
        t.AddString("No location '" + name + "'. Similar: " + string.Join(", ", zs.m_locations
            .Where(x => x != null && x.m_prefab.IsValid && x.m_prefab.name.IndexOf(name.Length > 4 ? name.Substring(0, 4) : name, StringComparison.OrdinalIgnoreCase) >= 0)
            .Select(x => x.m_prefab.name).Take(12)));
        return;
      }
      GameObject prefab = null;
      // ZoneLocation.m_prefab is a soft reference and may not be loaded yet.
      l.m_prefab.Load();
      prefab = l.m_prefab.Asset;
      if (prefab == null) { t.AddString("Could not load " + name + "."); return; }
      Directory.CreateDirectory(Root);
      // Pictures go to Root/clusters_<name>; the text files go straight into Root.
      string folder = Folder("clusters_" + Safe(name));
      var sb = new StringBuilder();
      // The exterior radius is shown as 0 when the prefab has no Location component.
      sb.AppendLine("Location " + prefab.name + "  exterior radius " + (prefab.GetComponent<Location>() ? prefab.GetComponent<Location>().m_exteriorRadius : 0f));
      // The tree of the whole prefab is written before any rendering, so a location without meshes
      // still gets its loc-<name>.txt.
      DumpPart(prefab.transform, 0, sb);
      File.WriteAllText(Path.Combine(Root, "loc-" + Safe(name) + ".txt"), sb.ToString());

      // LOD1 and further levels are copies of the same renderers: only LOD0 is drawn.
      var skip = new HashSet<Renderer>();
      foreach (LODGroup lg in prefab.GetComponentsInChildren<LODGroup>(true))
        foreach (var lod in lg.GetLODs().Skip(1))
          foreach (Renderer r in lod.renderers) if (r) skip.Add(r);

      // Each usable renderer is paired with its world bounds, and zero-size bounds (no mesh, or a
      // renderer that is not a mesh renderer) are dropped here.
      var items = prefab.GetComponentsInChildren<Renderer>(true)
          .Where(r => r && !skip.Contains(r) && (r is MeshRenderer || r is SkinnedMeshRenderer))
          .Select(r => new { r, b = MeshBounds(r) })
          .Where(x => x.b.size.sqrMagnitude > 0f)
          .ToList();
      if (items.Count == 0)
      {
        // No meshes among the renderers: the location is generated from rooms. Describe those instead.
        DumpRooms(t, prefab, name, folder);
        return;
      }

      // Union-find over the meshes: parent[i] == i marks a root, and Find halves the path as it
      // walks, so later lookups are shorter.
      int[] parent = Enumerable.Range(0, items.Count).ToArray();
      int Find(int i) { while (parent[i] != i) { parent[i] = parent[parent[i]]; i = parent[i]; } return i; }
      // Every pair is compared, which grows with the square of the mesh count. Two meshes join
      // when i's box, grown by Expand(0.5), meets j's box, and the joining carries over, so a
      // chain of touching walls becomes one cluster.
      for (int i = 0; i < items.Count; i++)
        for (int j = i + 1; j < items.Count; j++)
        {
          Bounds bb = items[i].b; bb.Expand(0.5f);
          if (!bb.Intersects(items[j].b)) continue;
          int a = Find(i), b = Find(j);
          if (a != b) parent[a] = b;
        }
      // Lone meshes are dropped, since a cluster needs at least 2 members. Clusters are numbered
      // by increasing x of their first member's centre, and that number is used in the list, the
      // PNG names and the sheet.
      var groups = Enumerable.Range(0, items.Count).GroupBy(Find)
          .Select(g => g.ToList()).Where(g => g.Count >= 2).OrderBy(g => items[g[0]].b.center.x).ToList();

      var head = new StringBuilder();
      head.AppendLine("clusters of " + name + " (" + items.Count + " meshes): N  centre(x,y,z)  size(w,h,d)  meshes  names");
      var icons = new List<Texture2D>();
      // At most 48 clusters are listed and drawn; the final message still reports the total in
      // groups.Count.
      for (int k = 0; k < groups.Count && k < 48; k++)
      {
        List<int> g = groups[k];
        Bounds all = items[g[0]].b;
        foreach (int i in g) all.Encapsulate(items[i].b);
        // Labels a cluster by its members' parent names, or by the renderer's own name when it
        // hangs directly under the prefab root or has no parent, keeping the top 5 by count, for
        // example "Wallx6, Roofx2".
        var names = g.GroupBy(i =>
        {
          Transform p = items[i].r.transform.parent;
          return p && p != prefab.transform ? p.name : items[i].r.name;
        }).OrderByDescending(x => x.Count()).Take(5).Select(x => x.Key + "x" + x.Count());
        head.AppendLine(k + "  (" + all.center.x.ToString("F1") + "," + all.center.y.ToString("F1") + "," + all.center.z.ToString("F1")
                        + ")  (" + all.size.x.ToString("F1") + "," + all.size.y.ToString("F1") + "," + all.size.z.ToString("F1") + ")  "
                        + g.Count + "  " + string.Join(", ", names));
        List<Renderer> members = g.Select(i => items[i].r).ToList();
        Vector3 centre = all.center;
        // RenderIcon gets a callback that fills the GameObject it passes in; here the callback
        // adds a bare MeshFilter and MeshRenderer copy of each member, so the prefab itself is
        // never instantiated with its scripts.
        Texture2D tex = IconRender.RenderIcon(go =>
        {
          foreach (Renderer rr in members)
          {
            Mesh m = rr is MeshRenderer ? (rr.GetComponent<MeshFilter>() ? rr.GetComponent<MeshFilter>().sharedMesh : null) : (rr as SkinnedMeshRenderer).sharedMesh;
            if (!m) continue;
            var cp = new GameObject("m");
            cp.transform.SetParent(go.transform, false);
            // Shifts each copy by (centre x, lowest y, centre z) of the cluster, the same
            // reference that the centre column of the clusters file describes.
            cp.transform.position = rr.transform.position - new Vector3(centre.x, all.min.y, centre.z);
            cp.transform.rotation = rr.transform.rotation;
            // lossyScale includes the scale of every parent, because the copy is not placed in the
            // same hierarchy.
            cp.transform.localScale = rr.transform.lossyScale;
            cp.AddComponent<MeshFilter>().sharedMesh = m;
            cp.AddComponent<MeshRenderer>().sharedMaterials = rr.sharedMaterials;
          }
        }, 25f, 22f, 192);
        // A cluster that fails to render gets no PNG and no sheet cell, so the sheet cells follow
        // only the clusters that did render.
        if (tex != null)
        {
          File.WriteAllBytes(Path.Combine(folder, k.ToString("00") + ".png"), tex.EncodeToPNG());
          icons.Add(tex);
        }
      }
      File.WriteAllText(Path.Combine(Root, "loc-" + Safe(name) + "-clusters.txt"), head.ToString());
      if (icons.Count > 0)
      {
        // Six columns of 192-pixel cells, and rows is the count divided by 6 and rounded up: 13
        // icons give 3 rows and a 1152×576 sheet. SetPixels with a 192×192 block needs each icon
        // to be exactly that size.
        int cols = 6, rows = (icons.Count + cols - 1) / cols;
        var sheet = new Texture2D(cols * 192, rows * 192, TextureFormat.RGBA32, false);
        // Every pixel is filled with the dark grey background first, so empty cells in the last
        // row stay grey.
        sheet.SetPixels(Enumerable.Repeat(new Color(0.18f, 0.20f, 0.22f, 1f), cols * 192 * rows * 192).ToArray());
        for (int i = 0; i < icons.Count; i++)
        {
          Color[] px = icons[i].GetPixels();
          // Blends each icon over the same grey by its alpha, so transparent pixels turn into
          // background.
          for (int j = 0; j < px.Length; j++) px[j] = Color.Lerp(new Color(0.18f, 0.20f, 0.22f, 1f), px[j], px[j].a);
          // Texture y runs upward, so the row index is flipped: icon 0 goes in the top-left cell,
          // and with 3 rows icon 7 goes in column 1 of the middle row.
          sheet.SetPixels((i % cols) * 192, (rows - 1 - i / cols) * 192, 192, 192, px);
        }
        sheet.Apply();
        File.WriteAllBytes(Path.Combine(folder, "sheet.png"), sheet.EncodeToPNG());
        UnityEngine.Object.Destroy(sheet);
      }
      t.AddString("Location " + name + ": " + groups.Count + " clusters -> " + folder + " (sheet.png, one picture per number); tree in loc-" + Safe(name) + ".txt, list in loc-" + Safe(name) + "-clusters.txt");
    }

    /// <summary>One line per transform of a location prefab, down to depth 5.</summary>
    private static void DumpPart(Transform tr, int depth, StringBuilder sb)
    {
      // Counts renderers and colliders on this transform only, not on its children; NET, WEAR and
      // PIECE mark a ZNetView, WearNTear or Piece component.
      int rends = tr.GetComponents<Renderer>().Length;
      int colliders = tr.GetComponents<Collider>().Length;
      sb.Append(new string(' ', depth * 2)).Append(tr.name).Append("  pos ").Append(tr.localPosition.ToString("F1"))
        .Append(" scale ").Append(tr.localScale.ToString("F1"))
        .Append(rends > 0 ? "  R" + rends : "").Append(colliders > 0 ? "  C" + colliders : "")
        .Append(tr.GetComponent<ZNetView>() ? "  NET" : "").Append(tr.GetComponent<WearNTear>() ? "  WEAR" : "")
        .Append(tr.GetComponent<Piece>() ? "  PIECE" : "")
        .Append(tr.childCount > 0 ? "  (" + tr.childCount + " children)" : "").AppendLine();
      // Depth 0 is the prefab root, and children are listed down to depth 5; deeper transforms
      // show up only in their parent's "(n children)" count.
      if (depth < 5)
        foreach (Transform child in tr) DumpPart(child, depth + 1, sb);
    }

    /// <summary>A generated location: the rooms of its dungeon generator's theme, with a picture of each room prefab.</summary>
    private static void DumpRooms(Terminal t, GameObject prefab, string name, string folder)
    {
      // Inactive children are searched too; without a generator there is nothing to describe.
      var generator = prefab.GetComponentInChildren<DungeonGenerator>(true);
      if (generator == null) { t.AddString(name + " has no meshes and no dungeon generator: nothing to show."); return; }
      Room.Theme theme = generator.m_themes;
      // Keeps the rooms whose theme equals the generator's theme exactly.
      List<DungeonDB.RoomData> rooms = DungeonDB.GetRooms().Where(r => r.m_theme == theme).ToList();

      var head = new StringBuilder();
      head.AppendLine("rooms of " + name + " (generator theme " + theme + ", " + rooms.Count + " rooms, places " + generator.m_minRooms + "-" + generator.m_maxRooms + "): N  prefab  size(cells)  weight  flags  meshes  colliders  net  wear  top parts");
      var icons = new List<Texture2D>();
      int idx = 0;
      foreach (DungeonDB.RoomData rd in rooms)
      {
        // A room whose prefab fails to load, or loads as null, is skipped without using up an
        // index, so idx numbers the text lines and the PNG names the same way.
        try { rd.m_prefab.Load(); } catch (Exception) { continue; }
        GameObject go = rd.m_prefab.Asset;
        if (go == null) continue;
        Room room = go.GetComponent<Room>();
        var skip = new HashSet<Renderer>();
        foreach (LODGroup lg in go.GetComponentsInChildren<LODGroup>(true))
          foreach (var lod in lg.GetLODs().Skip(1))
            foreach (Renderer r in lod.renderers) if (r) skip.Add(r);
        List<Renderer> members = go.GetComponentsInChildren<Renderer>(true)
            .Where(r => r && !skip.Contains(r) && (r is MeshRenderer || r is SkinnedMeshRenderer)).ToList();
        Bounds all = default; bool any = false;
        foreach (Renderer r in members)
        {
          Bounds b = MeshBounds(r);
          if (b.size.sqrMagnitude <= 0f) continue;
          if (!any) { all = b; any = true; } else all.Encapsulate(b);
        }
        // The six most common names among the room's direct children, for example "Torchx4".
        var top = go.transform.Cast<Transform>().Select(c => c.name).GroupBy(s => s).OrderByDescending(g => g.Count()).Take(6).Select(g => g.Key + "x" + g.Count());
        // Flag words from the Room component's booleans; the string is empty when the prefab has
        // no Room.
        string flags = room == null ? "" : (room.m_entrance ? "entrance " : "") + (room.m_endCap ? "endcap " : "") + (room.m_divider ? "divider " : "") + (room.m_perimeter ? "perimeter " : "");
        head.AppendLine(idx + "  " + go.name + "  " + (room != null ? room.m_size.ToString() : "?") + "  " + (room ? room.m_weight : 0f) + "  " + flags
            + " " + members.Count + "  " + go.GetComponentsInChildren<Collider>(true).Length + "  " + go.GetComponentsInChildren<ZNetView>(true).Length
            + "  " + go.GetComponentsInChildren<WearNTear>(true).Length + "  " + string.Join(", ", top));
        // A room whose renderers give no bounds still gets its text line but no picture, so the
        // PNG numbers can skip values and the sheet, which holds only drawn rooms, can be shorter
        // than the list.
        if (any)
        {
          Vector3 centre = all.center; float low = all.min.y;
          Texture2D tex = IconRender.RenderIcon(g =>
          {
            foreach (Renderer r in members)
            {
              Mesh m = r is MeshRenderer ? (r.GetComponent<MeshFilter>() ? r.GetComponent<MeshFilter>().sharedMesh : null) : (r as SkinnedMeshRenderer).sharedMesh;
              if (!m) continue;
              var cp = new GameObject("m");
              cp.transform.SetParent(g.transform, false);
              // Same shift as for clusters: the room's horizontal centre and lowest point come to
              // zero.
              cp.transform.position = r.transform.position - new Vector3(centre.x, low, centre.z);
              cp.transform.rotation = r.transform.rotation;
              cp.transform.localScale = r.transform.lossyScale;
              cp.AddComponent<MeshFilter>().sharedMesh = m;
              cp.AddComponent<MeshRenderer>().sharedMaterials = r.sharedMaterials;
            }
          }, 35f, 25f, 192);
          if (tex != null)
          {
            // Room pictures go into a rooms subfolder of clusters_<name>, which is created only
            // once there is a picture to write.
            Directory.CreateDirectory(Path.Combine(folder, "rooms"));
            File.WriteAllBytes(Path.Combine(folder, "rooms", idx.ToString("00") + ".png"), tex.EncodeToPNG());
            icons.Add(tex);
          }
        }
        idx++;
      }
      File.WriteAllText(Path.Combine(Root, "loc-" + Safe(name) + "-rooms.txt"), head.ToString());
      if (icons.Count > 0)
      {
        int cols = 6, rows = (icons.Count + cols - 1) / cols;
        var sheet = new Texture2D(cols * 192, rows * 192, TextureFormat.RGBA32, false);
        sheet.SetPixels(Enumerable.Repeat(new Color(0.18f, 0.20f, 0.22f, 1f), cols * 192 * rows * 192).ToArray());
        for (int i = 0; i < icons.Count; i++)
        {
          Color[] px = icons[i].GetPixels();
          for (int j = 0; j < px.Length; j++) px[j] = Color.Lerp(new Color(0.18f, 0.20f, 0.22f, 1f), px[j], px[j].a);
          sheet.SetPixels((i % cols) * 192, (rows - 1 - i / cols) * 192, 192, 192, px);
        }
        sheet.Apply();
        File.WriteAllBytes(Path.Combine(folder, "sheet.png"), sheet.EncodeToPNG());
        UnityEngine.Object.Destroy(sheet);
      }
      t.AddString(name + " is built from " + rooms.Count + " rooms (" + theme + "): pictures in " + Path.Combine(folder, "rooms") + " and sheet.png; list in loc-" + Safe(name) + "-rooms.txt");
    }

    // -------------------------------------------------------- networked objects around the player

    private static void Near(Terminal t, float radius, string filter)
    {
      Player me = Player.m_localPlayer;
      if (!me) { t.AddString("Enter a world first."); return; }
      Vector3 origin = me.transform.position;
      // FindObjectsOfType returns only active loaded objects. Those without a ZDO, creatures and
      // the player are left out, and the radius is measured on the ground plane, ignoring height.
      var objs = UnityEngine.Object.FindObjectsOfType<ZNetView>()
          .Where(v => v && v.GetZDO() != null && !v.GetComponent<Character>() && !v.GetComponent<Player>()
                      && Vector2.Distance(new Vector2(v.transform.position.x, v.transform.position.z), new Vector2(origin.x, origin.z)) <= radius)
          .ToList();
      var report = new StringBuilder();
      report.AppendLine("Networked objects within " + radius + " m of " + origin.ToString("F0") + ": " + objs.Count);
      // One summary line per prefab name, the most frequent first, with the nearest instance's
      // offset from the player.
      foreach (var g in objs.GroupBy(v => Utils.GetPrefabName(v.gameObject)).OrderByDescending(g => g.Count()))
      {
        ZNetView v = g.OrderBy(x => (x.transform.position - origin).sqrMagnitude).First();
        report.AppendLine("  " + g.Key + " x" + g.Count() + "  nearest " + (v.transform.position - origin).ToString("F1")
                          + (v.GetComponent<WearNTear>() ? "  WEAR" : "") + (v.GetComponent<Piece>() ? "  PIECE" : "")
                          + "  colliders " + v.GetComponentsInChildren<Collider>(true).Length);
      }

      // Only objects whose prefab name contains the filter are grouped into buildings; the summary
      // above covers all of them.
      var near = objs.Where(v => Utils.GetPrefabName(v.gameObject).IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
      // Combined fills rs with the object's renderers and returns their joint bounds; an object
      // with no measurable mesh gives null and is dropped.
      var data = near.Select(v => { var rs = new List<Renderer>(); return new { v, rs, b = Combined(v, rs) }; })
                     .Where(x => x.b != null).ToList();
      int[] parent = Enumerable.Range(0, data.Count).ToArray();
      int Find(int i) { while (parent[i] != i) { parent[i] = parent[parent[i]]; i = parent[i]; } return i; }
      for (int i = 0; i < data.Count; i++)
        for (int j = i + 1; j < data.Count; j++)
        {
          // The same pairwise union-find as for locations, with a 0.6 expansion; here single
          // objects form groups of their own and are kept.
          Bounds bb = data[i].b.Value; bb.Expand(0.6f);
          if (!bb.Intersects(data[j].b.Value)) continue;
          int a = Find(i), b = Find(j);
          if (a != b) parent[a] = b;
        }
      // Groups are numbered by how close their first member is to the player, nearest first.
      var groups = Enumerable.Range(0, data.Count).GroupBy(Find).Select(g => g.ToList())
          .OrderBy(g => (data[g[0]].v.transform.position - origin).sqrMagnitude).ToList();

      string folder = Folder("near");
      var icons = new List<Texture2D>();
      report.AppendLine().AppendLine("Buildings made of '" + filter + "' objects (" + near.Count + " objects, " + groups.Count
          + " groups); members: prefab  position  rotation(euler)  scale  relative to the centre of the group, floor level 0");
      // At most 40 groups are reported and drawn.
      for (int k = 0; k < groups.Count && k < 40; k++)
      {
        List<int> g = groups[k];
        Bounds all = data[g[0]].b.Value;
        foreach (int i in g) all.Encapsulate(data[i].b.Value);
        report.AppendLine().AppendLine("[" + k + "] " + g.Count + " objects, size (" + all.size.x.ToString("F1") + "," + all.size.y.ToString("F1") + "," + all.size.z.ToString("F1")
                                       + "), " + (all.center - origin).ToString("F0") + " from you");
        // The reference point is the group's horizontal centre at its lowest point, so the listed
        // positions put the floor at y 0.
        Vector3 centre = new Vector3(all.center.x, all.min.y, all.center.z);
        foreach (int i in g)
        {
          ZNetView v = data[i].v;
          Vector3 rel = v.transform.position - centre;
          report.AppendLine("   " + Utils.GetPrefabName(v.gameObject) + "  " + rel.ToString("F2") + "  " + v.transform.eulerAngles.ToString("F1")
                            + "  " + v.transform.lossyScale.ToString("F2") + (v.GetComponent<WearNTear>() ? "  WEAR" : ""));
        }
        List<Renderer> members = g.SelectMany(i => data[i].rs).ToList();
        Texture2D tex = IconRender.RenderIcon(go =>
        {
          foreach (Renderer r in members)
          {
            Mesh m = r is MeshRenderer ? (r.GetComponent<MeshFilter>() ? r.GetComponent<MeshFilter>().sharedMesh : null) : (r as SkinnedMeshRenderer).sharedMesh;
            if (!m) continue;
            var cp = new GameObject("m");
            cp.transform.SetParent(go.transform, false);
            cp.transform.position = r.transform.position - centre;
            cp.transform.rotation = r.transform.rotation;
            cp.transform.localScale = r.transform.lossyScale;
            cp.AddComponent<MeshFilter>().sharedMesh = m;
            cp.AddComponent<MeshRenderer>().sharedMaterials = r.sharedMaterials;
          }
        }, 25f, 22f, 192);
        // A failed render still takes a slot, as null, so sheet cell k stays group k, and null
        // cells are left grey.
        if (tex != null) { File.WriteAllBytes(Path.Combine(folder, k.ToString("00") + ".png"), tex.EncodeToPNG()); icons.Add(tex); }
        else icons.Add(null);
      }
      File.WriteAllText(Path.Combine(Root, "near.txt"), report.ToString());
      // Math.Max keeps at least one row, so sheet.png is written even when there are no groups.
      int cols = 6, rows = Math.Max(1, (icons.Count + cols - 1) / cols);
      var sheet = new Texture2D(cols * 192, rows * 192, TextureFormat.RGBA32, false);
      sheet.SetPixels(Enumerable.Repeat(new Color(0.18f, 0.20f, 0.22f, 1f), cols * 192 * rows * 192).ToArray());
      for (int i = 0; i < icons.Count; i++)
      {
        if (icons[i] == null) continue;
        Color[] px = icons[i].GetPixels();
        for (int j = 0; j < px.Length; j++) px[j] = Color.Lerp(new Color(0.18f, 0.20f, 0.22f, 1f), px[j], px[j].a);
        sheet.SetPixels((i % cols) * 192, (rows - 1 - i / cols) * 192, 192, 192, px);
      }
      sheet.Apply();
      File.WriteAllBytes(Path.Combine(folder, "sheet.png"), sheet.EncodeToPNG());
      UnityEngine.Object.Destroy(sheet);
      t.AddString("Near " + radius + " m: " + objs.Count + " objects, " + groups.Count + " '" + filter + "' groups -> " + Path.Combine(Root, "near.txt") + " and " + folder + "\\sheet.png");
    }

    /// <summary>The visible meshes of a networked object: LODs after 0 are copies of the same mesh.</summary>
    internal static Bounds? Combined(ZNetView v, List<Renderer> rends)
    {
      var skip = new HashSet<Renderer>();
      foreach (LODGroup lg in v.GetComponentsInChildren<LODGroup>(true))
        foreach (var lod in lg.GetLODs().Skip(1))
          foreach (Renderer r in lod.renderers) if (r) skip.Add(r);
      Bounds? all = null;
      foreach (Renderer r in v.GetComponentsInChildren<Renderer>(true))
      {
        if (!r || skip.Contains(r) || !(r is MeshRenderer || r is SkinnedMeshRenderer)) continue;
        // Every mesh renderer goes into rends, even with zero bounds, so the icon can include it;
        // only renderers with a size add to the returned bounds, which stay null when none do.
        rends.Add(r);
        Bounds b = MeshBounds(r);
        if (b.size.sqrMagnitude <= 0f) continue;
        all = all == null ? b : Merge(all.Value, b);
      }
      return all;
    }

    // ------------------------------------------------------------------------- copy an area

    private static void CopyArea(Terminal t, string name, Vector3 centre, float radius, string filter)
    {
      // Needs the ZDO manager, the prefab registry and the zone system of a loaded world.
      if (ZDOMan.instance == null || ZNetScene.instance == null || ZoneSystem.instance == null)
      {
        t.AddString("Enter a world first.");
        return;
      }

      var zdos = new List<ZDO>();
      // Collects the ZDOs of the sectors that FindSectorObjects returns around the zone containing
      // the centre; the radius filter below then narrows them down.
      ZDOMan.instance.FindSectorObjects(ZoneSystem.GetZone(centre), new SimulationDistance(2, 0, true), zdos, null);

      var parts = new List<(string prefab, ZDO z)>();
      var skipped = new SortedDictionary<string, int>();
      foreach (ZDO z in zdos)
      {
        Vector3 off = z.GetPosition() - centre;
        // Keeps a cylinder: up to radius away horizontally and up to radius in height. With radius
        // 15 an object 10 m away and 12 m higher is kept, and one 16 m away is not.
        if (new Vector2(off.x, off.z).magnitude > radius || Mathf.Abs(off.y) > radius) continue;
        // ZDOs whose prefab hash is not registered are dropped without being counted.
        GameObject prefab = ZNetScene.instance.GetPrefab(z.GetPrefab());
        if (prefab == null) continue;
        string pn = prefab.name;
        // Not part of a building: creatures, items, plants, trees, the location marker.
        if (prefab.GetComponent<Character>() || prefab.GetComponent<ItemDrop>() || prefab.GetComponent<Pickable>()
            || prefab.GetComponent<TreeBase>() || prefab.GetComponent<TreeLog>() || prefab.GetComponent<LocationProxy>()
            || pn.StartsWith("_") || (filter.Length > 0 && pn.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0))
        {
          // Left-out prefabs are counted by name; the counts are used only in the messages.
          skipped[pn] = skipped.TryGetValue(pn, out int c) ? c + 1 : 1;
          continue;
        }
        parts.Add((pn, z));
      }

      if (parts.Count == 0)
      {
        t.AddString("No saved objects within " + radius + " m of " + centre.ToString("F0") + (skipped.Count > 0 ? " (skipped: " + string.Join(", ", skipped.Keys.Take(8)) + ")" : "") + ". Check the coordinates or enlarge the radius.");
        return;
      }

      var sb = new StringBuilder();
      sb.AppendLine("# copy " + name + "  centre " + centre.x.ToString("F2", CultureInfo.InvariantCulture) + " " + centre.y.ToString("F2", CultureInfo.InvariantCulture) + " " + centre.z.ToString("F2", CultureInfo.InvariantCulture) + "  radius " + radius + "  parts " + parts.Count);
      sb.AppendLine("# prefab<TAB>x y z (relative to the centre)<TAB>rotation x y z w<TAB>scale x y z");
      // Sorted by prefab name and then by x, so the file is grouped by prefab.
      foreach (var it in parts.OrderBy(x => x.prefab).ThenBy(x => x.z.GetPosition().x))
      {
        // The position is stored relative to the centre, and the rotation is the ZDO's world
        // quaternion.
        Vector3 p = it.z.GetPosition() - centre;
        Quaternion r = it.z.GetRotation();
        Vector3 sc = it.z.GetVec3(ZDOVars.s_scaleHash, Vector3.one);
        // The scale defaults to 1 when the ZDO has none, and a stored zero is also turned into 1.
        if (sc == Vector3.zero) sc = Vector3.one;
        // Fields are separated by tabs and numbers by spaces, which is the layout Paste splits.
        sb.AppendLine(it.prefab + "\t" + F(p.x) + " " + F(p.y) + " " + F(p.z)
                      + "\t" + F(r.x) + " " + F(r.y) + " " + F(r.z) + " " + F(r.w)
                      + "\t" + F(sc.x) + " " + F(sc.y) + " " + F(sc.z));
      }
      Directory.CreateDirectory(Root);
      string file = Path.Combine(Root, "copy-" + Safe(name) + ".txt");
      File.WriteAllText(file, sb.ToString());
      string list = string.Join(", ", parts.GroupBy(x => x.prefab).OrderByDescending(g => g.Count())
          .Take(10).Select(g => g.Key + " x" + g.Count()));
      t.AddString("Saved " + parts.Count + " objects to " + file + ": " + list
                  + (skipped.Count > 0 ? "  (left out: creatures, items, plants, trees: " + skipped.Values.Sum() + ")" : ""));
    }

    /// <summary>
    /// Invariant culture with up to three decimals and no trailing zeros: 12.3456 becomes "12.346"
    /// and 3 becomes "3", which float.Parse with the invariant culture reads back.
    /// </summary>
    private static string F(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);

    private static void Paste(Terminal t, string name, float distance)
    {
      if (name == "clear")
      {
        // Destroying a root takes its children with it; the reported count includes entries
        // already destroyed some other way.
        foreach (GameObject g in Pasted) if (g) UnityEngine.Object.Destroy(g);
        t.AddString("Removed " + Pasted.Count + " pasted copies.");
        Pasted.Clear();
        return;
      }
      Player me = Player.m_localPlayer;
      if (!me || !ZNetScene.instance) { t.AddString("Enter a world first."); return; }
      // Reads the file that CopyArea wrote for the same name, sanitised the same way.
      string file = Path.Combine(Root, "copy-" + Safe(name) + ".txt");
      if (!File.Exists(file)) { t.AddString("No " + file + " (rnr copyarea first)."); return; }

      var inv = CultureInfo.InvariantCulture;
      // float.Parse throws on a malformed number, which ends the paste; the command's catch
      // reports it, and the parts pasted so far stay listed for paste clear.
      Func<string, float[]> numbers = s => s.Split(' ').Select(x => float.Parse(x, inv)).ToArray();

      // In front of the player, on the ground, turned towards the player.
      Vector3 fwd = me.transform.forward; fwd.y = 0f; fwd.Normalize();
      // The target point is distance metres along the player's flattened facing, then dropped to
      // the ground height there.
      Vector3 at = me.transform.position + fwd * distance;
      at.y = ZoneSystem.instance.GetGroundHeight(at);
      var root = new GameObject("RnR paste " + name);
      root.transform.position = at;
      // The root faces back toward the player; each part's stored rotation is applied as a local
      // rotation, so the whole copy turns with the root instead of keeping its original world
      // orientation.
      root.transform.rotation = Quaternion.LookRotation(-fwd);
      Pasted.Add(root);

      int spawned = 0, missing = 0;
      var unknown = new HashSet<string>();
      // The flag keeps ZNetView from setting up the local copies as network objects; their ZNetViews are removed below.
      ZNetView.m_forceDisableInit = true;
      try
      {
        foreach (string line in File.ReadAllLines(file))
        {
          // Blank lines and '#' header lines are skipped, and so are lines with fewer than four
          // tab fields.
          if (line.Length == 0 || line[0] == '#') continue;
          string[] f = line.Split('\t');
          if (f.Length < 4) continue;
          GameObject prefab = ZNetScene.instance.GetPrefab(f[0]);
          // Prefabs this game does not register are counted, and each is named once in the
          // message.
          if (prefab == null) { missing++; unknown.Add(f[0]); continue; }
          float[] p = numbers(f[1]), q = numbers(f[2]), s = numbers(f[3]);
          // Instantiated as a child of root without keeping its world position, so the
          // centre-relative values become offsets from the paste point.
          GameObject go = UnityEngine.Object.Instantiate(prefab, root.transform, false);
          go.transform.localPosition = new Vector3(p[0], p[1], p[2]);
          go.transform.localRotation = new Quaternion(q[0], q[1], q[2], q[3]);
          go.transform.localScale = new Vector3(s[0], s[1], s[2]);
          spawned++;
        }
      }
      finally { ZNetView.m_forceDisableInit = false; }

      // The copy is only to look at: no wear, no destruction, no building piece, no network object.
      foreach (WearNTear w in root.GetComponentsInChildren<WearNTear>(true)) UnityEngine.Object.DestroyImmediate(w);
      // DestroyImmediate removes the components at once instead of at the end of the frame, so the
      // bounds measured below already see the stripped copy.
      foreach (Destructible d in root.GetComponentsInChildren<Destructible>(true)) UnityEngine.Object.DestroyImmediate(d);
      foreach (Piece pc in root.GetComponentsInChildren<Piece>(true)) UnityEngine.Object.DestroyImmediate(pc);
      foreach (ZNetView v in root.GetComponentsInChildren<ZNetView>(true)) UnityEngine.Object.DestroyImmediate(v);

      // Stand the copy on the ground: its lowest point is on it.
      Bounds? all = null;
      foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true))
      {
        // Particle renderers are left out of the ground measure.
        if (r is ParticleSystemRenderer) continue;
        Bounds b = MeshBounds(r);
        if (b.size.sqrMagnitude <= 0f) continue;
        all = all == null ? b : Merge(all.Value, b);
      }
      // Moves the root so the lowest mesh point sits 0.02 above the ground height: with ground at
      // 30 and the lowest point at 29.4, the root moves up 0.62.
      if (all != null) root.transform.position += Vector3.up * (at.y - (all.Value.min.y) + 0.02f);

      t.AddString("Pasted " + name + ": " + spawned + " parts, " + distance.ToString("0") + " m in front of you"
                  + (missing > 0 ? "; unknown prefabs left out: " + string.Join(", ", unknown) : "") + ".  rnr paste clear removes it.");
    }

    /// <summary>
    /// Returns a new box that encloses both; Bounds is a struct, so a is copied and neither
    /// argument changes.
    /// </summary>
    private static Bounds Merge(Bounds a, Bounds b) { Bounds c = a; c.Encapsulate(b); return c; }
    /// <summary>A screenshot of the whole window. The console has to be closed and the panel opened
    /// while the countdown runs; the frame is saved at the end of it.</summary>
    private static void Screen(Terminal t, float seconds)
    {
      // The file name carries the local time of the request as hours, minutes and seconds.
      string file = Path.Combine(Root, "screen-" + DateTime.Now.ToString("HHmmss") + ".png");
      Directory.CreateDirectory(Root);
      // Runs as a coroutine on the plugin's MonoBehaviour, so the command returns at once and the
      // capture happens later.
      Plugin.Instance.StartCoroutine(Shoot(file, seconds));
      t.AddString("Screenshot in " + seconds.ToString("0") + " s: close the console and open what you want to see. File: " + file);
    }

    private static IEnumerator Shoot(string file, float seconds)
    {
      yield return new WaitForSeconds(seconds);
      // Waiting for the end of the frame means the frame is fully rendered when ReadPixels copies
      // the screen.
      yield return new WaitForEndOfFrame();
      // RGB24 drops alpha, and the size is read at capture time, after the delay.
      var tex = new Texture2D(UnityEngine.Screen.width, UnityEngine.Screen.height, TextureFormat.RGB24, false);
      tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
      tex.Apply();
      File.WriteAllBytes(file, tex.EncodeToPNG());
      UnityEngine.Object.Destroy(tex);
      Plugin.Instance.LogInfo("Screenshot saved: " + file);
    }

    /// <summary>
    /// The method Screen hides UnityEngine.Screen inside this class, so these properties read the
    /// window size through the full name.
    /// </summary>
    private static class Screen_
    {
      internal static int W => UnityEngine.Screen.width;
      internal static int H => UnityEngine.Screen.height;
    }
  }
}
