/*
 * A 3D vector counts as zero when its length is below float machine epsilon.
 */
using UnityEngine;


namespace Assets.Scripts.Core.Utils
{
    internal static class Vector3Extensions
    {
        /// <summary>
        /// ゼロベクトルかどうか
        /// </summary>
        public static bool IsZero(this Vector3 src)
        {
            return(src.magnitude.IsZero());
        }
    }
}
