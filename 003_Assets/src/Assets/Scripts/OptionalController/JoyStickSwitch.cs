/*
 * Shows or hides the two joystick canvases from one computed flag. The enable status, the
 * show-only-in-hide-mode option, the lock keys and changes to the tool show mode all feed into
 * UpdateActive. That method recomputes visibility from every input each time, so callers can
 * change the inputs in any order.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.OptionalController
{
    public class JoyStickSwitch : SingletonMonoBehaviour<JoyStickSwitch>
    {
        [SerializeField] GameObject JoyStickLeft;
        [SerializeField] GameObject JoyStickRight;

        /// <summary>
        /// Lock keys held by different callers; the sticks stay hidden while IsOn reports a key
        /// held.
        /// </summary>
        OrSwitch<FuncKey> lockKeySet = new OrSwitch<FuncKey>();

        public bool isEnable { get; private set; } = false;
        public bool showOnlyToolHideMode { get; private set; } = false;

        #region Unity_Life_Cycle
        protected override void Awake()
        {
            base.Awake();

            // Applies the initial disabled state before any UpdateActive call, so the sticks start
            // hidden.
            JoyStickLeft.GetComponent<Canvas>().enabled = isEnable;
            JoyStickRight.GetComponent<Canvas>().enabled = isEnable;

            // Removed again in OnDestroy, so the static event stops calling into this instance
            // once it is destroyed.
            ToolShowModeManager.OnSetToolShowMode += OnSetToolShowMode;
        }

        private void OnDestroy()
        {
            ToolShowModeManager.OnSetToolShowMode -= OnSetToolShowMode;
        }
        #endregion

        private void OnSetToolShowMode(ToolShowMode mode_new, ToolShowMode mode_old)
        {
            UpdateActive();
        }

        public void StatusChange(bool status)
        {
            isEnable = status;
            UpdateActive();
        }

        public void SetShowOnlyToolHideMode(bool flag)
        {
            showOnlyToolHideMode = flag;
            UpdateActive();
        }

        public void Lock(FuncKey key)
        {
            lockKeySet.AddKey(key);
            UpdateActive();
        }

        public void Unlock(FuncKey key)
        {
            lockKeySet.RemoveKey(key);
            UpdateActive();
        }

        private void UpdateActive()
        {
            // Example: with the joysticks enabled and show-only-in-hide-mode set, while the tool
            // mode is not Hide, the result is false and both canvases hide.
            bool active =
                    isEnable
                    && (!showOnlyToolHideMode ? true : ToolShowModeManager.Instance.Mode == ToolShowMode.Hide)
                    && !lockKeySet.IsOn;
            JoyStickLeft.GetComponent<Canvas>().enabled = active;
            JoyStickRight.GetComponent<Canvas>().enabled = active;
        }
    }
}
