/*
 * Toggles the scene light through SceneLightManager and tints the button to match the light's
 * state after the switch.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.VRMode.Menu
{
    public class SceneLightButton : MonoBehaviour
    {
        [SerializeField] private Color selectedColor;
        [SerializeField] private Image buttonImage;

        /// <summary>
        /// The button starts white whatever the light's state is, until the first click sets its
        /// color.
        /// </summary>
        private void Awake()
        {
            // 初期化
            buttonImage.color = Color.white;
        }
        
        public void OnClick()
        {
            var state = SceneLightManager.Instance.IsOn;
            
            // 状態反転を指示する
            SceneLightManager.Instance.SwitchOnOff(!state);

            // 状態反転したうえで、反転後の状態に従って色を確定する
            buttonImage.color = SceneLightManager.Instance.IsOn ? selectedColor : Color.white;
        }
    }
}
