/*
 * Builds a slash-separated path from the root down to the given transform, so C under B under root
 * A gives "A/B/C".
 */
using UnityEngine;

namespace Assets.Scripts.Core.Utils
{
    public static class HierarchyUtil
    {
        public static string GetHierarchyPath(Transform self)
        {
            var ret = self.gameObject.name;

            Transform parent = self.parent;
            while(parent != null)
            {
                ret = $"{parent.name}/{ret}";
                parent = parent.parent;
            }
            return(ret);
        }
    }
}
