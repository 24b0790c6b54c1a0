using TouchScript.Layers;
using UnityEngine;

namespace TouchScript.Examples.Cube
{
    /// <summary>
    /// A simple script to demonstrate setup of the scene.
    /// </summary>
    public class Init : MonoBehaviour
    {
        // Find both layers and assign a LayerDelegate to each
        private void Start()
        {
            // Both cameras' layers share one delegate. This relies on objects named exactly "Scene
            // Camera" and "Camera".
            LayerDelegate d = gameObject.GetComponent<LayerDelegate>();
            GameObject.Find("Scene Camera").GetComponent<TouchLayer>().Delegate = d;
            GameObject.Find("Camera").GetComponent<TouchLayer>().Delegate = d;
        }
    }
}
