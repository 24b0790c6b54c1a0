/*
 * Shows a short message by restarting an animation on one of three text objects. NormalAnimation
 * or LongAnimation is used in the normal view, and VRAnimation when XR is running. Outside XR,
 * Play and PlayLong each blank the other non-VR popup, so only one of those two shows text, and
 * Stop plays an empty string. The font size is 40 times the given scale.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.VRMode;
using UnityEngine;
using UnityEngine.UI;


namespace Assets.Scripts
{
    /// <summary>
    /// メッセージポップアップ
    /// </summary>
    public class MessagePopup : SingletonMonoBehaviour<MessagePopup>
    {
        [SerializeField]
        private GameObject NormalAnimation;

        [SerializeField]
        private GameObject LongAnimation;

        [SerializeField]
        private GameObject VRAnimation;

        /// <summary>
        /// Base font size; a scale of 1.5 gives 60.
        /// </summary>
        private const int FontSize = 40;

        private static void PlayProc(GameObject animationObject, string message, int size = 0)
        {
            var anim = animationObject.GetComponent<Animation>();
            var text = animationObject.GetComponent<Text>();

            // Stop rewinds a running animation, so each call plays it again from the start.
            if (anim.isPlaying)
            {
                anim.Stop();
            }

            text.text = message;

            // A size of 0 keeps the current font size; callers pass 0 when blanking the other
            // popup.
            if (size != 0)
            {
                text.fontSize = size;
            }

            anim.Play();
        }

        /// <summary>
        /// 再生
        /// </summary>
        /// <param name="message">文字列</param>
        public void Play(string message, float scale = 1.0f)
        {
            if (message == null)
            {
                return;
            }

            // The cast truncates, so a scale of 0.99 gives 39.6 and becomes 39.
            var fontSize = (int)(FontSize * scale);
            if (XRLib.GetXRRunning() == false)
            {
                PlayProc(LongAnimation, "", 0);
                PlayProc(NormalAnimation, message, fontSize);
            }
            else
            {
                PlayProc(VRAnimation, message, fontSize);
            }
        }

        public void PlayLong(string message, float scale = 1.0f)
        {
            if (message == null)
            {
                return;
            }

            var fontSize = (int)(FontSize * scale);
            PlayProc(NormalAnimation, "", 0);
            PlayProc(LongAnimation, message, fontSize);
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            // A scale of 0 makes the font size 0, which PlayProc treats as leaving the size
            // unchanged, and the empty message blanks the popup being played.
            Play("", 0f);
        }
    }
}
