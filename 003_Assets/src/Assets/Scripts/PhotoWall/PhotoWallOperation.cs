/*
 * Controls the photo-wall background: an edit state (isOn) plus a stored background flag that
 * decides whether the background camera, the photo and the base field are shown. SwitchOnOff saves
 * the background and joystick settings when editing starts and restores them when it ends. It
 * raises OnPreviousSwitch before the change and OnSwitch after it. Other features'
 * OnPreviousSwitch events end editing when those features turn on. Lock keys freeze the background
 * flag and the base field, and the config window's photo slider is enabled only while the window
 * is visible, nothing is locked and editing is off.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.ColorArrangement;
using Assets.Scripts.Config;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.OptionalController;
using Assets.Scripts.SolarSimulation;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.PhotoWall
{
    public class PhotoWallOperation : SingletonMonoBehaviour<PhotoWallOperation>
    {
        private static readonly string POPUP = "背景編集";

        [SerializeField] Camera BackgroundCamera;
        [SerializeField] Button BackgroundButton;
        [SerializeField] GameObject optionButton;
        [SerializeField] GameObject EditToolButtons;

        [SerializeField] Image photo;
        /// <summary>
        /// Read live from the sprite, so assigning a sprite later changes the result with no extra
        /// bookkeeping.
        /// </summary>
        private bool _photoExist => photo.sprite != null;
        private bool _backgroundEnabled = false; //for option check

        /// <summary>
        /// A set, so locking twice with the same key needs only one Unlock to release it.
        /// </summary>
        private HashSet<FuncKey> lockKeySet = new HashSet<FuncKey>();

        private bool prevJoyStickStatus = false;
        private bool prevBackgroundEnabled = false;

        public bool isOn { get; private set; }
        public bool backgroundEnabled
        {
            get {
                return _backgroundEnabled;
            }
            set
            {
                // While locked, writes are ignored and the stored value stays; with NoPhoto
                // locked, StatusChange(true) leaves the flag false.
                _backgroundEnabled = (isLocked) ? backgroundEnabled : value;
            }
        }
        public bool isLocked
        {
            get {
                if (lockKeySet.Count > 0) { return true; }
                return false;
            }
        }

        #region Unity_Life_Cycle
        private void OnEnable()
        {
            // Any of these features announcing a switch to on ends photo-wall editing through
            // OnCollisionFuncPreviousSwitch.
            DanmenModeManager.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
            MaterialModeManager.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
            SolarOperation.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
            ColorCoordinate.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
            ColorChange.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
            ConfigWindow.OnSetWindowVisible += OnSetWindowVisible;
        }

        void Start()
        {
            // With no sprite at start, NoPhoto freezes the background flag and the base field
            // until some caller unlocks it.
            if (!_photoExist)
            {
                Lock(FuncKey.NoPhoto);
            }

            // The background camera starts hidden, whatever the stored flag says.
            BackgroundCameraSetActive(false);
        }

        private void OnDestroy()
        {
            DanmenModeManager.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
            MaterialModeManager.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
            SolarOperation.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
            ColorCoordinate.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
            ColorChange.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
            ConfigWindow.OnSetWindowVisible -= OnSetWindowVisible;
        }
        #endregion

        /// <summary>
        /// Only a switch to on (flag true) ends editing. It sets isOn directly rather than through
        /// SwitchOnOff, so no popup, no events and no restore of the saved background or joystick
        /// settings happen here.
        /// </summary>
        private void OnCollisionFuncPreviousSwitch(bool flag)
        {
            if (flag)
            {
                isOn = false;
                ButtonStatusChange(false);
                if (_photoExist)
                {
                    // The input target goes back to the main camera only when a photo exists.
                    SingletonMonoBehaviour<PhotoEditButton>.Instance.InputChange(false);
                }
                SliderOnOff();
            }
        }

        public void SwitchOnOff(bool flag)
        {
            if (isOn == flag) { return; }
            // Raised before isOn changes, so listeners still see the old state when they react.
            OnPreviousSwitch?.Invoke(flag);
            isOn = flag;
            ButtonStatusChange(flag);
            // Leaving edit mode also turns the edit button off, which restores camera input;
            // entering leaves the edit button as it is.
            if (_photoExist && !flag)
            {
                SingletonMonoBehaviour<PhotoEditButton>.Instance.SwitchOnOff(flag);
            }
            if (flag)
            {
                // Remembers the background choice so leaving edit mode puts it back; for example,
                // background off, then enter edit shows it, then leave turns it off again.
                prevBackgroundEnabled = backgroundEnabled;
                StatusChange(true);
            }
            else
            {
                StatusChange(prevBackgroundEnabled);
            }
            // Joysticks are hidden during editing and returned to their earlier enable state
            // afterwards.
            JoyStickStatusChange(flag);
            SingletonMonoBehaviour<MessagePopup>.Instance.Play((flag) ? POPUP : "", 1.0f);
            OnSwitch?.Invoke(flag);
        }

        #region JoyStick_Option

        private void JoyStickStatusChange(bool status)
        {
            if (status)
            {
                // Saved before forcing them off; the early return in SwitchOnOff keeps a second
                // entry from overwriting this with false.
                prevJoyStickStatus = JoyStickSwitch.Instance.isEnable;
                JoyStickSwitch.Instance.StatusChange(false);
            }
            else
            {
                JoyStickSwitch.Instance.StatusChange(prevJoyStickStatus);
            }
        }
        #endregion

        /// <summary>
        /// The setter may ignore status while locked, and rendering follows the stored flag, not
        /// the argument.
        /// </summary>
        public void StatusChange(bool status)
        {
            backgroundEnabled = status;
            SliderOnOff();
            RenderPhotowall();
        }

        private void SliderOnOff()
        {
            // Order of checks: a hidden window leaves the slider untouched, a lock or active
            // editing disables it, and otherwise it is enabled. OnSetWindowVisible reapplies this
            // when the window opens.
            if (!ConfigWindow.Instance.IsWindowVisible)
            {
                return;
            }

            if (isLocked)
            {
                ConfigWindow.Instance.DisabledPhotoSlider();
                return;
            }

            if(isOn)
            {
                ConfigWindow.Instance.DisabledPhotoSlider();
                return;
            }

            ConfigWindow.Instance.EnabledPhotoSlider();
        }

        /// <summary>
        /// Background on activates the background camera, sets the main camera to clear only depth
        /// so the image rendered before it stays visible, shows the photo and hides the base field;
        /// off reverses each step.
        /// </summary>
        private void RenderPhotowall()
        {
            BackgroundCameraSetActive(backgroundEnabled);
            SwitchClearFlag(backgroundEnabled);
            photo.gameObject.SetActive(backgroundEnabled);
            // While locked, the base field keeps whatever state it has.
            if (!isLocked) {
                SwitchBaseField(!backgroundEnabled);
            }
        }

        public void Lock(FuncKey key)
        {
            // Only records the key and re-renders nothing; the next StatusChange or switch applies
            // it.
            lockKeySet.Add(key);
        }

        public void Unlock(FuncKey key)
        {
            // Unlocking a key that isn't held does nothing.
            if(lockKeySet.Contains(key)){
                lockKeySet.Remove(key);
            }
        }

        private void BackgroundCameraSetActive(bool enabled)
        {
            BackgroundCamera.gameObject.SetActive(enabled);
        }

        #region clearFlag
        private void SwitchClearFlag(bool enabled)
        {
            if (enabled)
            {
                MainCamera.Instance.Camera.clearFlags = CameraClearFlags.Depth;
            }
            else
            {
                MainCamera.Instance.Camera.clearFlags = CameraClearFlags.Skybox;
            }
        }
        #endregion

        #region PhotoWallButton
        private void ButtonStatusChange(bool flag)
        {
            // When the background button is hidden, both the tint and the option button are left
            // unchanged.
            if (!BackgroundButton.gameObject.activeSelf) { return; }
            BackgroundButton.GetComponent<PhotoWallButton>().UpdateButtonColorState(flag);
            optionButton.SetActive(flag);
        }
        #endregion

        private void SwitchBaseField(bool enabled) { BaseField.Instance.StatusChange(enabled); }

        public void EditToolButtonsSetActive(bool flag) { EditToolButtons.SetActive(flag); }

        public bool PhotoLoadCheck() { return _photoExist; }

        /// <summary>
        /// Only opening the window matters; closing it doesn't touch the slider.
        /// </summary>
        private void OnSetWindowVisible(bool flag)
        {
            if (flag)
            {
                SliderOnOff();
            }
        }

        #region Events
        /// <summary>
        /// Static, so subscribers don't need the instance; the argument is the new isOn value.
        /// </summary>
        public static event Action<bool> OnPreviousSwitch;
        public static event Action<bool> OnSwitch;
        #endregion
    }
}
