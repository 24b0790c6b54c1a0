/*
 * Button that turns the solar simulation on and off. Clicking it toggles SolarOperation and pops
 * up the title when the simulation has turned on, and LateUpdate tints the button from
 * SolarOperation.IsOn every frame.
 */
using Assets.Scripts.Core.Utils;

using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.SolarSimulation
{
    public class SolarSimulationModeButton : MonoBehaviour
    {

        [SerializeField]
        private SolarOperation solarOperation;

        [SerializeField]
        private Color selectedColor = Color.white;

        private Button button;
        private Image image;
        private Color orgColor;

        private void Awake()
        {
            button = GetComponent<Button>();
            image = GetComponent<Image>();
            orgColor = image.color;
        }

        private void LateUpdate()
        {
            image.color = SingletonMonoBehaviour<SolarOperation>.Instance.IsOn ? selectedColor : orgColor;
        }

        public void OnClick()
        {
            SingletonMonoBehaviour<SolarOperation>.Instance.SwitchOnOff(!SingletonMonoBehaviour<SolarOperation>.Instance.IsOn);
            // IsOn is read after SwitchOnOff, so the title shows only when the simulation has just
            // turned on; turning it off passes an empty string.
            SingletonMonoBehaviour<MessagePopup>.Instance.Play(SingletonMonoBehaviour<SolarOperation>.Instance.IsOn ? SolarOperation.POPUP : "", 1.0f);
        }
    }
}
