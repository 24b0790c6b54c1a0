/*
 * Tints a pointer and every renderer under it with one color, writing both the base color and the
 * "_EmissionColor" shader property.
 */
using UnityEngine;

namespace Assets.Scripts.VRMode
{
    public class PointerColor : MonoBehaviour
    {
        public void SetColor(Color32 color)
        {
            Renderer mainRenderer = this.GetComponent<Renderer>();
            mainRenderer.material.color = color;
            mainRenderer.material.SetColor("_EmissionColor", color);

            // GetComponentsInChildren also returns this object's own renderer, so that one is
            // colored twice.
            Renderer[] subRenderers = this.GetComponentsInChildren<Renderer>();
            foreach (Renderer subRenderer in subRenderers)
            {
                subRenderer.material.color = color;
                subRenderer.material.SetColor("_EmissionColor", color);
            }
        }
    }
}
