/*
 * Shows the plan owner's name and suffix, then sizes the labels to their text. When Main raises
 * OnLoadedPlanData, the texts are set. One frame later, each label shrinks to its preferred width,
 * capped at the width it had in Awake, and this object's width is set to end at the suffix's right
 * edge.
 */
using Assets.Scripts.Core.JsonData;
using DebugWindow;
using TMPro;
using UnityEngine;
using UniRx;

namespace Assets.Scripts
{
    public sealed class MainToolOwnerName : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _NameText;
        [SerializeField]
        private TextMeshProUGUI _SuffixText;
        /// <summary>
        /// Widths taken from the layout at Awake; UpdateSize never lets a label grow beyond them.
        /// </summary>
        private float _NameTextWidthMax;
        private float _SuffixTextWidthMax;

        public RectTransform rectTransform => transform as RectTransform;

        private void Awake()
        {
            _NameTextWidthMax = _NameText.rectTransform.sizeDelta.x;
            _SuffixTextWidthMax = _SuffixText.rectTransform.sizeDelta.x;
            // Added here and removed in OnDestroy, because the static event would otherwise keep
            // calling a destroyed component.
            Main.OnLoadedPlanData += OnLoadedPlanData;
        }

        private void OnDestroy()
        {
            Main.OnLoadedPlanData -= OnLoadedPlanData;
        }

        private void OnLoadedPlanData(JsonPlanData data)
        {
            _NameText.text = data.plan.owner_name;
            _SuffixText.text = data.plan.owner_name_suffix;

            // Waiting one frame gives the new text time to be laid out before preferredWidth is
            // read.
            ObservableExtensions.Subscribe<Unit>(Observable.NextFrame(FrameCountType.Update), nextFrame =>
            {
                UpdateSize();
            });
        }

        private void UpdateSize()
        {
            RectTransform nameRectTransform = _NameText.rectTransform;
            RectTransform suffixRectTransform = _SuffixText.rectTransform;

            nameRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Min(_NameText.preferredWidth, _NameTextWidthMax));
            suffixRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Min(_SuffixText.preferredWidth, _SuffixTextWidthMax));

            Vector2 size = rectTransform.sizeDelta;
            // Example: a suffix at local x 120 whose rect xMax is 40 gives a width of 160.
            size.x = suffixRectTransform.localPosition.x + suffixRectTransform.rect.xMax;
            rectTransform.sizeDelta = size;
        }
    }
}
