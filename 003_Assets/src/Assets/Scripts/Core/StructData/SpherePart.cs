/*
 * Describes one sphere-shaped part and manages the GameObject created for it from a prefab loaded
 * once from Resources. CreateGameObject places and scales the sphere, gives it a mesh collider,
 * registers its name and code with the scene data and the color-change mapping, then captures and
 * reapplies its material. CreateTeleportArea can then clone it as a teleport surface, and
 * ReleaseObject destroys both objects. Because this is a struct, the fields these methods assign
 * persist only on the variable they are called on.
 */
using Assets.Scripts.ColorArrangement;
using UnityEngine;

namespace Assets.Scripts.Core.StructData
{
    public struct SpherePart
    {
        /// <summary>
        /// Loaded once, when the struct's statics initialize, and shared by every instance.
        /// </summary>
        private static readonly GameObject prefab = Resources.Load<GameObject>("Prefabs/SpherePart");

        public GameObject gameObject;
        public Material reservedMaterial;
        public string name;
        public string code;
        public BuzaiType buzai_type;
        public Vector3 center;
        public float radius;

        //tp エリア用CloneObject
        public GameObject teleportArea;

        public override string ToString()
        {
            return string.Format("{0}({1})", name, gameObject?.GetInstanceID());
        }

        /// <summary>
        /// GameObjectの解放
        /// </summary>
        public void ReleaseObject()
        {
            if (gameObject != null)
            {
                Object.Destroy(gameObject);
                gameObject = null;
            }
            if (teleportArea != null)
            {
                Object.Destroy(teleportArea);
                teleportArea = null;
            }
        }

        /// <summary>
        /// GameObjectの生成
        /// </summary>
        public void CreateGameObject(SceneData sceneData, GameObject parentObject)
        {
            // 補助 毎回オブジェクトを生成する時にタイプを記録する
            {
                sceneData.AddBuzaiTypeDic(this.name, this.buzai_type);
            }
            gameObject = UnityEngine.Object.Instantiate(prefab);
            gameObject.name = name;
            gameObject.transform.parent = parentObject.transform;
            gameObject.transform.position = center;
            // Uniform scale of twice the radius, so radius 0.5 gives (1, 1, 1).
            gameObject.transform.localScale = new Vector3(radius * 2, radius * 2, radius * 2);
            MeshCollider meshCollider = gameObject.GetComponent<MeshCollider>();
            if (!meshCollider)
            {
                meshCollider = gameObject.AddComponent<MeshCollider>();
            }
            // The prefab must carry a MeshFilter, or this line throws; its mesh becomes the
            // collider's shape.
            meshCollider.sharedMesh = gameObject.GetComponent<MeshFilter>().mesh;

            // SpherePartはCode搭載分に対するアサインのみ実施。紐づくGameObjectの色変え処理はモデル読み込み終了時に行っている。
            if (this.code != null)
            {
                // Only spheres with a code are mapped and registered, each under that code.
                ColorChange.Instance.CodePartMappping(this.code, parentObject, this.buzai_type);
                sceneData.codeGameObjectDic.Add(this.code, this.gameObject);
            }

            // Material保持
            ReserveMaterial();

            //Materialの初期化
            RestoreMaterial();
        }

        /// <summary>
        /// SpherePartの位置情報をリセットする
        /// </summary>
        public void ResetPosition()
        {
            // Requires the sphere to exist already; moves it back to center and changes nothing
            // else.
            this.gameObject.transform.position = this.center;
        }

        /// <summary>
        /// TP Area生成
        /// </summary>
        public void CreateTeleportArea()
        {
            // Cloneを作って、タグ付けできるコードを実行するスクリプトを追加
            //元オブジェクトをCloneする
            //+_Teleportを末尾に追加
            teleportArea = UnityEngine.Object.Instantiate(this.gameObject);
            // The clone sits 0.01 units above the sphere, so a y of 2.0 becomes 2.01.
            this.teleportArea.transform.position = new Vector3(teleportArea.transform.position.x, teleportArea.transform.position.y + 0.01f, teleportArea.transform.position.z);
            this.teleportArea.name = this.teleportArea.name + "_Teleport";

            // TP Area用のマテリアルを読み込んで割り当てる
            Material useMaterial = Resources.Load("Materials/TeleportArea") as Material;
            MeshRenderer meshRenderer = teleportArea.GetComponent<MeshRenderer>();
            Material[] mat = meshRenderer.materials;
            // Only the first material slot is replaced. The materials array is edited and then
            // assigned back, because changing the array returned by the getter does not change the
            // renderer.
            mat[0] = useMaterial;
            meshRenderer.materials = mat;

            //① タグ付け
            teleportArea.AddComponent<Valve.VR.InteractionSystem.TeleportArea>();
            teleportArea.GetComponent<Valve.VR.InteractionSystem.TeleportArea>().markerActive = true;

            //②大元の親とCloneが同じになるように追加
            teleportArea.transform.parent = this.gameObject.transform.parent;
        }

        /// <summary>
        /// Material保持
        /// </summary>
        public void ReserveMaterial()
        {
            // Keeps the first captured material; a second call does nothing until RestoreMaterial
            // clears it.
            if (reservedMaterial == null)
            {
                reservedMaterial = this.gameObject.GetComponent<MeshRenderer>().material;
            }
        }

        /// <summary>
        /// Material初期化
        /// </summary>
        public void RestoreMaterial()
        {
            // Reapplies the saved material and then forgets it. As a result, the back-to-back
            // Reserve and Restore in CreateGameObject leave the renderer on the material it had,
            // and a later ReserveMaterial captures a fresh one.
            if (reservedMaterial != null)
            {
                this.gameObject.GetComponent<MeshRenderer>().material = reservedMaterial;
                reservedMaterial = null;
            }
        }

        /// <summary>
        /// Hands visibility to a MeshRendererSwitch component on the sphere, passing the part's
        /// type.
        /// </summary>
        public void Show(bool mode)
        {
            this.gameObject.GetComponent<MeshRendererSwitch>().SwitchOnOff(mode, this.buzai_type);
        }
    }
}
