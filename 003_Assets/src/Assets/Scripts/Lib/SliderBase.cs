/*
 * Rejects a slider's jump to its minimum value when that jump is the first change after a pointer
 * press, using SliderEx's cancel hook. OnPointerDown arms the check, and OnValueChanging uses it
 * up on the next change.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Lib
{
    /// <summary>
    /// スライダーの基礎
    /// </summary>
    public class SliderBase : MonoBehaviour
    {
        /// <summary>
        /// 最小値許可状態
        /// </summary>
        private bool allowMinValue;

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
            // With minValue 0, a press whose first change sets 0 is cancelled. After that first
            // change, cancelled or not, later moves to 0 go through.
            if (!allowMinValue && (val - SliderComponent.minValue).IsZero())
            {
                // ポインタダウン直後の最小値への変更は行わない
                sliderComponent.CancelValueChange();
            }
            allowMinValue = true;
        }

        /// <summary>
        /// ポインタダウンイベント
        /// </summary>
        public virtual void OnPointerDown()
        {
            allowMinValue = false;
        }
    }
}
