/*
 * Treats a float or double as zero when its absolute value is below that type's machine epsilon,
 * so 1e-8f counts as zero but 1e-6f does not.
 */
using UnityEngine;
using System;

namespace Assets.Scripts.Core.Utils
{
    internal static partial class Extensions
    {
        public static bool IsZero(this float src)
        {
            return(Math.Abs(src) < MathLib.Float.MachineEpsilon);
        }
        public static bool IsZero(this double src)
        {
            return(Math.Abs(src) < MathLib.Double.MachineEpsilon);
        }
    }
}
