/*
 * Lays out a row of menu buttons. When Main raises OnReadySceneData, or when UpdateButtons is
 * called directly, the active items of menuItems are collected in list order and placed one after
 * another from the left or right edge. The first item sits padding.side from the edge and
 * padding.top down. Each later item is shifted by the previous item's width plus spacing, so
 * inactive items leave no gap.
 */
using DebugWindow;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts
{

    public class MenuLayout : MonoBehaviour
    {
        [Serializable]
        public enum Alignment
        {
            LEFT,
            RIGHT,
        }

        [Serializable]
        public class PaddingValue
        {
            public float side;
            public float top;
        }

        [SerializeField]
        private List<GameObject> menuItems;
        /// <summary>
        /// Rebuilt on every UpdateButtons call; it is cleared first so items are never added twice.
        /// </summary>
        private List<GameObject> activeItems = new List<GameObject>();

        public Alignment alignment;
        public PaddingValue padding;
        /// <summary>
        /// Gap added after each item's width before the next item is placed.
        /// </summary>
        [SerializeField]
        private float spacing;

        private void OnEnable()
        {
            // The handler is added on every enable and removed on disable, so only one
            // subscription exists at a time.
            Main.OnReadySceneData += OnReadySceneData;
        }

        private void OnDisable()
        {
            Main.OnReadySceneData -= OnReadySceneData;
        }

        private void OnReadySceneData(bool flag)
        {
            UpdateButtons();
        }

        private void GetButtons(List<GameObject> items)
        {
            // Only activeSelf is checked, so an item under an inactive parent still counts as
            // active.
            foreach (var item in items)
            {
                if (item.activeSelf)
                {
                    activeItems.Add(item);
                }
            }
        }

        private void SetButtons(List<GameObject> items)
        {
            Vector2 unitDirection;
            switch (alignment)
            {
                case Alignment.LEFT:
                    unitDirection = Vector2.right;
                    break;
                case Alignment.RIGHT:
                    unitDirection = Vector2.left;
                    break;
                default:
                    // Reached only for an alignment value outside the two defined members.
                    throw new InvalidOperationException(string.Format("Invalid alignment({0})", alignment));
            }

            // padding.top always moves items downward, whichever way they are aligned.
            Vector2 downPosition = padding.top * Vector2.down;
            float currentPosition = padding.side;

            for (int i = 0; i < items.Count; i++)
            {
                Logging.Debug(alignment.ToString()+ " Button " + i + ": " + items[i]);
                RectTransform rectTransform = items[i].GetComponent<RectTransform>();
                Rect rect = rectTransform.rect;
                // Example: RIGHT alignment, side 10, top 5, spacing 8 and widths 100 and 60 place
                // items at (-10,-5) and (-118,-5).
                rectTransform.anchoredPosition = (currentPosition * unitDirection) + downPosition;
                currentPosition += rect.width + spacing;
            }
        }

        public void UpdateButtons()
        {
            Logging.Debug("Update Buttons");
            activeItems.Clear();
            GetButtons(menuItems);
            SetButtons(activeItems);
        }
    }
}
