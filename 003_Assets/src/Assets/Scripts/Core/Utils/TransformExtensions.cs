/*
 * Copies one transform's local position, rotation and scale onto another, or replaces a single
 * axis of a transform's world position.
 */
using UnityEngine;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.Core.Utils
{
    internal static class TransformExtensions
    {
        //------------------------------------------------------
        // Public: Function
        //------------------------------------------------------
        public static void CopyFrom(this Transform obj, Transform src)
        {
            // Local values are copied, so under different parents the two objects can end up in
            // different world placements.
            obj.localPosition = src.localPosition;
            obj.localRotation = src.localRotation;
            obj.localScale = src.localScale;
        }

        public static void SetPosX(this Transform obj, float x)
        {
            // This works in world space: SetPosX(5) on an object at (1, 2, 3) moves it to (5, 2,
            // 3).
            obj.transform.position = new Vector3(x, obj.transform.position.y, obj.transform.position.z);
        }

        public static void SetPosY(this Transform obj, float y)
        {
            obj.transform.position = new Vector3(obj.transform.position.x, y, obj.transform.position.z);
        }

        public static void SetPosZ(this Transform obj, float z)
        {
            obj.transform.position = new Vector3(obj.transform.position.x, obj.transform.position.y, z);
        }
    }
}
