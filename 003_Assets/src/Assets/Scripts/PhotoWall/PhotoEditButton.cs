/*
 * Toggle button that switches the user input controller between image-editing input and
 * main-camera input. While on, it tints itself and shows a parameter field. OnClick flips the
 * state and shows a popup, and other code can call SwitchOnOff to force a state.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.PhotoWall
{
    public class PhotoEditButton : SingletonMonoBehaviour<PhotoEditButton>
    {
        [SerializeField] Color selectedColor = Color.white;
        [SerializeField] GameObject ParamField;

        private Image image;
        private Color orgColor;
        /// <summary>
        /// Both input targets are created once and reused, so each toggle hands the controller the
        /// same instances.
        /// </summary>
        private ImageUserInput imageUserInput = new ImageUserInput();
        private MainCameraUserInput mainCameraUserInput = new MainCameraUserInput();

        public bool isOn { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            image = GetComponent<Image>();
            if (image != null)
            {
                // Captured once so the off-state tint can be restored later.
                orgColor = image.color;
            }
        }

        void OnEnable()
        {
            // Applies the tint for the current state each time the button becomes active.
            UpdateButtonColorState(isOn);
        }

        public void OnClick()
        {
            SwitchOnOff(!isOn);
            SingletonMonoBehaviour<MessagePopup>.Instance.Play((isOn) ? "背景操作\nON" : "背景操作\nOFF", 1.0f);
        }

        public void SwitchOnOff(bool flag)
        {
            // Returns early when nothing changes, so repeated calls don't reassign the input
            // target or re-toggle the field.
            if (isOn == flag) { return; }
            isOn = flag;
            InputChange(isOn);
            UpdateButtonColorState(isOn);
            ParamField.SetActive(isOn);
        }

        private void UpdateButtonColorState(bool state)
        {
            image.color = (state) ? selectedColor : orgColor;
        }

        /// <summary>
        /// Public so PhotoWallOperation can hand input back to the camera without changing isOn or
        /// the tint.
        /// </summary>
        public void InputChange(bool flag)
        {
            if (flag)
            {
                SingletonMonoBehaviour<UserInputController>.Instance.Target = imageUserInput;
            }
            else
            {
                SingletonMonoBehaviour<UserInputController>.Instance.Target = mainCameraUserInput;
            }
        }
    }
}
