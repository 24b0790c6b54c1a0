/*
 * Builds a light container prefab under a parent, then one child object for each entry of its
 * point and spot light slices, point lights first. The switching methods do nothing until
 * CreateGameObject has set gameObject; after that they pass both slices to the SceneLightSwitch
 * singleton. Unlike the part structs, this is a class, so the gameObject set by one call is seen
 * through every reference.
 */
using System;
using UnityEngine;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.Core.StructData
{
    public class Light
    {
        public GameObject gameObject;
        public ArraySegment<PointLight> point_light;
        public ArraySegment<SpotLight> spot_light;
        private static readonly GameObject prefab = Resources.Load<GameObject>("Prefabs/Light");

        public override string ToString()
        {
            return string.Format("光源一覧({0})", gameObject?.GetInstanceID());
        }

        public void ReleaseObject()
        {
            if (gameObject == null)
            {
                return;
            }
            GameObject.Destroy(gameObject);
            gameObject = null;
        }

        public void CreateGameObject(SceneData sceneData, GameObject parentObject)
        {
            gameObject = GameObject.Instantiate(prefab);
            gameObject.transform.parent = parentObject.transform;
            // Each slice is walked from Offset for Count entries, and its elements are called in
            // place in the shared backing array.
            for (var i = point_light.Offset; i < point_light.Offset + point_light.Count; i++)
            {
                point_light.Array[i].CreateGameObject(sceneData, gameObject);
            }

            for (var i = spot_light.Offset; i < spot_light.Offset + spot_light.Count; i++)
            {
                spot_light.Array[i].CreateGameObject(sceneData, gameObject);
            }
        }

        public void LightingSwitch(bool value)
        {
            // Returning early keeps the switch from acting on lights that were never created or
            // have already been released.
            if (gameObject == null)
            {
                return;
            }
            SingletonMonoBehaviour<SceneLightSwitch>.Instance.LightingSwitch(value, point_light, spot_light);
        }

        public void LightingOnAsync()
        {
            if (gameObject == null)
            {
                return;
            }
            SingletonMonoBehaviour<SceneLightSwitch>.Instance.LightOnAsync(point_light, spot_light);
        }
    }
}
