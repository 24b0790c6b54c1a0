/*
 * Singleton that shows or hides the view object assigned in the Inspector; Open and Close only
 * change that object's active state.
 */
using UnityEngine;
using UnityEngine.UI;


using Assets.Scripts.Core.Utils;

namespace Assets.Scripts
{
    public class LicenseView : SingletonMonoBehaviour<LicenseView>
    {
        [SerializeField]
        private GameObject view;

        public void Open()
        {
            this.view.SetActive(true);
        }

        public void Close()
        {
            this.view.SetActive(false);
        }
    }
}
