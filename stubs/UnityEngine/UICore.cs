// Stand-in for the Unity engine's UI-side core types in UnityEngine (Canvas, Font, text enums): storage only.
namespace UnityEngine;

public enum RenderMode { ScreenSpaceOverlay = 0 }

public class Canvas : Behaviour
{
    public bool isRootCanvas => transform.parent is null || transform.parent.gameObject.GetComponentInParent<Canvas>(true) is null;
    public RenderMode renderMode { get; set; }
    public float scaleFactor { get; set; } = 1f;
}

public class Font : Object { }

public enum TextAnchor { UpperLeft = 0, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5 }

public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }

public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }
