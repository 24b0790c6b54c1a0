/*
 * Ties one MODE value to a tool button. A click starts that mode through SolarOperation and shows
 * the mode's name through MessagePopup with 1f as the time argument. ModeChanged highlights the
 * button only when the reported mode equals its own.
 */
using static Assets.Scripts.Core.SolarSimulator;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.Lib;
using UnityEngine;

namespace Assets.Scripts.SolarSimulation
{
    public sealed class As3DViewerSolarOptionButton : MonoBehaviour, ISolarOptionButton
    {
        [SerializeField]
        private MODE mode;
        public MODE Mode => mode;

        [SerializeField]
        private As3DViewerToolButtonBase toolButtonBase;
        /// <summary>
        /// The parameter hides the field, so `this.mode` is what picks the serialized value for the
        /// comparison.
        /// </summary>
        public void ModeChanged(MODE mode)
        {
            // ボタンのアクティブ状態を設定
            toolButtonBase.SetButtonActive(mode == this.mode);
        }
        public void OnClick()
        {
            SingletonMonoBehaviour<SolarOperation>.Instance.OnStarted(mode);

            SingletonMonoBehaviour<MessagePopup>.Instance.Play(mode.ToString(), 1f);
        }
    }
}
