/*
 * Converts a JSON scene description into shared flat arrays of scene records, then builds Unity
 * materials, textures and game objects from them. The constructor only parses the scene JSON.
 * MergeComponentData then reads one component JSON per line, sizes every ArrayContainer from the
 * totals, and converts the whole tree with CreateScene, so components, parts, shapes, lights,
 * billboards and vertex data each land in one shared container. CreateGameObjects must run after
 * that: it builds the material dictionaries, starts texture loading and creates the scene's
 * objects. The lookup methods later map a GameObject back to its record, and Dispose tears down
 * objects before data.
 */
using System.Linq;
using Assets.Scripts.Core;
using Assets.Scripts.Core.BaseMaterial;
using Assets.Scripts.Core.JsonData;
using Assets.Scripts.Core.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UniRx;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Core.StructData {
    /// <summary>
    /// This class has arrays converted from
    /// arrays of <see cref="JsonComponent"/>, <see cref="JsonPart"/>, <see cref="JsonMeshPart"/>.
    /// </summary>
    // 部材データ
    public sealed class SceneData : IDisposable
    {
        /// <summary>
        /// Used by both texture-loading steps, first for part textures and then for billboard
        /// textures.
        /// </summary>
        public readonly ITexture2DLoader textureLoader;

        // シーン
        public Scene scene;

        // コンポーネント
        public ArrayContainer<Component> components;

        // パート
        public ArrayContainer<Part> parts;

        // メッシュパート
        public ArrayContainer<MeshPart> meshParts;
        // メッシュパートの配列
        public MeshPartArray meshPartArray;

        // ポイントライト
        public ArrayContainer<PointLight> pointLights;
        // スポットライト
        public ArrayContainer<SpotLight> spotLights;

        // ビルボード
        public ArrayContainer<Billboard> billboards;

        // スフィアパートの配列
        public ArrayContainer<SpherePart> sphereParts;
        // シリンダパートの配列
        public ArrayContainer<CylinderPart> cylinderParts;

        // パート用マテリアル辞書
        public Dictionary<PartMaterialDicKey, Material> partMaterialDic;
        /// <summary>ビルボード用マテリアル辞書</summary>
        public Dictionary<BillboardMaterialDicKey, Material> billboardMaterialDic;

        /// <summary>部材タイプ辞書</summary>
        public Dictionary<string, BuzaiType> buzaiTypeDic;
        /// <summary>
        /// Maps a mesh code to its GameObject for SetUVs. ReleaseData clears it but does not
        /// replace it.
        /// </summary>
        public Dictionary<string, GameObject> codeGameObjectDic = new Dictionary<string, GameObject>();
        
        /// <summary>
        /// Set only at the end of a CreateGameObjects run that was not cancelled.
        /// ReleaseGameObjects resets it first.
        /// </summary>
        public bool IsReadyGameObjects { get; private set; } = false;
        public bool IsLightOn { get; private set; } = false;

        /// <summary>
        /// Holds the one texture-loading subscription that is currently active. The billboard load
        /// replaces the part load when the part load completes, and Dispose stops whichever is
        /// running.
        /// </summary>
        private IDisposable loadTexturesDisposable = null;

        /// <summary>
        /// Built lazily by GetBoundingBox. ReleaseData replaces it, so the box is computed again on
        /// the next request.
        /// </summary>
        private RangeFloat3 boundingBox = new RangeFloat3();
        
        /// <summary>
        /// Holds the parsed scene only until MergeComponentData has converted it; after that it is
        /// released and set to null.
        /// </summary>
        private JsonScene jsonScene = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="json"></param>
        /// <param name="textureLoader"></param>
        public SceneData(string json, ITexture2DLoader textureLoader)
        {
            this.textureLoader = textureLoader;
            // Only parsing happens here. Every container and the scene stay null until
            // MergeComponentData finishes.
            this.jsonScene = JsonUtility.FromJson<JsonScene>(json);
        }

        /// <summary>
        /// Component情報をマージする
        /// </summary>
        public IEnumerator MergeComponentData(TextReader reader, CancellationToken token)
        {
            // Used only for the progress log, so the first line read is reported as 1.
            var lineCount = 1;
            var line = string.Empty;
            // Each line must hold one complete component JSON object. One line is parsed per frame
            // so that large files do not stall the main thread.
            while ((line = reader.ReadLine()) != null)
            {
                // Cancellation is checked before each line. Stopping here skips the container
                // sizing and CreateScene, which leaves the scene and all containers null.
                if (token.IsCancellationRequested)
                {
                    DebugWindow.Logging.Debug("Load Data has been canceled.");
                    yield break;
                }
                try
                {
                    // A parse or add failure is logged and ends the coroutine with the same result
                    // as a cancel.
                    jsonScene.AddComponent(JsonUtility.FromJson<JsonComponent>(line));
                }
                catch (Exception ex)
                {
                    DebugWindow.Logging.Error(ex.ToString());
                    // Stopping here skips the conversion entirely, so lines read before the
                    // failure never become scene data.
                    yield break;
                }
                DebugWindow.Logging.Debug("Reading Component Json Line : " + lineCount++);
                yield return null;
            }

            // 読み込んだ段階では、配列の要素数が確定しないので、あらかじめ数を求めておいて配列を作成してから読み込む

            // Create Array Container
            components = new ArrayContainer<Component>(jsonScene.component.Count());
            // Each count flattens the same tree as CreateScene walks it, so every container is
            // sized to exactly the number of items that will be appended to it. For example, two
            // components with three and two parts give a parts container of five.
            parts = new ArrayContainer<Part>(jsonScene.component.SelectMany(i => i.parts).Count());
            meshParts = new ArrayContainer<MeshPart>(jsonScene.component.SelectMany(i => i.parts).SelectMany(i => i.mesh_part).Count());
            // The vertex counts use the converted vector lists. The assignment writes straight
            // into the meshPartArray field because that field is a struct held by this class.
            meshPartArray.positions = new ArrayContainer<Vector3>(jsonScene.component.SelectMany(i => i.parts).SelectMany(i => i.mesh_part).SelectMany(i => i.Convert().vpositions).Count());
            meshPartArray.uvs = new ArrayContainer<Vector2>(jsonScene.component.SelectMany(i => i.parts).SelectMany(i => i.mesh_part).SelectMany(i => i.Convert().vuvs).Count());
            meshPartArray.indices = new ArrayContainer<int>(jsonScene.component.SelectMany(i => i.parts).SelectMany(i => i.mesh_part).SelectMany(i => i.indices).Count());
            meshPartArray.normals = new ArrayContainer<Vector3>(jsonScene.component.SelectMany(i => i.parts).SelectMany(i => i.mesh_part).SelectMany(i => i.Convert().vnormals).Count());
            sphereParts = new ArrayContainer<SpherePart>(jsonScene.component.SelectMany(i => i.parts).SelectMany(i => i.sphere_part).Count());
            cylinderParts = new ArrayContainer<CylinderPart>(jsonScene.component.SelectMany(i => i.parts).SelectMany(i => i.cylinder_part).Count());
            // Lights and billboards are counted from the scene-level lists, not from the
            // components.
            pointLights = new ArrayContainer<PointLight>(jsonScene.light.point_light.Count());
            spotLights = new ArrayContainer<SpotLight>(jsonScene.light.spot_light.Count());
            billboards = new ArrayContainer<Billboard>(jsonScene.billboard.Count());

            // Make core Scene
            // すでに読んだ Component を追加する
            scene = CreateScene(jsonScene);

            // After this the instance holds no JSON, so the merge is a one-time step for each
            // SceneData.
            jsonScene.Release();
            jsonScene = null;

            // ガベージコレクションをやっておく（メモリエラー防止）
            GC.Collect();
            // The first collect queues objects that have finalizers. Waiting lets those finalizers
            // run, and the second collect then reclaims the objects they released.
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        public void Dispose()
        {
            // Texture loading is stopped first so that no callback writes into materials while
            // they are being released.
            loadTexturesDisposable?.Dispose();
            loadTexturesDisposable = null;

            // Game objects are released before data because ReleaseGameObjects walks the
            // containers that ReleaseData sets to null.
            ReleaseGameObjects();
            ReleaseData();
        }
        /// <summary>
        /// Release including data structures
        /// </summary>
        private void ReleaseData()
        {
            scene = null;
            components = null;
            parts = null;
            meshParts = null;
            // Resetting to a default struct drops all four vertex containers at once.
            meshPartArray = new MeshPartArray();
            sphereParts = null;
            cylinderParts = null;
            pointLights = null;
            spotLights = null;
            billboards = null;
            partMaterialDic = null;
            billboardMaterialDic = null;
            buzaiTypeDic = null;
            codeGameObjectDic.Clear();
            IsLightOn = false;
            boundingBox = new RangeFloat3();
        }
        /// <summary>
        /// Release GameObjects only (data structures preserve)
        /// </summary>
        public void ReleaseGameObjects()
        {
            // The flag is cleared even when there is no scene, so a released or unmerged scene
            // never reports objects as ready.
            IsReadyGameObjects = false;

            // The scene is null before the merge finishes and after ReleaseData. The containers
            // are only walked when the scene exists, and every container is created before the
            // scene is.
            if(scene == null)
                return;

            // The scene is released first, then every record type in container order. The data
            // records themselves are kept, so CreateGameObjects can rebuild from them.
            scene.ReleaseObject();

            for (var i = 0; i < components.Count; ++i)
                components.items[i].ReleaseObject();

            for (var i = 0; i < parts.Count; ++i)
                parts.items[i].ReleaseObject();

            for (var i = 0; i < meshParts.Count; ++i)
                meshParts.items[i].ReleaseObject();

            for (var i = 0; i < sphereParts.Count; ++i)
                sphereParts.items[i].ReleaseObject();

            for (var i = 0; i < cylinderParts.Count; ++i)
                cylinderParts.items[i].ReleaseObject();

            for (var i = 0; i < pointLights.Count; ++i)
                pointLights.items[i].ReleaseObject();

            for (var i = 0; i < spotLights.Count; ++i)
                spotLights.items[i].ReleaseObject();

            for (var i = 0; i < billboards.Count; ++i)
                billboards.items[i].ReleaseObject();
        }

        /// <summary>
        /// JsonData -> Scene
        /// </summary>
        /// <param name="jsonScene"></param>
        /// <returns><see cref="Scene"/></returns>
        private Scene CreateScene(JsonScene jsonScene) {
            // Created once per scene and passed to every CreateComponent call.
            var buzaiTypeGetter = new BuzaiTypeGetter();
            return new Scene {
                gameObject = null,
                name = jsonScene.name,
                component = components.Append(jsonScene.component.Select(i => CreateComponent(i, buzaiTypeGetter)).ToArray()),
                light = CreateLight(jsonScene.light),
                billboard = billboards.Append(jsonScene.billboard.Select(i => CreateBillboard(i)).ToArray())
            };
        }

        /// <summary>
        /// JsonComponent -> Component
        /// </summary>
        /// <param name="jsonComponent"></param>
        /// <returns><see cref="Component"/></returns>
        private Component CreateComponent(JsonComponent jsonComponent, BuzaiTypeGetter buzaiTypeGetter) {
            // Parts are sorted by texture_url before they are appended. Within one component,
            // parts that share a texture are therefore adjacent in the parts container; for
            // example, URLs "b", "a", "b" are stored as "a", "b", "b".
            return new Component {
                gameObject = null,
                name = jsonComponent.name,
                parts = parts.Append(jsonComponent.parts.OrderBy(i => i.texture_url).Select(i => CreatePart(i)).ToArray())
            };
        }
        /// <summary>
        /// JsonPart -> Part
        /// </summary>
        /// <param name="jsonPart"></param>
        /// <returns><see cref="Part"/></returns>
        private Part CreatePart(JsonPart jsonPart) {
            // Each shape list is converted and appended to its own shared container, and the
            // result of each Append is stored on the part. Teleport and action data start empty.
            return new Part {
                gameObject = null,
                name = jsonPart.name,
                texture_url = jsonPart.texture_url,
                base_material = jsonPart.base_material,

                mesh_part = meshParts.Append(jsonPart.mesh_part.Select(i => CreateMeshPart(i)).ToArray()),
                sphere_part = sphereParts.Append(jsonPart.sphere_part.Select(i => CreateSpherePart(i)).ToArray()),
                cylinder_part = cylinderParts.Append(jsonPart.cylinder_part.Select(i => CreateCylinderPart(i)).ToArray()),
                teleportArea = null,
                myActionProperty = null
            };
        }

        /// <summary>
        /// JsonMeshPart -> MeshPart
        /// </summary>
        /// <param name="jsonMeshPart"></param>
        /// <returns><see cref="MeshPart"/></returns>
        private MeshPart CreateMeshPart(JsonMeshPart jsonMeshPart) {
            // The four vertex streams go into the shared meshPartArray containers. This mesh's
            // range sits right after the previous mesh's range, in the same depth-first order used
            // when the containers were sized.
            var result = new MeshPart {
                gameObject = null,
                name = jsonMeshPart.name,
                code = jsonMeshPart.code,
                buzai_type = (BuzaiType)jsonMeshPart.buzai_type,
                positions = meshPartArray.positions.Append(jsonMeshPart.vpositions),
                uvs = meshPartArray.uvs.Append(jsonMeshPart.vuvs),
                indices = meshPartArray.indices.Append(jsonMeshPart.indices),
                normals = meshPartArray.normals.Append(jsonMeshPart.vnormals),
                teleportArea = null, 
                reservedMaterial = null,
                reservedUV = null
            };
            // The JSON mesh is released as soon as its data has been appended, so it is not kept
            // alive until the whole scene has been converted.
            jsonMeshPart.Release();
            return result;
        }
        /// <summary>
        /// JsonSpherePart -> SpherePart
        /// </summary>
        /// <param name="jsonSpherePart"></param>
        /// <returns><see cref="SpherePart"/></returns>
        private SpherePart CreateSpherePart(JsonSpherePart jsonSpherePart) {
            // The sphere centre comes from the converted vector form; the radius is copied as it
            // is.
            var result = new SpherePart {
                gameObject = null,
                name = jsonSpherePart.name,
                code = jsonSpherePart.code,
                buzai_type = (BuzaiType)jsonSpherePart.buzai_type,
                center = jsonSpherePart.Convert().vcenter,
                radius = jsonSpherePart.radius,
                teleportArea = null, 
                reservedMaterial = null
            };
            jsonSpherePart.Release();
            return result;
        }
        /// <summary>
        /// JsonCylinderPart -> CylinderPart
        /// </summary>
        /// <param name="jsonCylinderPart"></param>
        /// <returns><see cref="CylinderPart"/></returns>
        private CylinderPart CreateCylinderPart(JsonCylinderPart jsonCylinderPart) {
            // Top and bottom come from the converted vectors. The centre and rotation start at
            // zero here.
            var result = new CylinderPart {
                gameObject = null,
                name = jsonCylinderPart.name,
                code = jsonCylinderPart.code,
                buzai_type = (BuzaiType)jsonCylinderPart.buzai_type,
                top = jsonCylinderPart.Convert().vtop,
                bottom = jsonCylinderPart.Convert().vbottom,
                radius = jsonCylinderPart.radius,
                teleportArea = null, 
                reservedMaterial = null,
                
                center = new Vector3(0.0f, 0.0f, 0.0f),
                rotation  = new Quaternion(0.0f, 0.0f, 0.0f, 0.0f)
            };
            // The JSON cylinder is released right after conversion, in the same way as the meshes
            // and spheres.
            jsonCylinderPart.Release();
            return result;
        }

        /// <summary>
        /// JsonLight -> Light
        /// </summary>
        /// <param name="jsonLight"></param>
        /// <returns><see cref="Light"/></returns>
        private Light CreateLight(JsonLight jsonLight) {
            // Point lights are appended before spot lights, matching the order in which their
            // containers were sized.
            return new Light {
                gameObject = null,
                point_light = pointLights.Append(jsonLight.point_light.Select(i => CreatePointLight(i)).ToArray()),
                spot_light = spotLights.Append(jsonLight.spot_light.Select(i => CreateSpotLight(i)).ToArray())
            };
        }
        /// <summary>
        /// JsonPointLight -> PointLight
        /// </summary>
        /// <param name="jsonPointLight"></param>
        /// <returns><see cref="PointLight"/></returns>
        private PointLight CreatePointLight(JsonPointLight jsonPointLight) {
            // The position is the first converted vector. First() throws on an empty list, so each
            // light needs at least one position.
            return new PointLight {
                gameObject = null,
                name = jsonPointLight.name,
                article_name = jsonPointLight.article_name,
                intensity = jsonPointLight.intensity,
                color = jsonPointLight.color,
                shadow_mode = jsonPointLight.shadow_mode,
                position = jsonPointLight.Convert().vposition.First()
            };
        }
        /// <summary>
        /// JsonSpotLight -> SpotLight
        /// </summary>
        /// <param name="jsonSpotLight"></param>
        /// <returns><see cref="SpotLight"/></returns>
        private SpotLight CreateSpotLight(JsonSpotLight jsonSpotLight) {
            // Both the position and the target take the first element of their converted lists, so
            // each list needs at least one entry.
            return new SpotLight {
                gameObject = null,
                name = jsonSpotLight.name,
                article_name = jsonSpotLight.article_name,
                intensity = jsonSpotLight.intensity,
                color = jsonSpotLight.color,
                shadow_mode = jsonSpotLight.shadow_mode,
                spot_angle = jsonSpotLight.spot_angle,
                position = jsonSpotLight.Convert().vposition.First(),
                to = jsonSpotLight.Convert().vto.First()
            };
        }
        /// <summary>
        /// JsonBillboard -> Billboard
        /// </summary>
        /// <param name="jsonBillboad"></param>
        /// <returns><see cref="Billboard"/></returns>
        private Billboard CreateBillboard(JsonBillboard jsonBillboad) {
            // The position is the first converted vector, which throws if the list is empty.
            return new Billboard {
                gameObject = null,
                name = jsonBillboad.name,
                height = jsonBillboad.height,
                width = jsonBillboad.width,
                position = jsonBillboad.Convert().vposition.First(),
                texture_url = jsonBillboad.texture_url,
                white_mask_url = jsonBillboad.white_mask_url,
                base_material = 44
            };
        }

        /// <summary>
        /// 3Dオブジェクトを作る (coroutine)
        /// </summary>
        public IEnumerator CreateGameObjects(CancellationToken token)
        {
            // Each step is followed by a yield and a cancel check, which spreads the work across
            // frames. A cancel at any point leaves IsReadyGameObjects false.
            if (token.IsCancellationRequested)
                yield break;
            
            // The part materials must exist before StartLoadTextures, because that step reads
            // partMaterialDic to collect texture paths and to assign the loaded textures.
            CreatePartMaterialDic();
            yield return null;
            if (token.IsCancellationRequested)
                yield break;

            CreateBillboardMaterialDic();
            yield return null;
            if (token.IsCancellationRequested)
                yield break;

            // Texture loading is only started here, not awaited. The scene objects are built and
            // IsReadyGameObjects may become true while textures are still arriving.
            StartLoadTextures(token);
            yield return null;
            if (token.IsCancellationRequested)
                yield break;

            // This waits for the scene's own object-building coroutine, which receives this
            // SceneData.
            yield return scene.CreateGameObject(this, token);
            if(token.IsCancellationRequested)
                yield break;

            IsReadyGameObjects = true;
        }
        /// <summary>
        /// 部材用マテリアル辞書を作る
        /// </summary>
        private void CreatePartMaterialDic() {
            // Looks up one base material for each distinct ID. For example, parts using IDs 5, 5
            // and 7 cause two lookups.
            var materials = parts.items
                .Select(i => i.base_material) // base_material を取得
                .Distinct() // base_materialの重複を削除
                .ToDictionary(mat => mat, mat => MaterialTable.FindBaseMaterial(mat));
            
            // Creates one cloned material for each distinct combination of base material, texture
            // and part type, and parts with the same key share it. For example, keys (5,"a",X),
            // (5,"a",X) and (5,"b",X) produce two clones of material 5.
            partMaterialDic = parts.items
                .Select(i => new PartMaterialDicKey(i.base_material, i.texture_url, i.BuzaiType)) // キーを作成
                .Distinct() // キーの重複を削除
                .ToDictionary(i => i, i => Object.Instantiate(materials[i.base_material]));
        }
        /// <summary>
        /// ビルボード用マテリアル辞書を作る
        /// </summary>
        private void CreateBillboardMaterialDic() {
            // One template is loaded, and each distinct billboard texture gets its own clone, so
            // each clone can receive its own texture.
            var material = Resources.Load<Material>("Materials/Billboard");
            
            billboardMaterialDic = billboards.items
                .Select(i => new BillboardMaterialDicKey(i.texture_url)) // texture_url を取得
                .Distinct() // texture_url の重複を削除
                .ToDictionary(i => i, i => Object.Instantiate(material));
        }
        /// <summary>
        /// 部材Meshタイプ辞書をセットアップする
        /// </summary>
        /// <param name="name"><see cref="MeshPart.name"/></param>
        /// <param name="type"><see cref="BuzaiType"/></param>
        public void AddBuzaiTypeDic(string name, BuzaiType type) {
            // The dictionary is created on first use. It is not built during the merge, and
            // ReleaseData sets it back to null.
            if(buzaiTypeDic == null)
                buzaiTypeDic = new Dictionary<string, BuzaiType>();
            // If the name already exists, the first type is kept and the duplicate is only logged.
            // A null name reaches the same handler because ArgumentNullException derives from
            // ArgumentException.
            try {
                buzaiTypeDic.Add(name, type);
            }
            catch (ArgumentException) {
                DebugWindow.Logging.Debug("Same Buzai exists.");
            }
        }

        /// <summary>
        /// パートのテクスチャを読み込みを開始する
        /// </summary>
        /// <returns></returns>
        private void StartLoadTextures(CancellationToken token) {
            // The paths come from the dictionary keys. Several keys can share one URL, so Distinct
            // keeps each file from being loaded more than once.
            var texPathes = partMaterialDic.Select(i => i.Key.texture_url).Distinct();
            // Any earlier load is stopped before the new one starts, so at most one load writes
            // into the materials.
            loadTexturesDisposable?.Dispose();
            loadTexturesDisposable = null;
            loadTexturesDisposable = Observable
                .FromCoroutineValue<Texture2DLoaderLoadedInfo>(token2 => {
                    // The linked token cancels the loader when either the caller's token fires or
                    // the subscription is disposed.
                    var linkedToken = CancellationTokenSource.CreateLinkedTokenSource(token, token2);
                    // Each value yielded by the loader coroutine is sent to the subscriber as one
                    // loaded image.
                    return textureLoader.LoadAsync(texPathes, true, linkedToken.Token);
                })
                .Subscribe(info => {
                    // ロードしたパートのマテリアルにテクスチャを納める
                    var imgPath = info.GetImagePath();
                    // Every material whose key has the loaded path receives the texture. For
                    // example, "a.png" used with two base materials fills both clones.
                    foreach(var i in from i in partMaterialDic where i.Key.texture_url == imgPath select i.Value)
                        info.SetTextureTo(i);
                }, () => {
                    // start load textures for bill board
                    StartLoadBillboardTextures(token);
                });
        }
        /// <summary>
        /// ビルボードのテクスチャを読み込みを開始する
        /// </summary>
        /// <returns></returns>
        private void StartLoadBillboardTextures(CancellationToken token) {
            // Billboard keys hold only a URL, so Distinct here mainly guards against repeated
            // values.
            var texPathes = billboardMaterialDic.Select(i => i.Key.texture_url).Distinct();
            loadTexturesDisposable?.Dispose();
            loadTexturesDisposable = null;
            // This works like the part load but with no completion handler, because nothing
            // follows it.
            loadTexturesDisposable = Observable
                .FromCoroutineValue<Texture2DLoaderLoadedInfo>(token2 => {
                    var linkedToken = CancellationTokenSource.CreateLinkedTokenSource(token, token2);
                    return textureLoader.LoadAsync(texPathes, true, linkedToken.Token);
                })
                .Subscribe(info => {
                    // ロードしたビルボードのマテリアルにテクスチャを納める
                    var imgPath = info.GetImagePath();
                    // Each loaded image is applied to the billboard material cloned for that
                    // texture URL.
                    foreach(var i in from i in billboardMaterialDic where i.Key.texture_url == imgPath select i.Value)
                        info.SetTextureTo(i);
                });
        }

        /// <summary>
        /// バウンディングボックスを作る
        /// </summary>
        private void CreateBoundingBox() {
            // The box is built from every vertex position of every mesh in the shared container.
            // Sphere and cylinder shapes are not included.
            boundingBox = new RangeFloat3();
            for (var i = 0; i < meshPartArray.positions.Count; ++i) {
                // Passing by ref avoids copying each vector out of the container.
                boundingBox.Expand(ref meshPartArray.positions.items[i]);          
            }
        }

        /// <summary>
        /// バウンディングボックスを取得する
        /// </summary>
        /// <returns></returns>
        public RangeFloat3 GetBoundingBox() {
            // The box is computed only when it reports itself invalid, so repeated calls reuse the
            // result until ReleaseData replaces it.
            if(!boundingBox.isValid)
                CreateBoundingBox();
            return boundingBox;
        }

        /// <summary>
        /// ゲームオブジェクトから、Sceneデータを取りたいとき使う
        /// </summary>
        /// <param name="scene"></param>
        /// <returns></returns>
        public bool GetDataFromGameObject(ref Scene scene) {
            // This always succeeds, even when the scene is null, because no GameObject is matched.
            scene = this.scene;
            return true;
        }

        /// <summary>
        /// ゲームオブジェクトから、Componentデータを取りたいとき使う
        /// </summary>
        /// <param name="component"></param>
        /// <param name="gameObject"></param>
        /// <returns></returns>
        public bool GetDataFromGameObject(ref Component component, GameObject gameObject) {
            // A linear scan that compares GameObject references and returns the first match. When
            // nothing matches, the ref argument is left unchanged and false is returned.
            var index = Array.FindIndex(components.items, i => i.gameObject == gameObject);
            if(index < 0)
                return false;
            component = components.items[index];
            return true;
        }
        /// <summary>
        /// ゲームオブジェクトから、Partデータを取りたいとき使う
        /// </summary>
        /// <param name="part"></param>
        /// <param name="gameObject"></param>
        /// <returns></returns>
        public bool GetDataFromGameObject(ref Part part, GameObject gameObject) {
            // This matches only the part's own GameObject. GetPartDataFromGameObject also checks
            // the object's ancestors.
            var index = Array.FindIndex(parts.items, i => i.gameObject == gameObject);
            if(index < 0)
                return false;
            part = parts.items[index];
            return true;
        }
        /// <summary>
        /// ゲームオブジェクトから、MeshPartデータを取りたいとき使う
        /// </summary>
        /// <param name="meshPart"></param>
        /// <param name="gameObject"></param>
        /// <returns></returns>
        public bool GetDataFromGameObject(ref MeshPart meshPart, GameObject gameObject) {
            // This matches only exact mesh objects. The result is the stored struct record for
            // that object.
            var index = Array.FindIndex(meshParts.items, i => i.gameObject == gameObject);
            if(index < 0)
                return false;
            meshPart = meshParts.items[index];
            return true;
        }
        /// <summary>
        /// ゲームオブジェクトから、SpherePartデータを取りたいとき使う
        /// </summary>
        /// <param name="spherePart"></param>
        /// <param name="gameObject"></param>
        /// <returns></returns>
        public bool GetDataFromGameObject(ref SpherePart spherePart, GameObject gameObject) {
            // This is the same reference scan over the sphere container.
            var index = Array.FindIndex(sphereParts.items, i => i.gameObject == gameObject);
            if(index < 0)
                return false;
            spherePart = sphereParts.items[index];
            return true;
        }
        /// <summary>
        /// ゲームオブジェクトから、CylinderPartデータを取りたいとき使う
        /// </summary>
        /// <param name="cylinderPart"></param>
        /// <param name="gameObject"></param>
        /// <returns></returns>
        public bool GetDataFromGameObject(ref CylinderPart cylinderPart, GameObject gameObject) {
            // This is the same reference scan over the cylinder container.
            var index = Array.FindIndex(cylinderParts.items, i => i.gameObject == gameObject);
            if(index < 0)
                return false;
            cylinderPart = cylinderParts.items[index];
            return true;
        }
        /// <summary>
        /// ゲームオブジェクトから、Billboardデータを取りたいとき使う
        /// </summary>
        /// <param name="billboard"></param>
        /// <param name="gameObject"></param>
        /// <returns></returns>
        public bool GetDataFromGameObject(ref Billboard billboard, GameObject gameObject) {
            // This is the same reference scan over the billboard container.
            var index = Array.FindIndex(billboards.items, i => i.gameObject == gameObject);
            if(index < 0)
                return false;
            billboard = billboards.items[index];
            return true;
        }

        /// <summary>
        /// ゲームオブジェクトがComponentのデータかどうか調べる
        /// </summary>
        /// <remarks>
        /// GameObject の形状とコンポーネントの形状は一致していないことがあるので、gameObject の一致チェックで、0を返してきても、
        /// gameObject の parent なら当たっていることもある。
        /// （こんな説明しても分かりにくいかも・・・いい説明考え付かない）
        /// </remarks>
        /// <param name="component"></param>
        /// <param name="gameObject"></param>
        /// <returns></returns>
        public bool GetComponentDataFromGameObject(ref Component component, GameObject gameObject) {
            // The object is checked first, then each parent up to the root. For example, a hit on
            // a mesh child whose parent is the component's object returns that component.
            while (gameObject != null) {
                if (GetDataFromGameObject(ref component, gameObject)) {
                    return true;
                }
                // The walk ends with false once the root's parent is null.
                gameObject = gameObject.transform.parent?.gameObject;
            }
            return false;
        }

        /// <summary>
        /// ゲームオブジェクトがPartのデータかどうか調べる
        /// </summary>
        /// <remarks>
        /// GameObject の形状とコンポーネントの形状は一致していないことがあるので、gameObject の一致チェックで、0を返してきても、
        /// gameObject の parent なら当たっていることもある。
        /// （こんな説明しても分かりにくいかも・・・いい説明考え付かない）
        /// </remarks>
        /// <param name="part"></param>
        /// <param name="gameObject"></param>
        /// <returns></returns>
        public bool GetPartDataFromGameObject(ref Part part, GameObject gameObject) {
            // The nearest ancestor that belongs to a part wins, so a nested child resolves to its
            // closest part.
            while (gameObject != null) {
                if (GetDataFromGameObject(ref part, gameObject)) {
                    return true;
                }
                gameObject = gameObject.transform.parent?.gameObject;
            }
            return false;
        }
        /// <summary>
        /// ゲームオブジェクトがBillboardかどうか調べる
        /// </summary>
        /// <remarks>
        /// GameObject の形状とコンポーネントの形状は一致していないことがあるので、gameObject の一致チェックで、0を返してきても、
        /// gameObject の parent なら当たっていることもある。
        /// （こんな説明しても分かりにくいかも・・・いい説明考え付かない）
        /// </remarks>
        /// <param name="buillboard"></param>
        /// <param name="gameObject"></param>
        /// <returns></returns>
        public bool GetBillboardDataFromGameObject(ref Billboard buillboard, GameObject gameObject) {
            // This walks up the hierarchy the same way, so a child of a billboard object resolves
            // to that billboard.
            while (gameObject != null) {
                if (GetDataFromGameObject(ref buillboard, gameObject)) {
                    return true;
                }
                gameObject = gameObject.transform.parent?.gameObject;
            }
            return false;
        }

        /// <summary>
        /// GameObjectからMeshデータのcodeを取得
        /// </summary>
        /// <param name="code">MeshのCode</param>
        /// <param name="gameObject">GameObject</param>
        /// <returns>true: Mesh, false: not Mesh</returns>
        public bool GetMeshCodeFromGameObject(ref string code, GameObject gameObject) {
            // Nothing is looked up unless color changing is supported; in that case false is
            // returned and code is left unchanged.
            if (gameObject != null && ColorArrangement.ColorChange.Instance.IsSupported) {
                MeshPart meshPart = default;
                // Meshes, spheres and cylinders are checked in that order, and a later match
                // overwrites an earlier code.
                if (GetDataFromGameObject(ref meshPart, gameObject)) {
                    code = meshPart.code;
                }
                SpherePart spherePart = default;
                if (GetDataFromGameObject(ref spherePart, gameObject)) {
                    code = spherePart.code;
                }
                CylinderPart cylinderPart = default;
                if (GetDataFromGameObject(ref cylinderPart, gameObject)) {
                    code = cylinderPart.code;
                }

                // Success means only that code is non-empty. When no shape matches, code keeps its
                // incoming value, so callers should pass string.Empty and must not pass null.
                if (!code.Equals(string.Empty)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// ビルボードをカメラの向きに合わせて回転させる
        /// </summary>
        public void UpdateBillboardPositions() {
            // This does nothing until the merge has created the billboards.
            if (billboards == null) return;
            
            // Reads Camera.main, so a camera tagged MainCamera must exist.
            var eyePos = Camera.main.transform.position;
            for(var i = 0; i < billboards.Count; ++i) {
                var go = billboards.items[i].gameObject;
                if(go == null) continue;
                // The eye height is set to each billboard's own height, so LookAt turns the
                // billboard only around the vertical axis and keeps it upright.
                eyePos.y = go.transform.position.y;
                go.transform.LookAt(eyePos);
            }
        }

        /// <summary>
        /// ライトの点灯/消灯を切り替える
        /// </summary>
        public void LightOnOff(bool value, bool async = false) {
            // The asynchronous path is used only when turning the lights on. Turning them off is
            // always immediate.
            if (value && async)
                scene?.light.LightingOnAsync();
            else
                scene?.light.LightingSwitch(value);
            
            // With no scene nothing is switched, so the flag stays false whatever value was
            // requested.
            IsLightOn = scene == null ? false : value;
        }
        /// <summary>
        /// 断面モードの状態を設定します
        /// </summary>
        /// <param name="mode"></param>
        public void SetDanmen(ShaderDanmenMode mode, float pos) {
            // The mode is passed as its integer value, both to the parts and to the billboard
            // shader properties.
            var modeI = Convert.ToInt32(mode);
            // This assumes the merge has run; parts and billboardMaterialDic are read without a
            // null check.
            foreach (var part in parts.items) {
                part.SetDanmen(modeI, pos);
            }
            // ビルボード
            foreach (var mat in from i in billboardMaterialDic select i.Value) {
                // Billboard materials are set directly because billboards are not parts.
                mat.SetInt("_DanmenMode", modeI);
                mat.SetFloat("_DanmenPos", pos);
            }
            // Sun shadows are disabled in any cross-section mode and restored to soft shadows when
            // the mode is None (no cut).
            if (mode != ShaderDanmenMode.None) {
                // 影なし
                RenderSettings.sun.shadows = LightShadows.None;
            }
            else {
                // 陰を描画する
                RenderSettings.sun.shadows = LightShadows.Soft; // 影あり
            }
        }

        /// <summary>
        /// 背面を黒くするかを設定する
        /// </summary>
        public void SetBlackOnBackside(bool val) {
            // Each part applies the setting itself; billboards are not affected.
            foreach (var part in parts.items) {
                part.SetBlackOnBackside(val);
            }
        }

        /// <summary>
        /// 指定された部材のUVを変更する
        /// </summary>
        /// <param name="code">MeshのCode</param>
        /// <param name="uv">UV</param>
        public void SetUVs(string code, Vector2[] uv)
        {
            try
            {
                // An empty dictionary skips silently; a code missing from a filled dictionary is
                // logged by the catch.
                if (codeGameObjectDic.Count() > 0)
                {
                    // The UV array replaces the mesh's UVs, so its length must match the mesh's
                    // vertex count.
                    codeGameObjectDic[code].GetComponent<MeshFilter>().mesh.uv = uv;
                }
            }
            catch (KeyNotFoundException)
            {
                DebugWindow.Logging.Debug("There is no data to change uv of the mesh : " + code);
            }
        }
        /// <summary>
        /// テレポート用エリアを設定する
        /// </summary>
        public void CreateTeleportArea() {
            DebugWindow.Logging.Debug("SceneData#CreateTeleportArea is called");
            // Each part builds its own area, in container order. Progress is logged for every
            // part.
            for (var idxPart = 0; idxPart < parts.Count; ++idxPart) {
                DebugWindow.Logging.Debug("Part#CreateTeleportArea is called : " + parts.items[idxPart].name);
                parts.items[idxPart].CreateTeleportArea();
            }
        }

        /// <summary>
        /// The key for a shared part material: two parts get the same material clone only when all
        /// three fields are equal.
        /// </summary>
        public struct PartMaterialDicKey : IComparable<PartMaterialDicKey>, IEquatable<PartMaterialDicKey> {
            public int base_material;
            public string texture_url;
            public BuzaiType buzai_type;
            public override string ToString() {
                // The text shows only the material and texture, so two keys that differ only in
                // type print the same way.
                return $"{base_material},{texture_url}";
            }

            /// <summary>
            /// マテリアルテーブルのキー
            /// </summary>
            /// <param name="base_material">マテリアルのID</param>
            /// <param name="texture_url">テクスチャファイル名</param>
            /// <param name="buzai_type">部材タイプ</param>
            public PartMaterialDicKey(int base_material, string texture_url, BuzaiType buzai_type) {
                this.base_material = base_material;
                this.texture_url = texture_url;
                this.buzai_type = buzai_type;
            }
            /// <summary>
            /// Ordering is by base material, then texture URL, then part type. The first field that
            /// differs decides the result.
            /// </summary>
            public int CompareTo(PartMaterialDicKey other) {
                var rtn = base_material.CompareTo(other.base_material);
                if (rtn != 0) {
                    return rtn;
                }
                // Assumes both URLs are non-null; a null URL on this side throws here.
                rtn = texture_url.CompareTo(other.texture_url);
                if (rtn != 0) {
                    return rtn;
                }
                rtn = buzai_type.CompareTo(other.buzai_type);
                if (rtn != 0) {
                    return rtn;
                }
                return 0;
            }
            /// <summary>
            /// Dictionary and Distinct use this through IEquatable, so no boxing override is needed
            /// for these lookups.
            /// </summary>
            public bool Equals(PartMaterialDicKey other) {
                return base_material == other.base_material
                    && texture_url == other.texture_url
                    && buzai_type == other.buzai_type;
            }
            public override int GetHashCode() {
                // The three hashes are combined with XOR. Equal keys always produce equal hashes,
                // which is all the dictionary needs.
                return base_material.GetHashCode() ^ texture_url.GetHashCode() ^ buzai_type.GetHashCode();
            }
        }
        /// <summary>
        /// The key for a shared billboard material: billboards with the same texture URL share one
        /// material clone.
        /// </summary>
        public struct BillboardMaterialDicKey : IComparable<BillboardMaterialDicKey>, IEquatable<BillboardMaterialDicKey> {
            public string texture_url;
            public override string ToString() {
                return $"{texture_url}";
            }

            /// <summary>
            /// マテリアルテーブルのキー
            /// </summary>
            /// <param name="texture_url">テクスチャファイル名</param>
            public BillboardMaterialDicKey(string texture_url) {
                this.texture_url = texture_url;
            }
            /// <summary>
            /// Ordering is by texture URL alone; a null URL on this side throws.
            /// </summary>
            public int CompareTo(BillboardMaterialDicKey other) {
                var rtn = texture_url.CompareTo(other.texture_url);
                if (rtn != 0) {
                    return rtn;
                }
                return 0;
            }
            public bool Equals(BillboardMaterialDicKey other) {
                return texture_url == other.texture_url;
            }
            /// <summary>
            /// Matches Equals by using only the URL's hash.
            /// </summary>
            public override int GetHashCode() {
                return texture_url.GetHashCode();
            }
        }
        /// <summary>
        /// The four shared vertex containers that every MeshPart's ranges point into;
        /// MergeComponentData sizes them and CreateMeshPart fills them in mesh order.
        /// </summary>
        public struct MeshPartArray {
            public ArrayContainer<Vector3> positions;
            public ArrayContainer<Vector2> uvs;
            public ArrayContainer<int> indices;
            public ArrayContainer<Vector3> normals;
        }
    }
}
