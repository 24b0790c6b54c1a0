/*
 * Changes only the alpha of an Image; Color is a struct returned by value, so a whole new color
 * keeping the old RGB is assigned.
 */
using UnityEngine;
using Assets.Scripts.Core.Utils;
using DebugWindow;
using UnityEngine.UI;

namespace Assets.Scripts.Core.Utils
{
    internal static class ImageExtensions
    {
        public static void SetColorA(this Image obj, float val)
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
