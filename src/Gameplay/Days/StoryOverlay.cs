/*
 * Builds runtime UI pieces for the story HUD under a given parent: a two-layer flame gauge and
 * centred text labels. Images and text are placed with parent-relative anchors and have raycast
 * targeting off, so they do not catch pointer clicks.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.Gameplay.Days
{
    internal static class StoryOverlay
    {
        internal static Image CreateFlame(
            Transform parent,
            Vector2 anchor,
            Vector2 offset,
            float size,
            out RectTransform rect)
        {
            // Resources.Load returns null when nothing is at this path, and the layers are then
            // built without a sprite.
            var sprite = Resources.Load<Sprite>("Story/Textures/Flame");

            var flameObject = new GameObject("Flame", typeof(RectTransform));
            rect = (RectTransform)flameObject.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = anchor;
            rect.anchoredPosition = offset;
            // Both anchors collapse to one point, so the offset is measured from that point and
            // the square size stays fixed whatever the parent's size.
            rect.sizeDelta = Vector2.one * size;

            // The dim layer is created first so it sits behind the fill as the earlier sibling.
            CreateLayer(rect, "Dim Flame", sprite, new Color(0.45f, 0.24f, 0.14f, 0.58f));

            var fill = CreateLayer(rect, "Flame Fill", sprite, new Color(1f, 0.67f, 0.25f, 1f));
            // A vertical fill from the bottom lets the caller show a level through fillAmount,
            // where 0 is empty and 1 is full.
            fill.type = Image.Type.Filled;
            fill.fillMethod = Image.FillMethod.Vertical;
            fill.fillOrigin = (int)Image.OriginVertical.Bottom;
            return fill;
        }

        /// <summary>
        /// Each layer stretches across its parent with zero margins, so it follows the container's
        /// size and any scale applied to it.
        /// </summary>
        private static Image CreateLayer(RectTransform parent, string name, Sprite sprite, Color color)
        {
            var image = new GameObject(name, typeof(Image)).GetComponent<Image>();
            var rect = image.rectTransform;
            // Passing false keeps the new object's local layout values instead of preserving its
            // world position.
            rect.SetParent(parent, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = rect.offsetMax = Vector2.zero;

            image.sprite = sprite;
            image.color = color;
            image.raycastTarget = false;
            return image;
        }

        internal static TMP_Text CreateText(
            Transform parent,
            string name,
            string content,
            Vector2 anchor,
            Vector2 offset,
            Vector2 size,
            float fontSize)
        {
            var text = new GameObject(name, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            var rect = text.rectTransform;
            rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = anchor;
            rect.anchoredPosition = offset;
            rect.sizeDelta = size;

            // Uses the font set as TextMeshPro's default, centred, in a warm off-white.
            text.font = TMP_Settings.defaultFontAsset;
            text.fontSize = fontSize;
            text.alignment = TextAlignmentOptions.Center;
            text.text = content;
            text.color = new Color(0.98f, 0.91f, 0.79f);
            text.raycastTarget = false;
            return text;
        }
    }
}
