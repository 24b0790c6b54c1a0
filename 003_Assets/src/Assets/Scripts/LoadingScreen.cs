/*
 * Singleton loading indicator. Open shows the spinner and the message text and registers with
 * PopupBackground, and Close hides both and unregisters. Update spins the spinner while it is
 * active.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts
{
    public class LoadingScreen : SingletonMonoBehaviour<LoadingScreen>
    {
        [SerializeField]
        private GameObject LoadingCycle, LoadingText;

        private void Update()
        {
            if (this.LoadingCycle.gameObject.activeSelf == true)
            {
                // Turns the spinner 5 degrees clockwise about Z each frame, so its speed follows
                // the frame rate: 300 degrees per second at 60 fps.
                this.LoadingCycle.transform.Rotate(new Vector3(0, 0, -5));
            }
        }


        public void Open(string message)
        {
            this.LoadingCycle.SetActive(true);
            this.LoadingText.GetComponent<Text>().text = message;
            this.LoadingText.SetActive(true);
            PopupBackground.Instance.Set(this);
        }

        public void Close()
        {
            this.LoadingCycle.SetActive(false);
            this.LoadingText.SetActive(false);
            PopupBackground.Instance.Unset(this);
        }
    }
}
