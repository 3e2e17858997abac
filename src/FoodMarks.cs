/*
 * Shows a small smoked or dried badge on food items in the inventory grid, the hotbar and the
 * tooltip title. Three Harmony postfixes run after the game's own UI refresh, work out a kind per
 * slot with Kind (0 none, 1 smoked, 2 dried) from Plugin.Registered, and pass it to Apply or Icon.
 * Those create a named Image child once and afterwards only resize, move, swap its sprite or
 * toggle it. The two sprites are loaded lazily from embedded resources and cached in static fields
 * shared by both drawing paths, and each postfix catches every exception so badge errors do not
 * propagate into the patched method.
 */
using System;
using System.IO;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RootsAndRemedies.Foods
{
    internal static class FoodMarks
    {
        private const string Child = "RNR food mark";
        /// <summary>
        /// Side and Margin are pixel sizes for an element Slot (64) pixels wide; Apply scales both
        /// by the element's actual width.
        /// </summary>
        private const float Side = 15f, Margin = 3f, Slot = 64f;
        private static Sprite smoke, dried;

        /// <summary>
        /// Returns null when the resource is missing or the bytes fail to decode. The read loop is
        /// needed because Stream.Read may return fewer bytes than requested; LoadImage replaces the
        /// 2x2 placeholder size with the image's own size.
        /// </summary>
        private static Sprite Load(string file)
        {
            using (var s = typeof(FoodMarks).Assembly.GetManifestResourceStream("RNR.Marks." + file))
            {
                if (s == null) return null;
                var data = new byte[s.Length]; int n = 0;
                while (n < data.Length) { int r = s.Read(data, n, data.Length - n); if (r == 0) break; n += r; }
                var t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!ImageConversion.LoadImage(t, data)) return null;
                t.filterMode = FilterMode.Bilinear; t.wrapMode = TextureWrapMode.Clamp;
                return Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f), 100f);
            }
        }

        /// <summary>
        /// Any food found in Plugin.Registered under its shared name that is not smoked counts as
        /// dried (2); a null item, null shared data or an unregistered name gives 0.
        /// </summary>
        internal static int Kind(ItemDrop.ItemData item)
        {
            if (item?.m_shared == null) return 0;
            if (!Plugin.Registered.TryGetValue(item.m_shared.m_name, out var def)) return 0;
            return def.Smoked ? 1 : 2;
        }

        private const string TipChild = "RNR tooltip mark";

        // Inline icon placed after the tooltip topic text.
        internal static void Icon(TMP_Text text, int kind)
        {
            if (!text) return;
            var child = text.transform.Find(TipChild);
            // Kind 0 only hides an existing badge and never creates one.
            if (kind == 0) { if (child && child.gameObject.activeSelf) child.gameObject.SetActive(false); return; }
            // A failed load leaves the field null, so the ?? check tries loading again on the next
            // call.
            var s = kind == 1 ? smoke ?? (smoke = Load("mark-smoke.png")) : dried ?? (dried = Load("mark-dried.png"));
            if (!s) return;
            // The gap is 1.3 times the font size; the badge (0.95 em) is centred 0.675 em before
            // the end of the measured text, so with font size 20 it spans from 23 to 4 units
            // before the end, inside the 26-unit gap.
            text.text += "<space=1.3em>";   // leaves a gap for the mark after the text
            float ts = text.fontSize;
            var size = text.GetPreferredValues(text.text);
            var rect = text.rectTransform.rect;
            var m = text.margin;
            var h = text.horizontalAlignment;
            // tx is the text's left edge and ty its vertical centre in the rect's coordinates,
            // chosen by alignment; any other alignment falls back to left and middle.
            float tx = h == HorizontalAlignmentOptions.Right ? rect.xMax - m.z - size.x
                : h == HorizontalAlignmentOptions.Center ? rect.center.x - size.x / 2f
                : rect.xMin + m.x;
            var v = text.verticalAlignment;
            float ty = v == VerticalAlignmentOptions.Bottom ? rect.yMin + m.y + size.y / 2f
                : v == VerticalAlignmentOptions.Top ? rect.yMax - m.w - size.y / 2f
                : rect.center.y;
            // The child is created once and found by name afterwards, so repeated tooltip updates
            // reuse one Image.
            if (!child)
            {
                var go = new GameObject(TipChild, typeof(RectTransform), typeof(Image));
                go.transform.SetParent(text.transform, false);
                child = go.transform;
                var img = go.GetComponent<Image>();
                img.raycastTarget = false;
                img.preserveAspect = true;
                var tr = (RectTransform)child;
                tr.pivot = tr.anchorMin = tr.anchorMax = new Vector2(0.5f, 0.5f);
            }
            var rt = (RectTransform)child;
            float badgeSize = ts * 0.95f;
            rt.sizeDelta = new Vector2(badgeSize, badgeSize);
            rt.anchoredPosition = new Vector2(tx + size.x - ts * 1.15f + badgeSize / 2f, ty);
            var image = child.GetComponent<Image>();
            if (image.sprite != s) image.sprite = s;
            if (!child.gameObject.activeSelf) child.gameObject.SetActive(true);
        }

        /// <summary>
        /// Places the badge in the element's bottom-left corner. Example: an element 80 pixels wide
        /// gives f = 1.25, so the badge is 18.75 square at offset (3.75, 3.75); a width of 1 or
        /// less, or an element without a RectTransform, keeps the 64-pixel sizes.
        /// </summary>
        internal static void Apply(Transform element, int kind)
        {
            if (!element) return;
            var child = element.Find(Child);
            if (kind == 0) { if (child && child.gameObject.activeSelf) child.gameObject.SetActive(false); return; }
            var s = kind == 1 ? smoke ?? (smoke = Load("mark-smoke.png")) : dried ?? (dried = Load("mark-dried.png"));
            if (!s) return;
            if (!child)
            {
                // The SetAsLastSibling call below runs only at creation, drawing the badge after
                // the slot's existing children.
                var go = new GameObject(Child, typeof(RectTransform), typeof(Image));
                go.transform.SetParent(element, false);
                child = go.transform;
                var img = go.GetComponent<Image>();
                img.raycastTarget = false;
                img.preserveAspect = true;
                var r = (RectTransform)child;
                r.anchorMin = r.anchorMax = r.pivot = new Vector2(0f, 0f);
                // on top of the icon image
                go.transform.SetAsLastSibling();
            }
            var rt = (RectTransform)child;
            var er = element as RectTransform;
            float f = er && er.rect.width > 1f ? er.rect.width / Slot : 1f;
            rt.anchoredPosition = new Vector2(Margin, Margin) * f;
            rt.sizeDelta = new Vector2(Side, Side) * f;
            var icon = child.GetComponent<Image>();
            if (icon.sprite != s) icon.sprite = s;
            if (!child.gameObject.activeSelf) child.gameObject.SetActive(true);
        }
    }

    [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
    internal static class FoodMarksGridPatch
    {
        private static readonly FieldInfo Elements = AccessTools.Field(typeof(InventoryGrid), "m_elements");
        private static void Postfix(InventoryGrid __instance)
        {
            try
            {
                var inv = __instance.GetInventory();
                var elements = Elements?.GetValue(__instance) as System.Collections.Generic.List<InventoryGrid.Element>;
                if (inv == null || elements == null) return;
                // Slots without an item keep kind 0, which hides any badge left from an earlier
                // item. The slot index is y times inventory width plus x, and positions outside
                // the element list are skipped.
                var kinds = new int[elements.Count];
                int w = inv.GetWidth();
                foreach (var item in inv.GetAllItems())
                {
                    int i = item.m_gridPos.y * w + item.m_gridPos.x;
                    if (i >= 0 && i < kinds.Length) kinds[i] = FoodMarks.Kind(item);
                }
                for (int i = 0; i < elements.Count; i++)
                    if (elements[i].m_go) FoodMarks.Apply(elements[i].m_go.transform, kinds[i]);
            }
            catch (Exception) { }
        }
    }

    [HarmonyPatch(typeof(HotkeyBar), "UpdateIcons")]
    internal static class FoodMarksBarPatch
    {
        private static readonly FieldInfo Elements = AccessTools.Field(typeof(HotkeyBar), "m_elements");
        private static readonly FieldInfo Items = AccessTools.Field(typeof(HotkeyBar), "m_items");
        private static FieldInfo goField;   // m_go of the hotbar's private element type, looked up by reflection
        private static void Postfix(HotkeyBar __instance)
        {
            try
            {
                if (!(Elements?.GetValue(__instance) is System.Collections.IList elements) || !(Items?.GetValue(__instance) is System.Collections.Generic.List<ItemDrop.ItemData> items)) return;
                if (elements.Count == 0) return;
                // The element type is private, so its m_go field is looked up from the first
                // element once and cached for every later call.
                if (goField == null) goField = elements[0].GetType().GetField("m_go");
                var kinds = new int[elements.Count];
                foreach (var item in items)
                {
                    // Hotbar slots are indexed by grid x alone; items with x outside the element
                    // count get no badge.
                    if (item.m_gridPos.x >= 0 && item.m_gridPos.x < kinds.Length) kinds[item.m_gridPos.x] = FoodMarks.Kind(item);
                }
                for (int i = 0; i < elements.Count; i++)
                    if (goField.GetValue(elements[i]) is GameObject g && g) FoodMarks.Apply(g.transform, kinds[i]);
            }
            catch (Exception) { }
        }
    }

    [HarmonyPatch(typeof(UITooltip), "UpdateTextElements")]
    internal static class FoodMarksTooltipPatch
    {
        private static readonly FieldInfo Tip = AccessTools.Field(typeof(UITooltip), "m_tooltip");
        private static void Postfix(UITooltip __instance)
        {
            try
            {
                // m_tooltip is read as a static field, hence GetValue(null). The kind comes from
                // the tooltip's topic string, and a null topic becomes an empty string that
                // matches no food, which hides the mark.
                if (!(Tip?.GetValue(null) is GameObject tip) || !tip) return;
                var topic = Utils.FindChild(tip.transform, "Topic");
                if (!topic) return;
                var tmp = topic.GetComponent<TMP_Text>();
                if (!tmp) return;
                string t = __instance.m_topic ?? "";
                int kind = 0;
                if (Plugin.Registered.TryGetValue(t, out var d)) kind = d.Smoked ? 1 : 2;
                FoodMarks.Icon(tmp, kind);
            }
            catch (Exception) { }
        }
    }
}
