/*
 * Groups a run of Part entries, held as a slice of a larger array, under one instantiated
 * Component prefab. CreateGameObject is a coroutine that builds each part in order and yields a
 * frame after every 300 parts. When it finishes, it hands the slice to the prefab's ActionHandler
 * and reports the object to the observer before completing. Show passes the visibility flag on to
 * every part in the slice.
 */
using Assets.Scripts.ColorArrangement;
using Assets.Scripts.TateguSimulation;
using Assets.Scripts.Core.Utils;
using System;
using System.Collections;
using System.Threading;
using UnityEngine;

namespace Assets.Scripts.Core.StructData
{
    public struct Component
    {
        public GameObject gameObject;
        public string name;             // 部材名称
        public ArraySegment<Part> parts;                // 要素
        private static readonly GameObject prefab = Resources.Load<GameObject>("Prefabs/Component");

        public override string ToString()
        {
            return string.Format("{0}({1})", name, gameObject?.GetInstanceID());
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

        public IEnumerator CreateGameObject(IObserver<GameObject> observer, SceneData sceneData, GameObject parentObject, CancellationToken token)
        {
            gameObject = GameObject.Instantiate(prefab);
            gameObject.name = name;
            // The parent is optional here; with no parent, the object stays at the scene root.
            if (parentObject?.transform != null)
            {
                gameObject.transform.parent = parentObject.transform;
            }

            var count = 0;
            // Walks the backing array from Offset to Offset+Count-1, so only this component's
            // parts are touched; each element is called in place, so it keeps the object it
            // creates.
            for (var i = parts.Offset; i < parts.Offset + parts.Count; i++)
            {
                // On cancellation the coroutine ends without calling OnNext or OnCompleted, and
                // the parts already built stay under the object.
                if (token.IsCancellationRequested)
                {
                    yield break;
                }

                parts.Array[i].CreateGameObject(sceneData, gameObject);
                // Pausing after every 300 parts spreads creation across frames; with 650 parts it
                // yields twice, after parts 300 and 600.
                if (++count >= 300)
                {
                    count = 0;
                    yield return null;
                }
            }
            var actionHandler = gameObject.GetComponent<ActionHandler>();
            actionHandler.parts = parts;
            observer.OnNext(gameObject);
            observer.OnCompleted();
        }

        public void Show(bool mode)
        {
            for (var i = parts.Offset; i < parts.Offset + parts.Count; i++)
            {
                parts.Array[i].Show(mode);
            }
        }


    }
}
