/*
 * Holds a billboard image plus width and height values that can be written but not read.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class BillboardBehavior : MonoBehaviour
    {
        public GameObject billboardImage;

        public float height{private get; set;} 
        public float width { private get; set; }
    }
}
