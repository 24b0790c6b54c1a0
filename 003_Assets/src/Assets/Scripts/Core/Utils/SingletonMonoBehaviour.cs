/*
 * Base class that keeps the first awakened instance of T in the static Instance and destroys the
 * component, not its GameObject, on any later instance. Subclasses that override Awake must call
 * base.Awake to register.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Core.Utils
{
    public abstract class SingletonMonoBehaviour<T>
        : MonoBehaviour where T : MonoBehaviour
    {
        //------------------------------------------------------
        // Public: Property
        //------------------------------------------------------
        public static T Instance
        {
            get;
            private set;
        }

        //------------------------------------------------------
        // Protected: Function
        //------------------------------------------------------
        protected virtual void Awake()
        {
            // A destroyed registered object compares equal to null under Unity's ==, so a later
            // instance can take its place.
            if (SingletonMonoBehaviour<T>.Instance == null)
            {
                SingletonMonoBehaviour<T>.Instance = this as T;
            }
            else if (SingletonMonoBehaviour<T>.Instance != this)
            {
                UnityEngine.Object.Destroy(this);
            }
        }
    }
}
