/*
 * Shows or hides the background by enabling or disabling the Image on the same GameObject, leaving
 * the object itself active.
 */
using Assets.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class ExAppBackground : SingletonMonoBehaviour<ExAppBackground>
    {
        public void Show()
        {
            GetComponent<Image>().enabled = true;
        }

        public void Hide()
        {
            GetComponent<Image>().enabled = false;
        }
    }
}
