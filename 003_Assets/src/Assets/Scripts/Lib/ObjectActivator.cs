/*
 * Forces each listed object active once during Awake so that its own Awake runs, then leaves it
 * active only if defaultVisible is set.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Scripts.Lib
{
    public sealed class ObjectActivator : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> targets;
        [SerializeField]
        private bool defaultVisible;

        void Awake()
        {
            foreach (var go in targets)
            {
                go.SetActive(true); // Necessary to call Awake().

                if (!defaultVisible)
                {
                    go.SetActive(false);
                }
            }
        }
    }
}
