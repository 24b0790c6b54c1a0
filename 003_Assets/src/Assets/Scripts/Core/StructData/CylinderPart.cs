/*
 * Describes a cylindrical member by its two end points and radius, and turns it into a scaled,
 * oriented prefab instance with a mesh collider. CreateGameObject registers the name's type with
 * SceneData and places the cylinder midway between the ends, aligned along the axis. It records
 * center and rotation for ResetPosition and, when a code is set, links the code to the object for
 * colour changes. Material handling is a reserve/restore pair over reservedMaterial. ReleaseObject
 * destroys both the main object and any teleport copy.
 */
using Assets.Scripts.ColorArrangement;
using Assets.Scripts.Core.Utils;
using System;
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Assets.Scripts.Core.StructData
{
    public struct CylinderPart
    {
        public GameObject gameObject;
        public Material reservedMaterial;
        public string name; // 部材名称
        public string code; // 部材識別コード
        public BuzaiType buzai_type;
        public Vector3 top;
        public Vector3 bottom;
        public float radius;
        public GameObject teleportArea;
        private static readonly GameObject prefab = Resources.Load<GameObject>("Prefabs/CylinderPart");
        public Vector3 center;
        public Quaternion rotation;

        public override string ToString()
        {
            return string.Format("{0}({1})", name, gameObject?.GetInstanceID());
        }

        public void ReleaseObject()
        {
            if (gameObject != null)
            {
                GameObject.Destroy(gameObject);
                gameObject = null;
            }
            if (teleportArea != null)
            {
                GameObject.Destroy(teleportArea);
                teleportArea = null;
            }
        }

        public void CreateGameObject(SceneData sceneData, GameObject parentObject)
        {
            sceneData.AddBuzaiTypeDic(name, buzai_type);

            gameObject = GameObject.Instantiate(prefab);
            gameObject.name = name;
            gameObject.transform.parent = parentObject.transform;
            // Example: top (0,4,0) and bottom (0,0,0) give center (0,2,0). LookAt then faces
            // (0,6,0), so forward runs along the axis, and the 90 degree turn about local x brings
            // local y onto that axis.
            center = (top + bottom) / 2;
            gameObject.transform.position = center;
            gameObject.transform.LookAt(top - bottom + center);
            gameObject.transform.Rotate(new Vector3(90, 0, 0));
            rotation = gameObject.transform.rotation;

            //Scaleを設定する [x]:半径, [y]:高さ, [z]:半径(同じ値)
            var xLength = Math.Abs(top.x - bottom.x);
            var yLength = Math.Abs(top.y - bottom.y);
            var zLength = Math.Abs(top.z - bottom.z);
            // Height is half the end-to-end distance, so the example above with distance 4 gives a
            // y scale of 2; x and z get the diameter, so radius 0.5 gives 1.
            var height = Mathf.Sqrt(Mathf.Pow(xLength, 2) + Mathf.Pow(yLength, 2) + Mathf.Pow(zLength, 2)) / 2;
            gameObject.transform.localScale = new Vector3(radius * 2, height, radius * 2);

            // コライダを追加
            var collider = gameObject.GetComponent<MeshCollider>();
            if (!collider)
            {
                collider = gameObject.AddComponent<MeshCollider>();
            }
            // The collider reuses the filter's mesh, so hits match the drawn shape.
            collider.sharedMesh = gameObject.GetComponent<MeshFilter>().mesh;

            if (code != null)
            {
                SingletonMonoBehaviour<ColorChange>.Instance.CodePartMappping(code, parentObject, buzai_type);
                // Dictionary.Add throws if another part has already registered the same code.
                sceneData.codeGameObjectDic.Add(code, gameObject);
            }

            // Reserve followed by Restore leaves the renderer on its own material and sets
            // reservedMaterial back to null.
            ReserveMaterial();
            RestoreMaterial();
        }

        public void ResetPosition()
        {
            // Puts back the center and rotation saved when the object was created.
            gameObject.transform.position = center;
            gameObject.transform.rotation = rotation;
        }

        public void CreateTeleportArea()
        {
            //Front Teleport
            teleportArea = GameObject.Instantiate(gameObject);
            // The clone sits 0.01 above the part, takes the TeleportArea material in its first
            // slot and is then moved under the part's parent, keeping its world position.
            teleportArea.transform.position = new Vector3(teleportArea.transform.position.x, teleportArea.transform.position.y + 0.01f, teleportArea.transform.position.z);
            teleportArea.name = teleportArea.name + "_Teleport";
            Material mate = Resources.Load("Materials/TeleportArea") as Material;
            MeshRenderer renderer = teleportArea.GetComponent<MeshRenderer>();
            Material[] materials = renderer.materials;
            materials[0] = mate;
            renderer.materials = materials;
            teleportArea.AddComponent<TeleportArea>().markerActive = true;
            teleportArea.transform.parent = gameObject.transform.parent;
        }

        public void ReserveMaterial()
        {
            // An existing reservation is kept, so repeated calls do not overwrite the first saved
            // material until RestoreMaterial clears it.
            if (reservedMaterial == null)
            {
                reservedMaterial = gameObject.GetComponent<MeshRenderer>().material;
            }
        }

        public void RestoreMaterial()
        {
            if (reservedMaterial != null)
            {
                gameObject.GetComponent<MeshRenderer>().material = reservedMaterial;
                reservedMaterial = null;
            }
        }

        public void Show(bool mode)
        {
            // Visibility goes through MeshRendererSwitch together with the part's type, not by
            // toggling the renderer here.
            gameObject.GetComponent<MeshRendererSwitch>().SwitchOnOff(mode, buzai_type);
        }

    }
}
