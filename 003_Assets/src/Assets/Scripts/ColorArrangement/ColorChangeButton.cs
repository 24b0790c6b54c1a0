/*
 * Toggle button for the color change mode: a click switches ColorChange on or off when the mode is
 * supported and shows a popup on activation. ColorChange calls UpdateButtonColorState to tint the
 * button for the current state.
 */
using Assets.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ColorArrangement
{
    public class ColorChangeButton : MonoBehaviour
    {
        private static readonly string ACTIVATE_MESSAGE = "カラーチェンジ";

        [SerializeField]
        private Color selectedColor;

        private Button button;
        private Image image;

        private Color orgColor;

        private void Awake()
        {
            button = GetComponent<Button>();
            image = GetComponent<Image>();
            // The color for the off state is fixed to white rather than read from the image.
            orgColor = Color.white;
        }

        public void OnClick()
        {
            if (!SingletonMonoBehaviour<ColorChange>.Instance.IsSupported)
            {
                return;
            }

            // Toggles through SwitchOnOff, which calls back into UpdateButtonColorState on this
            // component.
            SingletonMonoBehaviour<ColorChange>.Instance.SwitchOnOff(!SingletonMonoBehaviour<ColorChange>.Instance.IsOn);
            if (SingletonMonoBehaviour<ColorChange>.Instance.IsOn)
            {
                SingletonMonoBehaviour<MessagePopup>.Instance.Play(ACTIVATE_MESSAGE, 1f);
            }
        }

        public void UpdateButtonColorState(bool state)
        {
            image.color = (state) ? selectedColor : orgColor;
        }

        /// <summary>
        /// Resyncs the tint on enable, since the state may have changed while this object was
        /// inactive.
        /// </summary>
        private void OnEnable()
        {
            UpdateButtonColorState(SingletonMonoBehaviour<ColorChange>.Instance.IsOn);
        }
    }
}
