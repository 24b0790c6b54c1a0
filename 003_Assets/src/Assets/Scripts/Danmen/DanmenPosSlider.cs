/*
 * Keeps a slider and DanmenModeManager's rate in step in both directions: user changes go to
 * SetRate, and OnSetRate from the manager writes back into the slider while it is enabled.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Lib;

namespace Assets.Scripts.Danmen
{
    /// <summary>
    /// 断面表示のスライダーコントローラ
    /// </summary>
    public class DanmenPosSlider : SliderBase
    {
        /// <summary>
        /// オブジェクトの有効時
        /// </summary>
        private void OnEnable()
        {
            DanmenModeManager.OnSetRate += OnSetRate;
            // Pulls the current rate on enable; 0f is passed as the old value.
            OnSetRate(DanmenModeManager.Instance.Rate, 0f);
        }

        /// <summary>
        /// オブジェクトの無効化時
        /// </summary>
        private void OnDisable()
        {
            DanmenModeManager.OnSetRate -= OnSetRate;
        }

        /// <summary>
        /// スライダーの数値を設定
        /// </summary>
        /// <param name="rate_new">スライダーの新しい値</param>
        /// <param name="rate_old">スライダーの古い値</param>
        private void OnSetRate(float rate_new, float rate_old)
        {
            // Only the slider's value is written; the old rate is not used.
            SliderComponent.value = rate_new;
        }

        /// <summary>
        /// スライダーの値が変わった時
        /// </summary>
        /// <param name="val">数値、0から1.0f</param>
        public void OnValueChanged(float val)
        {
            DanmenModeManager.Instance.SetRate(val);
        }
    }
}
