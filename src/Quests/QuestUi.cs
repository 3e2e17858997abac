/*
 * Builds the mod's windows out of Unity UI objects made in code. Rect makes a UI-layer child
 * pinned to one anchor point, and Box, Label, Scroll and Tick add images, text, a scrolling list
 * or a check mark to such children. Scroll returns its content column through an out parameter for
 * callers to fill. Scale gives the factor that shrinks a window to the screen, and Hex turns a
 * colour into text. Title and Body are not readonly, so a change to them applies to every window
 * built afterwards.
 */
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace RootsAndRemedies.Foods.Quests
{
    internal static class QuestUi
    {
        internal static Color Title = new Color(1f, 0.82f, 0.25f, 1f);
        internal static Color Body = new Color(0.98f, 0.95f, 0.9f, 1f);
        internal static readonly Color Orange = new Color(1f, 0.63f, 0.235f, 1f);
        internal static readonly Color Green = new Color(0.45f, 0.9f, 0.45f, 1f);
        internal static readonly Color Grey = new Color(0.65f, 0.62f, 0.58f, 1f);

        internal static readonly Color HudGold = new Color(1f, 0.82f, 0.25f, 1f);
        internal static readonly Color HudBeige = new Color(0.85f, 0.73f, 0.53f, 1f);
        internal static readonly Color HudGreen = new Color(0.35f, 0.85f, 0.35f, 1f);
        internal static readonly Color HudGrey = new Color(0.6f, 0.6f, 0.6f, 1f);

        internal static RectTransform Rect(string name, Transform parent, Vector2 anchor, Vector2 pivot, Vector2 pos, Vector2 size)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            // Layer 5 is Unity's built-in UI layer.
            go.layer = 5;
            // With worldPositionStays false, the local values set below are kept as given instead
            // of being adjusted for the parent's transform.
            go.transform.SetParent(parent, false);
            RectTransform rt = (RectTransform)go.transform;
            // Equal anchors mean sizeDelta is the absolute size and the rect does not stretch with
            // its parent.
            rt.anchorMin = rt.anchorMax = anchor;
            rt.pivot = pivot;
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
            return rt;
        }

        /// <summary>
        /// Fills the parent, inset by pad on every side: pad 4 in a 100x40 parent leaves 92x32.
        /// </summary>
        internal static void Stretch(RectTransform rt, float pad = 0)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(pad, pad);
            rt.offsetMax = new Vector2(-pad, -pad);
        }

        internal static Image Box(string name, Transform parent, Vector2 anchor, Vector2 pivot, Vector2 pos, Vector2 size, Color color)
        {
            Image img = Rect(name, parent, anchor, pivot, pos, size).gameObject.AddComponent<Image>();
            img.color = color;
            return img;
        }

        internal static Text Label(string name, Transform parent, Vector2 anchor, Vector2 pivot, Vector2 pos, Vector2 size, int fontSize, Color color, TextAnchor align = TextAnchor.MiddleLeft, bool outline = false, bool bold = true)
        {
            RectTransform rt = Rect(name, parent, anchor, pivot, pos, size);
            Text txt = rt.gameObject.AddComponent<Text>();
            txt.font = bold ? GUIManager.Instance.AveriaSerifBold : GUIManager.Instance.AveriaSerif;
            txt.fontSize = fontSize;
            txt.color = color;
            txt.alignment = align;
            txt.horizontalOverflow = HorizontalWrapMode.Wrap;
            // Text wraps at the rect's width, and lines past its height are cut off rather than
            // spilling out.
            txt.verticalOverflow = VerticalWrapMode.Truncate;
            txt.supportRichText = true;
            // Labels take no pointer hits, so clicks pass through to a button underneath.
            txt.raycastTarget = false;
            if (outline)
            {
                Outline ol = rt.gameObject.AddComponent<Outline>();
                ol.effectColor = Color.black;
                ol.effectDistance = new Vector2(1.5f, -1.5f);
            }
            return txt;
        }

        internal static ScrollRect Scroll(string name, Transform parent, Vector2 pos, Vector2 size, out RectTransform content, float spacing)
        {
            Vector2 topLeft = new Vector2(0f, 1f);
            // The transparent Image still receives pointer raycasts, so wheel and drag input over
            // empty parts of the area reaches the ScrollRect.
            Image bg = Box(name, parent, topLeft, topLeft, pos, size, new Color(0, 0, 0, 0));
            RectTransform viewport = Rect("Viewport", bg.transform, topLeft, topLeft, Vector2.zero, Vector2.zero);
            viewport.anchorMin = Vector2.zero;
            viewport.anchorMax = Vector2.one;
            viewport.offsetMin = new Vector2(0, 0);
            // The viewport stops 20 units short of the right edge, which leaves room for the
            // 12-wide bar placed 2 units in from that edge.
            viewport.offsetMax = new Vector2(-20, 0);
            viewport.gameObject.AddComponent<RectMask2D>();

            // The content spans the viewport's width and is pinned at the top with a top pivot, so
            // a taller content grows downward.
            content = Rect("Content", viewport, topLeft, new Vector2(0.5f, 1f), Vector2.zero, Vector2.zero);
            content.anchorMin = new Vector2(0f, 1f);
            content.anchorMax = new Vector2(1f, 1f);
            content.offsetMin = Vector2.zero;
            content.offsetMax = Vector2.zero;
            VerticalLayoutGroup vlg = content.gameObject.AddComponent<VerticalLayoutGroup>();
            vlg.spacing = spacing;
            vlg.childControlWidth = true;
            vlg.childControlHeight = true;
            vlg.childForceExpandWidth = true;
            // Rows keep their preferred heights, and the fitter sums them: three 40-high rows with
            // spacing 6 make the content 132 high.
            vlg.childForceExpandHeight = false;
            ContentSizeFitter fit = content.gameObject.AddComponent<ContentSizeFitter>();
            fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            RectTransform barRt = Rect("Scrollbar", bg.transform, new Vector2(1f, 0f), new Vector2(1f, 0.5f), Vector2.zero, Vector2.zero);
            barRt.anchorMin = new Vector2(1f, 0f);
            barRt.anchorMax = new Vector2(1f, 1f);
            // Anchored from bottom to top at the right edge, the bar is 12 wide and as tall as the
            // area; its right pivot makes the -2 offset a gap from the edge.
            barRt.sizeDelta = new Vector2(12f, 0f);
            barRt.anchoredPosition = new Vector2(-2f, 0f);
            barRt.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.35f);
            // The handle's size is left at zero because the Scrollbar sets its anchors from the
            // scroll position.
            RectTransform handle = Rect("Handle", barRt, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            Image handleImg = handle.gameObject.AddComponent<Image>();
            handleImg.color = Orange;
            Scrollbar bar = barRt.gameObject.AddComponent<Scrollbar>();
            bar.direction = Scrollbar.Direction.BottomToTop;
            bar.handleRect = handle;
            bar.targetGraphic = handleImg;

            ScrollRect sr = bg.gameObject.AddComponent<ScrollRect>();
            sr.viewport = viewport;
            sr.content = content;
            sr.horizontal = false;
            sr.vertical = true;
            // Clamped stops the content at its ends with no elastic overshoot.
            sr.movementType = ScrollRect.MovementType.Clamped;
            sr.scrollSensitivity = 30f;
            sr.verticalScrollbar = bar;
            // The bar is shown even when the content fits without scrolling.
            sr.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
            return sr;
        }

        /// <summary>
        /// Draws a 24x24 check mark centred on the parent's right edge from two green bars: a short
        /// one turned +45 degrees and a long one turned -45.
        /// </summary>
        internal static void Tick(Transform parent, Vector2 pos)
        {
            RectTransform tick = Rect("Tick", parent, new Vector2(1f, 0.5f), new Vector2(0.5f, 0.5f), pos, new Vector2(24f, 24f));
            Bar(tick, new Vector2(-4f, -3f), new Vector2(4f, 10f), 45f);
            Bar(tick, new Vector2(3f, 1f), new Vector2(4f, 18f), -45f);
        }

        private static void Bar(Transform parent, Vector2 pos, Vector2 size, float angle)
        {
            RectTransform rt = Rect("Bar", parent, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), pos, size);
            rt.localRotation = Quaternion.Euler(0f, 0f, angle);
            Image img = rt.gameObject.AddComponent<Image>();
            img.color = Green;
            img.raycastTarget = false;
        }

        // Shrinks the 760x580 food window (and a margin) to fit the canvas; never enlarges it.
        internal static float Scale()
        {
            Canvas canvas = GUIManager.CustomGUIFront ? GUIManager.CustomGUIFront.GetComponentInParent<Canvas>() : null;
            // The canvas scale factor converts screen pixels to canvas units; without a canvas, a
            // factor of 1 is used.
            float units = canvas && canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;
            // For example, a 1280x720 screen at scale 2 gives 640/800 = 0.8 and 360/620 ≈ 0.58, so
            // the window is drawn at 0.58. At 1920x1080 with scale 1.5, both ratios exceed 1, so
            // the result is capped at 1.
            float fit = Mathf.Min(Screen.width / units / 800f, Screen.height / units / 620f);
            return fit > 0f ? Mathf.Min(1f, fit) : 1f;
        }

        internal static string Hex(Color c)
        {
            // Gives six hex digits with no leading '#', and alpha is dropped; callers add the '#'
            // themselves.
            return ColorUtility.ToHtmlStringRGB(c);
        }
    }
}
