using System;
using System.Linq;
using UnityEngine;

namespace RootsAndRemedies.Foods;

/// <summary>
/// Renders a dish without a world object: build, light, capture, destroy. The
/// <c>build</c> delegate receives the holder object and fills it with the model.
/// </summary>
internal static class IconRender
{
  /// <summary>
  /// A fresh texture on every call, or null when the capture covers too little of the frame.
  /// </summary>
  internal static Texture2D RenderIcon(
    Action<GameObject> build, float yaw, float pitch, int size = 128)
  {
    if (IconSizing.NoGpu) return null;

    GameObject model = null, cameraObject = null, key = null, fill = null;
    RenderTexture target = null;
    Texture2D texture = null;
    try
    {
      model = new GameObject("RNR icon model");
      build(model);

      foreach (var t in model.GetComponentsInChildren<Transform>(true))
        t.gameObject.layer = 30; // only the icon camera and lights see this layer
      var renderers = model.GetComponentsInChildren<Renderer>();
      // A model with no renderers has no bounds to frame, so it returns null.
      if (renderers.Length == 0) return null;
      var bounds = renderers[0].bounds;
      foreach (var r in renderers) bounds.Encapsulate(r.bounds);

      cameraObject = new GameObject("RNR icon camera");
      var cam = cameraObject.AddComponent<Camera>();
      // Kept disabled so it draws only on the explicit Render call below.
      cam.enabled = false;
      cam.clearFlags = CameraClearFlags.SolidColor;
      cam.backgroundColor = new Color(0, 0, 0, 0);
      cam.cullingMask = 1 << 30;
      cam.orthographic = true;
      // Orthographic size is half the view height. The bounding-sphere radius times 1.02 keeps the
      // model in frame from any angle. Extents (1,1,1) give about 1.77.
      cam.orthographicSize = bounds.extents.magnitude * 1.02f;
      cam.transform.position = bounds.center
        + Quaternion.Euler(pitch, yaw, 0f) * Vector3.back * 8f;
      cam.transform.LookAt(bounds.center);
      cam.nearClipPlane = 0.1f;
      cam.farClipPlane = 30f;

      key = new GameObject("RNR icon key");
      var keyLight = key.AddComponent<Light>();
      keyLight.type = LightType.Directional;
      keyLight.cullingMask = 1 << 30;
      keyLight.color = new Color(1f, 0.93f, 0.82f);
      keyLight.intensity = 1.15f;
      // The key and fill lights are offset from the view yaw, so lighting stays the same relative
      // to whatever angle is chosen.
      key.transform.rotation = Quaternion.Euler(40f, yaw - 35f, 0f);

      fill = new GameObject("RNR icon fill");
      var fillLight = fill.AddComponent<Light>();
      fillLight.type = LightType.Directional;
      fillLight.cullingMask = 1 << 30;
      fillLight.color = new Color(0.65f, 0.72f, 0.85f);
      fillLight.intensity = 0.55f;
      fill.transform.rotation = Quaternion.Euler(15f, yaw + 140f, 0f);

      target = RenderTexture.GetTemporary(size, size, 24, RenderTextureFormat.ARGB32);
      cam.targetTexture = target;
      cam.Render();

      // The previous active target is restored, so other rendering is left as it was.
      var previousTarget = RenderTexture.active;
      RenderTexture.active = target;
      texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
      texture.filterMode = FilterMode.Bilinear;
      texture.ReadPixels(new Rect(0, 0, size, size), 0, 0);
      texture.Apply();
      RenderTexture.active = previousTarget;

      var opaque = texture.GetPixels32().Count(p => p.a > 40);
      // At size 128, more than 1310 pixels (8% of 16384) need alpha above 40, or the capture is
      // rejected and its texture destroyed.
      if (opaque > size * size * 0.08f) return texture;
      UnityEngine.Object.DestroyImmediate(texture);
      return null;
    }
    catch (Exception e)
    {
      Plugin.Instance.LogInfo($"Icon render failed: {e.Message}");
      if (texture) UnityEngine.Object.DestroyImmediate(texture);
      return null;
    }
    finally
    {
      // This runs on every path, including the early null returns and exceptions. The returned
      // texture is not destroyed here, so the caller owns it.
      if (target != null) RenderTexture.ReleaseTemporary(target);
      foreach (var o in new[] { model, cameraObject, key, fill })
        if (o) UnityEngine.Object.DestroyImmediate(o);
    }
  }
}
