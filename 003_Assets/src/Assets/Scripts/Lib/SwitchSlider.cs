/*
 * Makes a SliderEx behave like a toggle. A press and release with no value change in between flips
 * the slider, while a drag keeps the dragged value. OnPointerDown resets the change flag,
 * OnValueChanging sets it on any differing value, and OnPointerUp decides whether to flip.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Lib
{
    /// <summary>
    /// スライダーをスイッチのように扱う
    /// </summary>
    public class SwitchSlider : MonoBehaviour
    {


        /// <summary>
        /// ポインタダウン中に値が変更されたかどうか
        /// </summary>
        private bool isValueChanged;

        private SliderEx sliderComponent;

        /// <summary>
        /// 本スクリプトが設定されているコンポーネントのSliderEx
        /// </summary>
        protected SliderEx SliderComponent
        {
            get
            {
                if (sliderComponent == null)
                {
                    sliderComponent = GetComponent<SliderEx>();
                }

                return sliderComponent;
            }
        }

        /// <summary>
        /// 値変更イベント
        /// </summary>
        /// <param name="val">スライダー値</param>
        public virtual void OnValueChanging(float val)
        {
            // The comparison is against the current value, so a call that repeats it does not
            // count as a drag.
            if (SliderComponent.value != val)
            {
                isValueChanged = true;
            }
        }

        /// <summary>
        /// ポインタダウンイベント
        /// </summary>
        public virtual void OnPointerDown()
        {
            isValueChanged = false;
        }

        /// <summary>
        /// ポインタアップイベント
        /// </summary>
        public virtual void OnPointerUp()
        {
            if (!isValueChanged && SliderComponent.interactable)
            {
                // Zero becomes 1 and any other value becomes 0, e.g. 0.5 becomes 0.
                // Non-interactable sliders are never flipped.
                SliderComponent.value = SliderComponent.value.IsZero() ? 1f : 0f;
            }
        }
    }
}
