/*
 * Forward or back step button for the current color pattern; its direction is set in the
 * inspector.
 */
using System;
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.ColorArrangement
{
    public class ColorChangeToolButton : MonoBehaviour
    {
        [SerializeField]
        private Operation operation;

        internal enum Operation
        {
            Forward,
            Back
        }

        public void OnClick()
        {
            bool forward = operation == Operation.Forward;

            // When the shown label still matches the current pattern, it steps in this button's
            // direction. Otherwise it selects the labelled pattern, which always steps forward
            // whatever the operation is.
            if (SingletonMonoBehaviour<ColorChange>.Instance.currentPatternName.Equals(SingletonMonoBehaviour<ColorChange>.Instance.currentPatternNameText.text))
            {
                SingletonMonoBehaviour<ColorChange>.Instance.ChangeColor(forward, true);
            }
            else
            {
                SingletonMonoBehaviour<ColorChange>.Instance.SetChangeColorByName(SingletonMonoBehaviour<ColorChange>.Instance.currentPatternNameText.text, true, true);
            }
            SingletonMonoBehaviour<ColorChange>.Instance.ShowColorPatternList(false);
        }
    }
}
