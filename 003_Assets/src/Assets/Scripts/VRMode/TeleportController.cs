/*
 * Manages one SteamVR teleporting object under this rig, built lazily from a Resources prefab. The
 * first Enable after Reset instantiates it, turns on the static teleport areas and asks the stored
 * scene data to create its teleport areas; later calls only reactivate it, and Disable only hides
 * it, leaving the static areas on.
 */
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.VRMode
{
    public class TeleportController : SingletonMonoBehaviour<TeleportController>
    {
        private GameObject teleporting;

        private Core.StructData.SceneData sceneData;

        [SerializeField]
        private GameObject[] staticTeleportArea;

        public void Enable()
        {


            if (teleporting != null)
            {
                teleporting.SetActive(true);
            }
            else
            {
                GameObject teleportingPrefab = Resources.Load<GameObject>(
                    "Custom Assets/SteamVR/Prefabs/Teleporting");

                teleporting = Instantiate(teleportingPrefab);
                teleporting.transform.parent = this.gameObject.transform;

                if ((staticTeleportArea != null) && (staticTeleportArea.Length > 0))
                {
                    foreach (var s in staticTeleportArea)
                    {
                        s.SetActive(true);
                    }
                }

                sceneData.CreateTeleportArea();
            }
        }

        public void Disable()
        {
            if (teleporting != null)
            {
                teleporting.SetActive(false);
            }
        }

        /// <summary>
        /// Destroying the built object makes the next Enable rebuild everything, using the scene
        /// data passed here.
        /// </summary>
        public void Reset(Core.StructData.SceneData sceneData)
        {
            this.sceneData = sceneData;
            if (teleporting != null)
            {
                Destroy(teleporting);
                teleporting = null;
            }
        }

        /// <summary>
        /// False until Enable has built the object; afterwards it follows Enable and Disable.
        /// </summary>
        public bool IsEnabled()
        {
            var result = false;

            if (teleporting != null)
            {
                result = teleporting.activeSelf;
            }

            return result;
        }
    }
}
