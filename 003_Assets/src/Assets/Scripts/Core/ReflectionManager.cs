/*
 * Re-renders the reflection probe on the main camera or its children, and does nothing when there
 * is none.
 */
using UnityEngine;

namespace Assets.Scripts.Core
{
    public static class ReflectionManager
    {   
        /// <summary>
        /// 反射マップを更新
        /// </summary>
        public static void Update()
        {
            Camera.main.GetComponentInChildren<ReflectionProbe>()?.RenderProbe();
        }
    }

}
