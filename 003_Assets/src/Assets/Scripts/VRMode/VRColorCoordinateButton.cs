/*
 * Runs the VR menu button for color coordinate. Clicking flips ColorCoordinate on or off and shows
 * a one-second popup when it turns on. While enabled, the button listens to
 * VRColorCoordinate.OnActivated and recolors itself from the flag it receives. Its collider and
 * selectability follow whether color coordinate is supported.
 */
using Assets.Scripts.ColorArrangement;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.VRMode.Menu;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.VRMode
{
    public class VRColorCoordinateButton : MonoBehaviour
    {
        [SerializeField]
        private Color selectedColor;
        [SerializeField]
        private Color disableColor;
        [Header("Colors")]
        [SerializeField]
        private Color orgColor = Color.white;

        /// <summary>
        /// Popup text that OnClick shows when color coordinate turns on.
        /// </summary>
        private static readonly string ACTIVATE_MESSAGE = "カラーコーディネート";

        private Image image;
        private BoxCollider boxCollider;
        private ToolButton toolButton;
        private void Awake()
        {
            this.image = GetComponent<Image>();
            this.boxCollider = GetComponent<BoxCollider>();
            this.toolButton = GetComponent<ToolButton>();
        }

        private void OnEnable()
        {
            // Subscribed here and removed in OnDisable. The current state is applied at once,
            // since changes made while disabled were not received.
            VRColorCoordinate.Instance.OnActivated += OnCollisionFuncPreviousSwitch;
            this.UpdateButtonColorState(VRColorCoordinate.Instance.IsOn);
            this.SetActiveColorChangeButton(SingletonMonoBehaviour<ColorCoordinate>.Instance.IsSupported);
        }

        private void OnDisable()
        {
            VRColorCoordinate.Instance.OnActivated -= OnCollisionFuncPreviousSwitch;
        }

        public void OnClick()
        {
            if (!ColorCoordinate.Instance.IsSupported)
                return;

            ColorCoordinate.Instance.SwitchOnOff(!ColorCoordinate.Instance.IsOn);
            // IsOn is read after the switch, so the popup appears only when the switch left color
            // coordinate on.
            if (ColorCoordinate.Instance.IsOn)
            {
                MessagePopup.Instance.Play(ACTIVATE_MESSAGE, 1.0f);
            }
        }

        public void UpdateButtonColorState(bool state)
        {
            // Unsupported always shows disableColor; otherwise the flag picks selectedColor or
            // orgColor.
            if (ColorCoordinate.Instance.IsSupported)
            {
                image.color = (state) ? selectedColor : orgColor;
            }
            else
            {
                image.color = disableColor;
            }
        }

        private void OnCollisionFuncPreviousSwitch(bool flag)
        {
            this.UpdateButtonColorState(flag);
        }

        private void SetActiveColorChangeButton(bool flag)
        {
            boxCollider.enabled = flag;
            toolButton.selectable = flag;
        }
    }
}
