/*
 * A button for one MaterialMode. Clicking it switches MaterialModeManager to that mode, or back to
 * 標準 if that mode is already active, and shows the chosen mode's name in a popup. It listens to
 * the manager's static events, enabling itself when ready and taking selectedColor while its mode
 * is current.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.PhotoWall
{
    public class MaterialModeButton : MonoBehaviour
    {
        [SerializeField]
        MaterialMode mode;

        [SerializeField]
        private Color selectedColor = Color.white;

        Button button;
        Image image;
        Color orgColor;

        void Awake()
        {
            button = GetComponent<Button>();
            image = GetComponent<Image>();
            // Colour restored whenever another mode becomes current.
            orgColor = image.color;

            // Added here and removed in OnDestroy, so the static events stop calling a destroyed
            // button.
            MaterialModeManager.OnReady += OnReady;
            MaterialModeManager.OnSetMode += OnSetMode;
        }

        void OnDestroy()
        {
            MaterialModeManager.OnReady -= OnReady;
            MaterialModeManager.OnSetMode -= OnSetMode;

        }

        void OnReady(bool flag)
        {
            if (button != null)
            {
                button.interactable = flag;
            }
        }

        void OnSetMode(MaterialMode mode_new, MaterialMode mode_old)
        {
            image.color = (mode_new == mode) ? selectedColor : orgColor;
        }

        public void OnClick()
        {
            // Clicking the active mode's button toggles the manager back to 標準.
            var newMode = (MaterialModeManager.Instance.Mode != mode) ? mode : MaterialMode.標準;
            MaterialModeManager.Instance.SetMode(newMode, 0);

            // The popup text is the enum member's name.
            SingletonMonoBehaviour<MessagePopup>.Instance.Play(newMode.ToString());
        }
    }
}
