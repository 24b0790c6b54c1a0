/*
 * Mirrors the VR solar simulation's on/off state in this button's color and in the visibility of a
 * linked view button. A click toggles the simulation through SolarOperation. While enabled it
 * listens to VRSolarSimulation.OnActivated. It syncs once on enable, because changes made while it
 * is disabled are not received.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.VRMode.Menu
{
    public class VRSolarSimulationButton : MonoBehaviour
    {
        [SerializeField] private Color orgColor = Color.white;
        [SerializeField] private Color selectedColor;
        [SerializeField] private GameObject solarSimulationViewButton;
        
        private Image image;

        private void Awake()
        {
            image = GetComponent<Image>(); 
        }

        private void OnEnable()
        {
            SingletonMonoBehaviour<VRSolarSimulation>.Instance.OnActivated += OnCollisionFuncPreviousSwitch;

            UpdateButtonColorState(SingletonMonoBehaviour<VRSolarSimulation>.Instance.IsOn);

            solarSimulationViewButton.SetActive(Assets.Scripts.Core.Utils.SingletonMonoBehaviour<VRSolarSimulation>.Instance.IsOn);
        }

        private void OnDisable()
        {
            SingletonMonoBehaviour<VRSolarSimulation>.Instance.OnActivated -= OnCollisionFuncPreviousSwitch;
        }

        void Update() {
            // Only the on state is re-applied each frame; the switch back to orgColor comes from
            // the OnActivated callback.
            if(Assets.Scripts.Core.Utils.SingletonMonoBehaviour<VRSolarSimulation>.Instance.IsOn){
                UpdateButtonColorState(true);
            }
        }

        public void OnClicked()
        {
            SingletonMonoBehaviour<Assets.Scripts.SolarSimulation.SolarOperation>.Instance.SwitchOnOff(!SingletonMonoBehaviour<Assets.Scripts.SolarSimulation.SolarOperation>.Instance.IsOn);
        }

        public void UpdateButtonColorState(bool state){
            image.color = (state) ? selectedColor : orgColor;
        }

        public void OnCollisionFuncPreviousSwitch(bool flag){
            UpdateButtonColorState(flag);
            solarSimulationViewButton.SetActive(flag);
            if (!flag) {
                // Resets the ToolButton's saved color to white so that a later release does not
                // bring back the selected color.
                gameObject.GetComponent<Assets.Scripts.VRMode.Menu.ToolButton>().ResetOriginalColor();
            }
        }
    }
}
