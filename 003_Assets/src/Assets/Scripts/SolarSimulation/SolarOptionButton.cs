/*
 * One mode button in the solar option panel. Clicking it sends its configured mode to
 * SolarOperation and pops up the mode's name. ModeChanged highlights a 2D button's Image when its
 * mode is the current one, while UpdateState recolors a VR button's text mesh material only while
 * XR is running.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.VRMode;

using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.SolarSimulation
{
    public class SolarOptionButton : MonoBehaviour, ISolarOptionButton
    {

        [SerializeField]
        private Color selectedColor = Color.white;

        /// <summary>
        /// Unselected color for the VR text mesh; the 2D Image instead returns to the color
        /// captured in Awake.
        /// </summary>
        [SerializeField]
        private Color originalColor;

        [SerializeField]
        private SolarSimulator.MODE mode;

        [SerializeField]
        private bool isActive;

        [SerializeField]
        private bool isVRButton;

        [SerializeField]
        private MeshRenderer textImage;

        private Image image;

        public SolarSimulator.MODE Mode { get { return mode; } }

        private Color orgColor;

        private void Awake()
        {
            image = GetComponent<Image>();
            // A button may have no Image, and ModeChanged then only updates isActive.
            if (image != null)
            {
                orgColor = image.color;
            }
        }

        public void ModeChanged(SolarSimulator.MODE mode)
        {
            isActive = this.mode == mode;

            if (image != null)
            {
                image.color = isActive ? selectedColor : orgColor;
            }
        }

        public void OnClick()
        {
            SingletonMonoBehaviour<SolarOperation>.Instance.OnStarted(mode);
            SingletonMonoBehaviour<MessagePopup>.Instance.Play(mode.ToString(), 1.0f);
        }

        public void UpdateState(SolarSimulator.MODE mode)
        {
            // Does nothing for non-VR buttons or outside XR.
            if (isVRButton && XRLib.GetXRRunning())
            {
                var col = originalColor;

                if (this.mode == mode)
                {
                    col = selectedColor;
                }

                if (textImage != null)
                {
                    textImage.GetComponent<MeshRenderer>().material.color = col;
                }
            }

        }
    }
}
