/*
 * Singleton access to the Light on this GameObject, looked up on every read.
 */
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts
{
    public class SunLight : SingletonMonoBehaviour<SunLight>
    {
        public Light Light => GetComponent<Light>();
    }
}
