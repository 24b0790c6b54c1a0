/*
 * Unpacks a flat float array into Vector3 or Vector2 values, reading consecutive triples or pairs
 * in order.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Core.Utils
{
    public static class TypeConverter
    {
        //------------------------------------------------------
        // Public: Function
        //------------------------------------------------------
        public static List<UnityEngine.Vector3> ArrayToVector3(this float[] items)
        {
            // A length not divisible by 3 throws ArgumentException before any work is done; an
            // empty array yields an empty list.
            if(items.Length % 3 != 0)
            {
                throw new System.ArgumentException("multiple of the argument is illegal.");
            }
            var ret = new List<UnityEngine.Vector3>(items.Length / 3);
            for(int i = 0; i < items.Length; i += 3)
            {
                // Six floats [1,2,3,4,5,6] give (1,2,3) and (4,5,6).
                ret.Add(new UnityEngine.Vector3(items[i], items[i + 1], items[i + 2]));
            }
            return(ret);
        }

        public static List<UnityEngine.Vector2> ArrayToVector2(this float[] items)
        {
            if(items.Length % 2 != 0)
            {
                throw new System.ArgumentException("multiple of the argument is illegal.");
            }
            // The capacity is set to the pair count, so the list never resizes while it fills.
            var ret = new List<UnityEngine.Vector2>(items.Length / 2);
            for(int i = 0; i < items.Length; i += 2)
            {
                ret.Add(new UnityEngine.Vector2(items[i], items[i + 1]));
            }
            return(ret);
        }
    }
}
