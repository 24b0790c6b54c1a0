/*
 * Builds raycast layer masks by setting or clearing the bit of a named layer in an int mask and
 * returning the result.
 */
using UnityEngine;

namespace Assets.Scripts.VRMode
{
    public static class VRLayerController
    {
        public static readonly string LayerController = "Controller";
        public static readonly string LayerLaserPointer = "Laser Pointer";
        public static readonly string LayerStructure = "Structure";

        public static int AddLayer(int target, string addLayer)
        {
            // For example, if the named layer's index is 8, bit 1 << 8 = 256 is set.
            target |= 1 << LayerMask.NameToLayer(addLayer);
            return target;
        }

        public static int RemoveLayer(int target, string removeLayer)
        {
            target &= ~(1 << LayerMask.NameToLayer(removeLayer));
            return target;
        }
    }
}
