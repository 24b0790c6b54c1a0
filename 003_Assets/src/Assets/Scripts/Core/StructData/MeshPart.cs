/*
 * Holds one mesh member as slices of shared vertex, UV, index and normal arrays, and builds a
 * prefab instance whose mesh and collider come from them. CreateGameObject registers the type,
 * builds the mesh, clears the shared material and links the code for colour changes.
 * ReserveMaterial and RestoreMaterial save and put back the material and, when they have been
 * altered, the UVs. ResetPosition and ResetUVs copy the source slices back onto the live mesh.
 * ExpandBoundingBox grows a box over the source positions.
 */
using Assets.Scripts.ColorArrangement;
using Assets.Scripts.Core.Utils;
using System;
using System.Linq;
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Assets.Scripts.Core.StructData
{
    public struct MeshPart
    {
        public GameObject gameObject;
        public Material reservedMaterial;
        public Vector2[] reservedUV;
        public string name;
        public string code;
        public BuzaiType buzai_type;
        public ArraySegment<Vector3> positions;
        public ArraySegment<Vector2> uvs;
        public ArraySegment<Int32> indices;
        public ArraySegment<Vector3> normals;
        public GameObject teleportArea;
        private static readonly GameObject prefab = Resources.Load<GameObject>("Prefabs/MeshPart");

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

        public void CreateGameObject(SceneData sceneData, GameObject parentObject, string texture_url)
        {
            sceneData.AddBuzaiTypeDic(name, buzai_type);

            gameObject = GameObject.Instantiate(prefab);
            gameObject.name = name;
            gameObject.transform.parent = parentObject.transform;

            var mf = gameObject.GetComponent<MeshFilter>();
            // The same mesh object serves both drawing and the collider.
            var mesh = CreateMesh();
            mf.sharedMesh = mesh;

            // MeshRendererとコライダを追加
            var mr = gameObject.GetComponent<MeshRenderer>();
            if (!mr)
            {
                mr = gameObject.AddComponent<MeshRenderer>();
            }
            var collider = gameObject.GetComponent<MeshCollider>();
            if (!collider)
            {
                collider = gameObject.AddComponent<MeshCollider>();
            }

            // Clears the shared material before the reserve/restore pair below.
            mr.sharedMaterial = null;
            collider.sharedMesh = mesh;

            if (code != null)
            {
                SingletonMonoBehaviour<ColorChange>.Instance.CodePartMappping(code, parentObject, buzai_type);
                // Add throws if another part has already registered this code.
                sceneData.codeGameObjectDic.Add(code, gameObject);
            }

            ReserveMaterial();
            RestoreMaterial();
        }

        private Mesh CreateMesh()
        {
            var mesh = new Mesh()
            {
                name = "MyMesh",
                vertices = positions.ToArray(),
                uv = uvs.ToArray(),
                normals = normals.ToArray(),
                indexFormat = UnityEngine.Rendering.IndexFormat.UInt32
            };
            // Indices form triangles, three entries per face, in submesh 0.
            mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);
            return mesh;
        }

        public void ResetPosition()
        {
            var mesh = gameObject.GetComponent<MeshFilter>().mesh;
            // ToArray copies the slice, so writing the source positions back over moved vertices
            // never edits the source array through the mesh.
            mesh.vertices = positions.ToArray();
        }

        public void ExpandBoundingBox(ref RangeFloat3 box)
        {
            for (var i = positions.Offset; i < positions.Offset + positions.Count; i++)
            {
                // Each source position is passed by ref into the box, which is only ever widened
                // here.
                box.Expand(ref positions.Array[i]);
            }
        }

        public void CreateTeleportArea()
        {
            //Front Teleport
            teleportArea = GameObject.Instantiate(gameObject);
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
            if (reservedMaterial == null)
            {
                reservedMaterial = gameObject.GetComponent<MeshRenderer>().material;
                // UVs are saved only when the mesh differs from the source slice; right after
                // creation they match, so reservedUV stays null.
                if (!UvEquals(gameObject.GetComponent<MeshFilter>().mesh.uv, uvs.ToArray()))
                {
                    reservedUV = gameObject.GetComponent<MeshFilter>().mesh.uv;
                }
                else
                {
                    reservedUV = null;
                }
            }
        }

        private bool UvEquals(Vector2[] arg1, Vector2[] arg2)
        {
            // Compares lengths first, then each pair exactly; (0.5,1) and (0.5,1.0001) count as
            // different.
            if (arg1.Length != arg2.Length)
            {
                return false;
            }

            for (var i = 0; i < arg1.Length; i++)
            {
                if (!arg1[i].Equals(arg2[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public void RestoreMaterial()
        {
            if (reservedMaterial != null)
            {
                gameObject.GetComponent<MeshRenderer>().material = reservedMaterial;
                reservedMaterial = null;
            }
            // The UV restore is separate from the material restore, so it runs whenever UVs were
            // saved, even if no material was held.
            if (reservedUV != null)
            {
                gameObject.GetComponent<MeshFilter>().mesh.uv = reservedUV;
                reservedUV = null;
            }
        }

        public void ResetUVs()
        {
            // Writes only when the UVs differ, so an unchanged mesh is not reassigned.
            if (!UvEquals(gameObject.GetComponent<MeshFilter>().mesh.uv, uvs.ToArray()))
            {
                gameObject.GetComponent<MeshFilter>().mesh.uv = uvs.ToArray();
            }
        }

        public void Show(bool mode)
        {
            gameObject.GetComponent<MeshRendererSwitch>().SwitchOnOff(mode, buzai_type);
        }
    }
}
