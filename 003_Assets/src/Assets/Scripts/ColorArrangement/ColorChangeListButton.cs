/*
 * Arrow button that opens and closes the color pattern list and shows its state as ▲ or ▼.
 */
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.ColorArrangement
{
    public class ColorChangeListButton : MonoBehaviour
    {
        private static readonly string SHOWN = "▲";

        private static readonly string NOTSHOWN = "▼";

        public void OnClick()
        {
            bool flag = SingletonMonoBehaviour<ColorChange>.Instance.IsColorPatternListShown();
            // ShowColorPatternList returns false with fewer than two patterns, so the arrow stays
            // ▼ and the list stays closed.
            if (SingletonMonoBehaviour<ColorChange>.Instance.ShowColorPatternList(!flag))
            {
                GetComponentInChildren<UnityEngine.UI.Text>().text = SHOWN;
            }
            else
            {
                GetComponentInChildren<UnityEngine.UI.Text>().text = NOTSHOWN;
            }
        }

        /// <summary>
        /// Resyncs the arrow every frame, because other code such as row clicks and mode switches
        /// closes the list.
        /// </summary>
        private void Update()
        {
            if (SingletonMonoBehaviour<ColorChange>.Instance.IsColorPatternListShown())
            {
                GetComponentInChildren<UnityEngine.UI.Text>().text = SHOWN;
            }
            else
            {
                GetComponentInChildren<UnityEngine.UI.Text>().text = NOTSHOWN;
            }
        }
    }
}
