/*
 * Spawns Total copies of Prefab under the child named Container, each at a random local position
 * and with a random colour from the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TouchScript.Examples.Colors
{
    /// <summary>
    /// A simple script to create 2D circles with colliders attached.
    /// </summary>
    public class Colors : MonoBehaviour
    {
        public Transform Prefab;
        public int Total = 10;

        private List<Color> colors = new List<Color>() { Color.blue, Color.cyan, Color.gray, Color.green, Color.magenta, Color.red, Color.white, Color.yellow, Color.black };

        private void Start()
        {
            Transform c = transform.Find("Container");
            for (int i = 0; i < Total; i++)
            {
                Transform t = Instantiate(Prefab) as Transform;
                t.SetParent(c);
                // The integer overload of Random.Range excludes its maximum, so x and y range from
                // -100 to 99.
                t.localPosition = new Vector3(Random.Range(-100, 100), Random.Range(-100, 100), 0);
                // Using colors.Count as the exclusive maximum lets any of the nine entries be
                // picked; material gives each instance its own material.
                t.GetComponent<Renderer>().material.color = colors[Random.Range(0, colors.Count)];
            }
        }
    }
}
