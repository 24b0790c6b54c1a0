/*
 * Main toggle for the color coordinate feature. When the feature is supported, a click flips
 * ColorCoordinate's IsOn and shows a popup if it turned on. The Image tint follows that state;
 * ColorCoordinate sets it, and OnEnable refreshes it.
 */
using Assets.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ColorArrangement
{
    public class ColorCoordinateButton : MonoBehaviour
    {
        private Button button;
        private Image image;

        [SerializeField]
        private Color selectedColor;

        private Color orgColor;
        private static readonly string ACTIVATE_MESSAGE = "カラーコーディネート";

        void Awake()
        {
            button = GetComponent<Button>();
            image = GetComponent<Image>();
            // The unselected tint is fixed to white, not read from the Image.
            orgColor = Color.white;
        }

        public void OnClick()
        {
            if (!ColorCoordinate.Instance.IsSupported) return;
            ColorCoordinate.Instance.SwitchOnOff(!ColorCoordinate.Instance.IsOn);
            if (ColorCoordinate.Instance.IsOn)
            {
                MessagePopup.Instance.Play(ACTIVATE_MESSAGE, 1f);
            }
        }

        public void UpdateButtonColorState(bool state)
        {
            image.color = state ? selectedColor : orgColor;
        }

        private void OnEnable()
        {
            UpdateButtonColorState(ColorCoordinate.Instance.IsOn);
        }
    }
}
