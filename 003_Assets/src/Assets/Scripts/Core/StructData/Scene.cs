/*
 * Builds a scene's objects as a Unity coroutine spread over frames: the scene prefab is cloned
 * without a parent, then each component, the light and each billboard is created beneath it, with
 * a yielded frame between steps. The token is checked before each step, and cancellation stops the
 * build where it is, leaving the objects made so far for ReleaseObject to destroy.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using UniRx;
using UnityEngine;

namespace Assets.Scripts.Core.StructData
{
    public class Scene
    {
        private static readonly GameObject prefab = Resources.Load<GameObject>("Prefabs/Scene");

        public GameObject gameObject;
        public string name;
        public ArraySegment<Component> component;
        public Light light;
        public ArraySegment<Billboard> billboard;

        public override string ToString()
        {
            return $"{name}({gameObject?.GetInstanceID()})";
        }

        public void ReleaseObject()
        {
            if (gameObject == null)
                return;

            UnityEngine.Object.Destroy(gameObject);
            gameObject = null;
        }

        public IEnumerator CreateGameObject(SceneData sceneData, CancellationToken token)
        {
            gameObject = GameObject.Instantiate(prefab);
            gameObject.name = name;

            for (var i = component.Offset; i < (component.Offset + component.Count); i++)
            {
                if (token.IsCancellationRequested)
                {
                    yield break;
                }
                // Copies the loop variable because the lambdas run later and a for-loop variable
                // is shared across iterations.
                var index = i;
                // Each component builds in its own coroutine started by Subscribe; this loop does
                // not wait for it to finish, and the produced object is stored back into the array
                // element when it arrives.
                Observable.FromCoroutine<GameObject>(
                        (observer) => component.Array[index].CreateGameObject(observer, sceneData, gameObject, token))
                        .Subscribe(
                        (data) => { component.Array[index].gameObject = data; }, () => { });
                yield return null;
            };

            if (token.IsCancellationRequested)
            {
                yield break;
            }

            light.CreateGameObject(sceneData, gameObject);
            // The light is created switched off, and the scene light manager is turned off as
            // well.
            light.LightingSwitch(false);
            SceneLightManager.Instance.SwitchOnOff(false);

            yield return null;
            for (var i = billboard.Offset; i < (billboard.Offset + billboard.Count); i++)
            {
                if (token.IsCancellationRequested)
                {
                    yield break;
                }
                billboard.Array[i].CreateGameObject(sceneData, gameObject);
                yield return null;
            };
        }
    }
}
