/*
 * Extends Slider with a pre-change event whose listeners can veto a new value, plus UnityEvents
 * for pointer press and release. Set raises onValueChanging before storing a value that differs
 * from the current one. It drops the change if a listener called CancelValueChange during that
 * invocation.
 */
using Assets.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.Lib
{
    /// <summary>
    /// スライダー 値変更のキャンセルや、ポインタダウン・アップイベントを独自に追加
    /// </summary>
    public class SliderEx : Slider
    {
        /// <summary>
        /// スライダー値の変更前イベント
        /// </summary>
        public SliderEvent onValueChanging;

        /// <summary>
        /// ポインタダウンしたときの処理
        /// </summary>
        public UnityEvent onPointerDown;

        /// <summary>
        /// ポインタアップしたときの処理
        /// </summary>
        public UnityEvent onPointerUp;

        private Image fillImage;

        /// <summary>
        /// 値変更キャンセルフラグ
        /// </summary>
        private bool isCanceledValueChange;

        protected override void Awake()
        {
            // fillRect must already be assigned, since the fill Image is read from it once here.
            fillImage = fillRect.GetComponent<Image>();
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (onPointerDown != null) { onPointerDown.Invoke(); }
            base.OnPointerDown(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            if (onPointerUp != null) { onPointerUp.Invoke(); }
            base.OnPointerUp(eventData);
        }

        protected override void Set(float input, bool sendCallback)
        {
            // Equal values skip the veto and go straight to the base.
            if (value != input)
            {
                // The flag is cleared before each invocation, so a cancel from an earlier change
                // cannot block this one.
                isCanceledValueChange = false;
                if (onValueChanging != null)
                {
                    onValueChanging.Invoke(input);
                }
                // Returning here skips base.Set, so neither the value nor onValueChanged is
                // touched.
                if (isCanceledValueChange) { return; }
            }
            base.Set(input, sendCallback);
        }

        /// <summary>
        /// スライダー値の変更を中止する(onValueChanging内で呼び出す)
        /// </summary>
        public void CancelValueChange()
        {
            isCanceledValueChange = true;
        }

        /// <summary>
        /// 充填色の透過値を設定
        /// </summary>
        /// <param name="alpha">透過値</param>
        public void SetFillColorA(float alpha)
        {
            fillImage.SetColorA(alpha);
        }
    }
}
