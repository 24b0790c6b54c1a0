/*
 * Sets only the alpha of a UI Text color. Because Color is a struct read by value, the whole color
 * is rebuilt with the old RGB and assigned back.
 */
using UnityEngine;
using Assets.Scripts.Core.Utils;
using UnityEngine.UI;

namespace Assets.Scripts.Core.Utils
{
    internal static class TextExtensions
    {
        //------------------------------------------------------
        // Public: Function
        //------------------------------------------------------
        public static void SetColorA(this Text obj, float val)
        {
            obj.color = new Color(
                r: obj.color.r,
                g: obj.color.g,
                b: obj.color.b,
                a: val
                );
        }
    }
}
