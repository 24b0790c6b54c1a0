/*
 * Singleton access to the scene's main camera and to the SmoothMove component on this object, both
 * looked up again on each property read.
 */
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts
{
    public class MainCamera : SingletonMonoBehaviour<MainCamera>
    {
        public UnityEngine.Camera Camera { get { return UnityEngine.Camera.main; } }

        public SmoothMove SmoothMove { get { return GetComponent<SmoothMove>(); } }
    }
}
