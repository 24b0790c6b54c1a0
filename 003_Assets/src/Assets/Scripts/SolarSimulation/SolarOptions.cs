/*
 * Relays a mode change to every ISolarOptionButton found below this object.
 */
using Assets.Scripts.Core;

using UnityEngine;

namespace Assets.Scripts.SolarSimulation
{
    public class SolarOptions : MonoBehaviour
    {

        private ISolarOptionButton[] options;

        public void ModeChanged(SolarSimulator.MODE mode)
        {
            // Children are collected on the first call and cached, so buttons added later are not
            // reached.
            if (options == null)
            {
                options = GetComponentsInChildren<ISolarOptionButton>();
            }

            foreach (var op in options)
            {
                op.ModeChanged(mode);
            }
        }
    }
}
