/*
 * A pattern row in the list: it stores the pattern name shown on its text and applies that pattern
 * when clicked.
 */
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.ColorArrangement
{
    public class ColorChangeItem : MonoBehaviour
    {
        public string colorName { get; private set; }

        public void SetColorName(string name)
        {
            colorName = name;
            GetComponentInChildren<UnityEngine.UI.Text>().text = name;
        }

        /// <summary>
        /// Clicking the current pattern steps to its next color. Any other pattern is selected,
        /// which also steps it forward once. Either way the camera may move and the list closes.
        /// </summary>
        public void OnClick()
        {
            if (colorName.Equals(SingletonMonoBehaviour<ColorChange>.Instance.currentPatternName))
            {
                SingletonMonoBehaviour<ColorChange>.Instance.ChangeColor(true, true);
            }
            else
            {
                SingletonMonoBehaviour<ColorChange>.Instance.SetChangeColorByName(colorName, true, true);
            }
            SingletonMonoBehaviour<ColorChange>.Instance.ShowColorPatternList(false);
        }
    }
}
