/*
 * Singleton that shows a message by writing it into the Text on the animated object and then
 * playing that object's Animation. A null message is ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Core.Utils;
namespace Assets.Scripts
{
    public class LowMemoryAlert : SingletonMonoBehaviour<LowMemoryAlert>
    {
        [SerializeField]
        private GameObject NorimalAnimation;

        public void Play(string message)
        {
            if(message == null)
            {
                return;
            }
            Animation anim = this.NorimalAnimation.GetComponent<Animation>();
            // Stopping first makes Play start the clip again from the beginning for each new
            // message.
            if (anim.isPlaying == true)
            {
                anim.Stop();
            }
            this.NorimalAnimation.GetComponent<Text>().text = message;
            anim.Play();
            
        }
    }
}
