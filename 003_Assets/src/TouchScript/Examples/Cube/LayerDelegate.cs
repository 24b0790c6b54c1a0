using UnityEngine;
using TouchScript.Pointers;
using TouchScript.Layers;

namespace TouchScript.Examples.Cube
{
    /// <summary>
    /// This class decides whether a TouchLayer should process a pointer. 
    /// TouchLayer will use it to check if they can process a Touch on them.
    /// </summary>
    public class LayerDelegate : MonoBehaviour, ILayerDelegate
    {
        /// <summary>
        /// Source from which our input can appear on its layers. 
        /// </summary>
        public RedirectInput Source;

        /// <summary>
        /// TouchLayer which only processes Mouse.
        /// </summary>
        public TouchLayer RenderTextureLayer;

        /// <inheritdoc />
        public bool ShouldReceivePointer(TouchLayer layer, IPointer pointer)
        {
            // If the request is for RenderTextureLayer, we need to make sure
            // the pointer is from our source.
            if (layer == RenderTextureLayer)
            {
                // The render texture layer accepts only pointers from Source. The main layer
                // accepts every other pointer. Each pointer is therefore processed by exactly one
                // of the two layers.
                return pointer.InputSource == Source;
            }

            // Otherwise the layer is the main one,
            // so we want to hide all pointers that were redirected from our source 
            // and show everything else.
            return pointer.InputSource != Source;
        }
    }
}
