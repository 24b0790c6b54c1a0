/*
 * Toggle button for the scene light. It stays non-interactive until SceneLightManager reports that
 * it is ready, tints itself with selectedColor while the light is on, and flips the light's on
 * state when clicked. Both static event subscriptions are made in Awake and removed through
 * Dispose when the object is destroyed.
 */
using Assets.Scripts.Core;

using System;

using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.SceneLight
{
    public class SceneLightModeButton : MonoBehaviour, IDisposable
    {
        [SerializeField]
        private Color selectedColor = Color.white;

        private Button button;

        private Image image;

        private Color orgColor;

        private void Awake()
        {
            button = GetComponent<Button>();
            image = GetComponent<Image>();
            // Captured before any tint is applied, so OnSwitch(false) can restore the authored
            // color.
            orgColor = image.color;
            SceneLightManager.OnReady += OnReady;
            SceneLightManager.OnSwitch += OnSwitch;
            button.interactable = false;
        }

        private void OnDestroy()
        {
            Dispose();
        }

        /// <summary>
        /// Unity does not call Dispose, so OnDestroy calls it to detach the static event handlers.
        /// </summary>
        public void Dispose()
        {
            SceneLightManager.OnReady -= OnReady;
            SceneLightManager.OnSwitch -= OnSwitch;
        }

        private void OnReady(bool flag)
        {
            button.interactable = flag;
        }

        private void OnSwitch(bool flag)
        {
            image.color = flag ? selectedColor : orgColor;
        }

        public void OnClick()
        {
            SceneLightManager.Instance.SwitchOnOff(!SceneLightManager.Instance.IsOn);
        }
    }
}
