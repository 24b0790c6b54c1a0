/*
 * Sizes its RectTransform to the widest and the tallest active child plus padding, but only when
 * UpdateSize is called; the width and the height may come from different children.
 */
using UnityEngine;

namespace Assets.Scripts.TreasureHunt
{
    /// <summary>
    /// 子の大きさに余白を足した大きさに自分を合わせる
    /// </summary>
    public sealed class SizeFitterOnChildren : MonoBehaviour
    {
        [SerializeField] private Vector2 padding = default;

        public void UpdateSize()
        {
            float width = 0, height = 0;
            foreach (Transform child in transform)
            {
                // Inactive children are skipped; with none active the size is just the padding.
                if (!child.gameObject.activeSelf) continue;
                // Each child must be a RectTransform, or this cast throws.
                var rect = ((RectTransform)child).rect;
                width = Mathf.Max(width, rect.width);
                height = Mathf.Max(height, rect.height);
            }
            var rectTransform = transform as RectTransform;
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width + padding.x);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height + padding.y);
        }
    }
}
