/*
 * Drives one quality toggle in the settings UI. The toggle whose configured type matches
 * QualityManager.currentType is switched on, and turning a toggle on applies its type and enables
 * or disables the light and SSAO sliders in ConfigWindow. While enabled it subscribes to
 * QualityManager.OnValueChange, so that a quality drop marks it for a refresh on the next Update.
 */
using Assets.Scripts.Config;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;


using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Quality
{
    public class ChangeQuality : MonoBehaviour
    {
        /// <summary>
        /// Set to true on enable and after every quality change event; Update consumes it once.
        /// </summary>
        private bool needUpdate = true;

        [SerializeField]
        private QualityManager.QualityType myType;

        private void OnEnable()
        {
            QualityManager.OnValueChange += OnValueChangeDetect;
            needUpdate = true;
        }

        private void OnDisable()
        {
            QualityManager.OnValueChange -= OnValueChangeDetect;
        }

        public void Update()
        {
            // 一コマ遅らせて値を受け取る
            if (needUpdate)
            {
                // Only switches a matching toggle on and never turns one off here.
                if (QualityManager.currentType == myType)
                {
                    GetComponent<Toggle>().isOn = true;
                }

                needUpdate = false;
            }
        }

        public void UpdateQuality()
        {
            // Ignores the off transition, so only the newly selected toggle applies its quality.
            if (GetComponent<Toggle>().isOn)
            {
                QualityManager.SetQuality(myType);

                ChangeConfigWindow();
            }
        }

        private void ChangeConfigWindow()
        {
            // High enables both sliders, Medium keeps only the light slider and Low disables both;
            // any other type enables both.
            switch (myType)
            {
                case QualityManager.QualityType.High:
                    SingletonMonoBehaviour<ConfigWindow>.Instance.EnabledLightSlider();
                    SingletonMonoBehaviour<ConfigWindow>.Instance.EnabledSSAOSlider();
                    break;
                case QualityManager.QualityType.Medium:
                    SingletonMonoBehaviour<ConfigWindow>.Instance.EnabledLightSlider();
                    SingletonMonoBehaviour<ConfigWindow>.Instance.DisabledSSAOSlider();
                    break;
                case QualityManager.QualityType.Low:
                    SingletonMonoBehaviour<ConfigWindow>.Instance.DisabledLightSlider();
                    SingletonMonoBehaviour<ConfigWindow>.Instance.DisabledSSAOSlider(); ;
                    break;
                default:
                    SingletonMonoBehaviour<ConfigWindow>.Instance.EnabledLightSlider();
                    SingletonMonoBehaviour<ConfigWindow>.Instance.EnabledSSAOSlider();
                    break;
            }
        }

        // To UpdateQualityValue
        public void OnValueChangeDetect()
        {
            needUpdate = true;
        }
    }
}
