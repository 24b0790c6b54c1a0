/*
 * Holds one billboard's size, position and texture reference, and builds its scene object from a
 * prefab loaded once for the type. CreateGameObject instantiates and parents the prefab, lifts the
 * object, scales its image child and then applies the material keyed by texture_url in SceneData.
 * The other material methods walk every MeshRenderer under that object, so they need
 * CreateGameObject to have run first. ReleaseObject destroys the object and clears the field, so a
 * second call does nothing.
 */
using Assets.Scripts.Core.Utils;
using System;
using UnityEngine;

namespace Assets.Scripts.Core.StructData
{
    /// <summary>
    /// Because Billboard is a struct, the gameObject set by CreateGameObject stays only on the
    /// instance the call was made on, such as an array element, and not on a copy of it.
    /// </summary>
    public struct Billboard
    {
        public GameObject gameObject;
        public string name;             // 部材名称
        public float width;             // 幅
        public float height;            // 高さ
        public Vector3 position;        // 配置
        public string texture_url;
        public string white_mask_url;
        public int base_material;       // 基本マテリアル
        private static readonly GameObject prefab = Resources.Load<GameObject>("Prefabs/Billboard");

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

        public void CreateGameObject(SceneData sceneData, GameObject parentObject)
        {
            gameObject = GameObject.Instantiate(prefab);
            gameObject.name = name;
            gameObject.transform.parent = parentObject.transform;

            // Raises the object by half its height, e.g. height 3 at y 0 gives y 1.5; Translate
            // adds this to wherever the prefab instance already sits.
            gameObject.transform.Translate(new Vector3(position.x, position.y + (height / 2), position.z));

            var billboardImageObject = gameObject.GetComponent<BillboardBehavior>().billboardImage;
            // Multiplies the image's existing x scale by width/10 and its z scale by height/10 and
            // leaves y unchanged; width 5 halves the x scale and width 20 doubles it.
            billboardImageObject.transform.localScale = new Vector3(billboardImageObject.transform.localScale.x * width / 10, billboardImageObject.transform.localScale.y, billboardImageObject.transform.localScale.z * height / 10);

            ResetMaterial(sceneData);
        }

        public void ResetMaterial(SceneData sceneData)
        {
            // The dictionary indexer throws KeyNotFoundException when SceneData holds no material
            // for this texture_url.
            ChangeMaterial(sceneData.billboardMaterialDic[new SceneData.BillboardMaterialDicKey(texture_url)]);
        }

        public void ChangeMaterial(Material material)
        {
            var meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                meshRenderer.material = material;
            }
        }

        public void SetMaterialAlpha(float alpha)
        {
            var meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                // This edits sharedMaterials in place, so every other renderer that uses the same
                // Material assets also gets the new alpha.
                foreach (Material material in meshRenderer.sharedMaterials)
                {
                    var color = material.color;
                    color.a = alpha;
                    material.color = color;
                }
            }
        }

        public void SetWhiteModelMode(bool flag)
        {
            var meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                foreach (Material material in meshRenderer.sharedMaterials)
                {
                    // Convert.ToInt32 turns the flag into 1 or 0 for the shader property; like
                    // SetMaterialAlpha, this edits shared materials.
                    material.SetInt("_WhiteModelMode", Convert.ToInt32(flag));
                }
            }
        }


        public void SetShader(Shader shader)
        {

            var meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                foreach (Material material in meshRenderer.sharedMaterials)
                {
                    // Assigning a shader resets the material's render queue to the shader's
                    // default, so the old value is saved and written back afterwards.
                    var renderQueue = material.renderQueue;
                    material.shader = shader;
                    material.renderQueue = renderQueue;
                }
            }
        }
    }
}
