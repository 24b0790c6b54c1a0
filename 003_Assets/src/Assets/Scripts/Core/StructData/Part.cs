/*
 * Builds and drives the Unity objects for one part made of mesh, sphere and cylinder sub-parts,
 * each held as a slice of a shared array. CreateGameObject clones the part prefab under a parent,
 * has every sub-part create its own children, registers the first sub-part action code found, and
 * applies the material looked up in SceneData. Most later calls (material swaps, section and
 * backside shader values, UV resets, visibility, teleport areas) either walk the MeshRenderers
 * under gameObject or loop over the three slices and forward to each sub-part, so they need
 * CreateGameObject to have run first.
 */
using Assets.Scripts.Core.Utils;
using Assets.Scripts.TateguSimulation;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Core.StructData
{
    /// <summary>
    /// A struct: methods that assign gameObject, teleportArea or myActionProperty change only the
    /// value they are called on, so callers must invoke them on the stored element rather than on a
    /// copy.
    /// </summary>
    public struct Part
    {
        /// <summary>
        /// Loaded once when the type is first used; every CreateGameObject clones this same prefab.
        /// </summary>
        private static readonly GameObject prefab = Resources.Load<GameObject>("Prefabs/Part");
        public static readonly int BaseMaterialNone = 0;

        public GameObject gameObject;
        public GameObject teleportArea;

        public string name;
        public string texture_url;
        public int base_material;
        /// <summary>
        /// Each segment is a window (Offset, Count) into an array that may be shared with other
        /// parts; the loops below index the underlying Array directly from Offset to
        /// Offset+Count-1.
        /// </summary>
        public ArraySegment<MeshPart> mesh_part;
        public ArraySegment<SpherePart> sphere_part;
        public ArraySegment<CylinderPart> cylinder_part;
        public ActionProperty myActionProperty;
        
        public override string ToString()
        {
            return $"{name}({gameObject?.GetInstanceID()})";
        }
        // Partの中にあるパーツで1個でも図面レイヤーが設定されていたらそのレイヤーを返却する
        public BuzaiType BuzaiType
        {
            get
            {

                // Yields the buzai_type of the first mesh sub-part, else of the first sphere, else
                // of the first cylinder; when all three segments are empty, FirstOrDefault gives
                // the enum's default value.
                return
                    mesh_part.Select(i => i.buzai_type)
                    .Concat(sphere_part.Select(i => i.buzai_type))
                    .Concat(cylinder_part.Select(i => i.buzai_type))
                    .FirstOrDefault()
                    ;
            }
        }

        /// <summary>
        /// Destroys whichever objects exist and clears the fields, so a second call does nothing.
        /// </summary>
        public void ReleaseObject()
        {
            if (gameObject != null)
            {
                UnityEngine.Object.Destroy(gameObject);
                gameObject = null;
            }
            if (teleportArea != null)
            {
                UnityEngine.Object.Destroy(teleportArea);
                teleportArea = null;
            }
        }

        public void CreateGameObject(SceneData sceneData, GameObject parentObject)
        {
            gameObject = GameObject.Instantiate(prefab);
            gameObject.name = name;
            // Parenting matters beyond layout: OnTapped looks up the ActionHandler on this parent.
            gameObject.transform.parent = parentObject.transform;

            // Takes the first non-null code in mesh, sphere, cylinder order; e.g. mesh codes null
            // and "A" plus a sphere code "B" give "A".
            string myActionStr = null;

            for (var i = mesh_part.Offset; i < (mesh_part.Offset + mesh_part.Count); i++)
            {
                mesh_part.Array[i].CreateGameObject(sceneData, gameObject, texture_url);
                if (myActionStr == null)
                    myActionStr = mesh_part.Array[i].code;
            }
            for (var i = sphere_part.Offset; i < (sphere_part.Offset + sphere_part.Count); i++)
            {
                sphere_part.Array[i].CreateGameObject(sceneData, gameObject);
                if (myActionStr == null)
                    myActionStr = sphere_part.Array[i].code;
            }
            for (var i = cylinder_part.Offset; i < (cylinder_part.Offset + cylinder_part.Count); i++)
            {
                cylinder_part.Array[i].CreateGameObject(sceneData, gameObject);
                if (myActionStr == null)
                    myActionStr = cylinder_part.Array[i].code;
            }
            // ActionProperty is expected on the prefab itself; an action is registered only when
            // some sub-part supplied a code.
            myActionProperty = gameObject.GetComponent<ActionProperty>();

            if (myActionStr != null)
            {
                myActionProperty.AddAction(myActionStr);
            }

            // Runs after the sub-parts are built because ChangeMaterial reaches only MeshRenderers
            // that already exist under gameObject.
            ResetMaterial(sceneData);

            gameObject.SetActive(true);
        }

        // gameObjectで定義されているboundingBoxを拡大します
        public void ExpandBoundingBox(ref RangeFloat3 box)
        {
            // Only mesh sub-parts widen the box; spheres and cylinders are not included.
            for (var i = mesh_part.Offset; i < (mesh_part.Offset + mesh_part.Count); i++)
            {
                mesh_part.Array[i].ExpandBoundingBox(ref box);
            }
        }

        public void ResetMaterial(SceneData sceneData)
        {
            // The key combines base material, texture URL and the derived BuzaiType; the
            // Dictionary indexer throws KeyNotFoundException if SceneData has no entry for that
            // combination.
            ChangeMaterial(sceneData.partMaterialDic[new SceneData.PartMaterialDicKey(base_material, texture_url, BuzaiType)]);
        }

        // gameObject以下のすべてのMeshRendererにmaterialを設定する
        public void ChangeMaterial(Material material)
        {
            // Passing false skips renderers on inactive objects, so hidden children keep their
            // current material.
            var roots = gameObject.GetComponentsInChildren<MeshRenderer>(false);
            foreach (var root in roots)
            {
                root.material = material;
            }
        }

        public void SetDanmen(int val_mode, float pos)
        {
            var roots = gameObject.GetComponentsInChildren<MeshRenderer>(false);
            foreach (var root in roots)
            {
                // Renderer.material gives each renderer its own material instance, so these
                // section values are set per renderer rather than on a shared asset.
                root.material.SetInt("_DanmenMode", val_mode);
                root.material.SetFloat("_DanmenPos", pos);
            }
        }

        public void SetBlackOnBackside(bool val)
        {
            // 図面範囲に含まれないレイヤーはスキップ
            if (!DanmenModeManager.NeedBlackOnBackside(BuzaiType)) return;

            var roots = gameObject.GetComponentsInChildren<MeshRenderer>(false);
            foreach (var root in roots)
            {
                // The shader flag is an int, so the bool is written as 1 or 0.
                root.material.SetInt("_BlackOnBackside", val ? 1 : 0);
            }
        }

        /// <summary>
        /// Forwarded to every sub-part; RestoreMaterial walks the same three slices to undo it.
        /// </summary>
        public void ReserveMaterial()
        {
            for (var i = mesh_part.Offset; i < (mesh_part.Offset + mesh_part.Count); i++)
            {
                mesh_part.Array[i].ReserveMaterial();
            }
            for (var i = sphere_part.Offset; i < (sphere_part.Offset + sphere_part.Count); i++)
            {
                sphere_part.Array[i].ReserveMaterial();
            }
            for (var i = cylinder_part.Offset; i < (cylinder_part.Offset + cylinder_part.Count); i++)
            {
                cylinder_part.Array[i].ReserveMaterial();
            }
        }

        public void RestoreMaterial()
        {
            for (var i = mesh_part.Offset; i < (mesh_part.Offset + mesh_part.Count); i++)
            {
                mesh_part.Array[i].RestoreMaterial();
            }
            for (var i = sphere_part.Offset; i < (sphere_part.Offset + sphere_part.Count); i++)
            {
                sphere_part.Array[i].RestoreMaterial();
            }
            for (var i = cylinder_part.Offset; i < (cylinder_part.Offset + cylinder_part.Count); i++)
            {
                cylinder_part.Array[i].RestoreMaterial();
            }
        }

        public void ResetUVs()
        {
            // Only mesh sub-parts have their UVs reset.
            for (var i = mesh_part.Offset; i < (mesh_part.Offset + mesh_part.Count); i++)
            {
                mesh_part.Array[i].ResetUVs();
            }
        }
        
        /// <summary>
        /// 指定された文字列リストに含まれるパーツのUVを元に戻す処理
        /// </summary>
        public bool ResetUVs(List<string> codes)
        {
            // Becomes true if at least one mesh sub-part's code is in codes; the list is scanned
            // linearly for each sub-part.
            bool flg = false;
            for (var i = mesh_part.Offset; i < (mesh_part.Offset + mesh_part.Count); i++)
            {
                if (codes.Contains(mesh_part.Array[i].code))
                {
                    mesh_part.Array[i].ResetUVs();
                    flg = true;
                }
            }

            return flg;
        }

        public void CreateTeleportArea()
        {
            // Each sub-part whose type or name marks it as walkable gets its own teleport area;
            // the three loops differ only in the slice they walk.
            for (var i = mesh_part.Offset; i < (mesh_part.Offset + mesh_part.Count); i++)
            {
                var part = mesh_part.Array[i];

                if (IsTeleportArea(part.name, part.buzai_type))
                    part.CreateTeleportArea();
            }
            for (var i = sphere_part.Offset; i < (sphere_part.Offset + sphere_part.Count); i++)
            {
                var part = sphere_part.Array[i];

                if (IsTeleportArea(part.name, part.buzai_type))
                    part.CreateTeleportArea();
            }
            for (var i = cylinder_part.Offset; i < (cylinder_part.Offset + cylinder_part.Count); i++)
            {
                var part = cylinder_part.Array[i];

                if (IsTeleportArea(part.name, part.buzai_type))
                    part.CreateTeleportArea();
            }
        }

        private bool IsTeleportArea(string name, BuzaiType type)
        {
            // Exterior, floor and stair types always qualify; otherwise a substring match on the
            // sub-part name against half-width katakana or kanji words decides.
            if (type == BuzaiType.外構 || type == BuzaiType.床 || type == BuzaiType.階段)
                return true;
            if (name.Contains("ｳｯﾄﾞﾃﾞｯｷ") || name.Contains("ﾎﾟｰﾁ") || name.Contains("ﾃﾗｽ") || name.Contains("ｽﾗﾌﾞ") || name.Contains("芝"))
                return true;

            return false;
        }

        public ActionProperty GetActionProperty()
        {
            return myActionProperty;
        }

        public void OnTapped()
        {
            // A null action list is only logged and nothing is forwarded.
            var action = myActionProperty.GetActionList();

            if (action == null)
            {
                DebugWindow.Logging.Debug("Action List is null");
            }

            if (action != null)
            {
                // Relies on the parent passed to CreateGameObject carrying an ActionHandler.
                gameObject.transform.parent.GetComponent<ActionHandler>().OnTapped(action);
            }
        }

        public void Show(bool mode)
        {
            for (var i = mesh_part.Offset; i < (mesh_part.Offset + mesh_part.Count); i++)
            {
                mesh_part.Array[i].Show(mode);
            }
            for (var i = sphere_part.Offset; i < (sphere_part.Offset + sphere_part.Count); i++)
            {
                sphere_part.Array[i].Show(mode);
            }
            for (var i = cylinder_part.Offset; i < (cylinder_part.Offset + cylinder_part.Count); i++)
            {
                cylinder_part.Array[i].Show(mode);
            }
        }
    }
}
