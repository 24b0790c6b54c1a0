/*
 * Slides a UI panel between its laid-out position and a point just past the canvas edge chosen by
 * hideDir. SwitchOnOff, SwitchOnOffImmediate and SwitchReverse only record the target state and
 * where and when the slide starts. Update then moves the RectTransform along slideCurve until the
 * time runs out. With linkToToolShowMode set, tool show mode changes drive the switch, and a mode
 * in hideModeList turns it on, which here means hidden. The shown position is taken from wherever
 * the panel sits at its first switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.Lib
{
    /// <summary>
    /// スライドでパネルの表示／非表示を行うスイッチ
    /// </summary>
    public class SlideHideSwitch : MonoBehaviour
    {
        /// <summary>
        /// スライド先の座標指定
        /// </summary>
        public enum Dir
        {
            /// <summary>
            /// 指定なし
            /// </summary>
            None,
            /// <summary>
            /// 画面右
            /// </summary>
            Right,
            /// <summary>
            /// 画面左
            /// </summary>
            Left,
            /// <summary>
            /// 画面下
            /// </summary>
            Down,
            /// <summary>
            /// 画面上
            /// </summary>
            Up,
        }

        /// <summary>
        /// 非表示ステートになる<see cref="ToolShowMode"/>リスト
        /// モード切り替え時に<see cref="hideModeList"/>に含まれるモードの場合は非表示に移行します。
        /// </summary>
        [SerializeField]
        private List<ToolShowMode> hideModeList;

        /// <summary>
        /// スライドにかける時間
        /// </summary>
        [SerializeField]
        private float duration = 0.5f;

        /// <summary>
        /// ToolShowModeに連動するかどうか
        /// </summary>
        [SerializeField]
        private bool linkToToolShowMode = true;

        /// <summary>
        /// 非表示の位置
        /// </summary>
        [SerializeField]
        private Dir hideDir;

        /// <summary>
        /// スライド中に適用するアニメーション曲線
        /// </summary>
        [SerializeField]
        private AnimationCurve slideCurve;

        private DelayInitObject<RectTransform> targetTrans;
        private DelayInitObject<Canvas> canvas;
        /// <summary>
        /// True when no slide is running; Update does nothing while it holds.
        /// </summary>
        private bool isSlideCompleted = true;
        private bool isInitialized;
        private Vector3 showLocalPosition;
        private Vector3 hideLocalPosition;
        private float slideDuration;
        private float slideStartTime;
        private Vector3 slideStartLocalPosition;

        /// <summary>
        /// 現在のオン・オフ状態
        /// </summary>
        public bool IsOn { get; private set; }

        /// <summary>
        /// 初期化
        /// </summary>
        SlideHideSwitch()
        {
            // Both lookups are wrapped in lambdas, so GetComponent is not called while the
            // constructor itself runs.
            targetTrans = new DelayInitObject<RectTransform>(() => GetComponent<RectTransform>());
            canvas = new DelayInitObject<Canvas>(() => GetComponentInParent<Canvas>());
        }

        /// <summary>
        /// オブジェクトが有効になった時に発生
        /// </summary>
        void OnEnable()
        {
            if (linkToToolShowMode)
            {
                ToolShowModeManager.OnSetToolShowMode += OnSetToolShowMode;
                // Update does not run while the object is disabled, so a slide cut off by
                // disabling would stay half-way. This snaps the panel to the state of the current
                // mode instead, once the positions are known.
                if (isInitialized)
                {
                    var flag = IsHideMode(ToolShowModeManager.Instance.Mode);
                    // Enable時に、スライダーの位置を整え直す
                    SwitchOnOffImmediate(flag);
                }
            }
        }

        /// <summary>
        /// オブジェクトが無効になった時に発生
        /// </summary>
        void OnDisable()
        {
            if (linkToToolShowMode)
            {
                ToolShowModeManager.OnSetToolShowMode -= OnSetToolShowMode;
            }
        }

        /// <summary>
        /// 引数のモードが非表示ステートかどうか
        /// </summary>
        /// <param name="mode">モード</param>
        /// <returns>非表示ステートかどうか</returns>
        private bool IsHideMode(ToolShowMode mode)
        {
            return hideModeList.Contains(mode);
        }

        private void OnSetToolShowMode(ToolShowMode val_new, ToolShowMode val_old)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            var flag = IsHideMode(val_new);
            // The first mode change (old mode None) and modes flagged for immediate hiding jump
            // straight to the new state; all other changes slide.
            if (val_old == ToolShowMode.None || val_new.IsImmediatelyHideMode())
            {
                // 初期化時／ステートに合わせて即時オン・オフを行う
                SwitchOnOffImmediate(flag);
            }
            else
            {
                // スライドさせる
                SwitchOnOff(flag);
            }
        }

        void Update()
        {
            if (isSlideCompleted) { return; }
            // アニメーション処理
            var t = slideDuration.IsZero() ? 1f : Mathf.Min(1f, (Time.time - slideStartTime) / slideDuration);
            // IsOn means hidden. When on, the panel slides toward hideLocalPosition; when off, it
            // slides back to showLocalPosition.
            var endLocalPosition = IsOn ? hideLocalPosition : showLocalPosition;
            targetTrans.Instance.localPosition = Vector3.Lerp(slideStartLocalPosition, endLocalPosition, slideCurve.Evaluate(t));
            // 規定時間に達したらアニメーション終了
            if (t == 1f)
            {
                isSlideCompleted = true;
            }
        }

        /// <summary>
        /// スライダーをスライドさせる
        /// </summary>
        /// <param name="flag">スイッチのオン・オフ</param>
        public void SwitchOnOff(bool flag)
        {
            if (IsOn == flag) { return; }
            // A call that would not change IsOn is ignored. Interrupting a running slide reuses
            // the elapsed time as the new duration, so reversing after 0.2 s of a 0.5 s slide
            // takes 0.2 s. An idle switch uses the full duration.
            var slideDuration = isSlideCompleted ? duration : Time.time - slideStartTime;
            SwitchOnOff(flag, slideDuration);
        }

        /// <summary>
        /// スライダーをスライドさせる
        /// </summary>
        /// <param name="flag">スイッチのオン・オフ</param>
        /// <param name="slideDuration">スライド時間</param>
        private void SwitchOnOff(bool flag, float slideDuration)
        {
            IsOn = flag;
            // Positions are captured lazily on the first switch, after IsOn is set but before the
            // start position is read.
            if (!isInitialized) { UpdatePosValue(); }
            this.slideDuration = slideDuration;
            slideStartTime = Time.time;
            // Starting from the current position rather than an end point keeps a reversed slide
            // continuous.
            slideStartLocalPosition = targetTrans.Instance.localPosition;
            isSlideCompleted = false;
        }

        /// <summary>
        /// スライダーをスライドさせずに表示／非表示を切り替える
        /// </summary>
        /// <param name="flag">表示／非表示</param>
        public void SwitchOnOffImmediate(bool flag)
        {
            SwitchOnOff(flag, 0f);
        }

        /// <summary>
        /// スライダーを反転スライドさせる
        /// </summary>
        public void SwitchReverse()
        {
            SwitchOnOff(!IsOn);
        }

        private void UpdatePosValue()
        {
            // The panel's local position at this moment becomes the shown position for all later
            // slides.
            showLocalPosition = targetTrans.Instance.localPosition;
            var canvasRect = canvas.Instance.transform as RectTransform;

            switch (hideDir)
            {
                case Dir.Right:
                    // The hidden coordinate is half the canvas size plus the panel's full size.
                    // For example, canvas width 1920 and panel width 300 give x = 960 + 300 + 1 =
                    // 1261. Right and Up add 1 more than Left and Down.
                    hideLocalPosition.x = canvasRect.sizeDelta.x / 2f + targetTrans.Instance.rect.width + 1f;
                    hideLocalPosition.y = showLocalPosition.y;
                    hideLocalPosition.z = showLocalPosition.z;
                    break;
                case Dir.Left:
                    hideLocalPosition.x = -canvasRect.sizeDelta.x / 2f - targetTrans.Instance.rect.width;
                    hideLocalPosition.y = showLocalPosition.y;
                    hideLocalPosition.z = showLocalPosition.z;
                    break;
                case Dir.Up:
                    hideLocalPosition.x = showLocalPosition.x;
                    hideLocalPosition.y = canvasRect.sizeDelta.y / 2f + targetTrans.Instance.rect.height + 1f;
                    hideLocalPosition.z = showLocalPosition.z;
                    break;
                case Dir.Down:
                    hideLocalPosition.x = showLocalPosition.x;
                    hideLocalPosition.y = -canvasRect.sizeDelta.y / 2f - targetTrans.Instance.rect.height;
                    hideLocalPosition.z = showLocalPosition.z;
                    break;
                default:
                    // With None, both positions are equal, so switching only toggles IsOn and
                    // nothing visibly moves.
                    hideLocalPosition = showLocalPosition;
                    break;
            }

            isInitialized = true;
        }
    }
}
