/*
 * Tints this button's Image with selectedColor while AoriHoseiMode reports the mode as enabled,
 * and otherwise with the colour captured in Awake. OnClick only toggles the mode, and the new
 * colour appears on the next LateUpdate.
 */
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class AoriHoseiButton : MonoBehaviour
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
            orgColor = image.color;
        }

        private void LateUpdate()
        {
            image.color = AoriHoseiMode.IsAoriEnabled() == true ? selectedColor : orgColor;

        }

        public void OnClick()
        {
            AoriHoseiMode.SwitchAoriMode();
        }

    }
}
