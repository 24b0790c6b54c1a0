/*
 * Converts whole or fractional angles between the signed range [-180, 180) and [0, 360) by adding
 * or subtracting a single 360, and defines the machine epsilons used by the zero tests.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Core.Utils
{
    /// <summary>
    /// 数学ライブラリ
    /// </summary>
    internal static class MathLib
    {
        //------------------------------------------------------
        // Public: Function
        //------------------------------------------------------
        public static int Deg180To360(int val)
        {
            if (val >= 0)
            {
                return val;
            }
            // Only one wrap is applied: -90 becomes 270, but -400 becomes -40.
            return val + 360; 
        } 
        public static float Deg180To360(float val)
        {
            if (val >= 0)
            {
                return val;
            }
            return val + 360; 
        } 
        public static int Deg360To180(int val)
        {
            if (val >= 180)
            {
                // The boundary 180 maps to -180, and 270 maps to -90.
                return val - 360;
            }
            return val; 
        } 
        public static float Deg360To180(float val)
        {
            if (val >= 180)
            {
                return val - 360;
            }
            return val; 
        } 

        public static class Float
        {
                /// <summary>
                /// This is the gap between 1 and the next representable value of the type.
                /// </summary>
                public const float MachineEpsilon = 1.19209290E-07f;
        }
        public static class Double
        {
                public const double MachineEpsilon = 2.2204460492503131e-016;
        }
    }
}
