/*
 * Loads a base-material table once, from a JSON text resource parsed in the static initializer,
 * and looks entries up by numeric ID. A lookup counts only when exactly one entry has the ID. On a
 * failed lookup, or when the named material resource does not load, FindBaseMaterial returns the
 * table's default material; FindBaseMaterialDescription returns "Not Found" on a failed lookup.
 */
using System;
using System.Linq;
using UnityEngine;
using System.IO;

namespace Assets.Scripts.Core.BaseMaterial
{
    /// <summary>
    /// 基本色マネージャー
    /// </summary>
    public class MaterialTable
    {
        private static readonly string  path = "Base Materials/material";
        public  static readonly JsonMaterial json = LoadJsonMaterial();

        /// <summary>
        /// 基本色情報テーブルを取得
        /// </summary>
        private static JsonMaterial LoadJsonMaterial(){
            var text = Resources.Load<TextAsset>(path).text;

            using (var stream = new StringReader(text))
            {
                return JsonUtility.FromJson<JsonMaterial>(stream.ReadToEnd());
            }
        }

        /// <summary>
        /// この画面での基本塗装PrefabのMaterialを探す。
        /// </summary>
        /// <param name="id">5桁固有のID。</param>
        /// <returns>生成したMaterialを返す。</returns>
        public static Material FindBaseMaterial(int id)
        {
            var res 
              = from property in json.materials
                where property.id == id
                select property;

            // The query result is never null; zero or duplicate matches both take the not-found
            // path, and Count and ElementAt each run the query again.
            if(res == null || res.Count() != 1){
                DebugWindow.Logging.Error("There is no Base Material related to id : " + id);
                return CreateDefaultMaterial();
            }

            var material_name = res.ElementAt(0).material_name;
            // Materials are loaded from Resources at the root, a slash and the entry's material
            // name; the default material uses the same root.
            var mat = Resources.Load(json.root + "/" + material_name) as Material;
            if(!mat){
                return CreateDefaultMaterial();
            }
            return mat;
        }

        public static string FindBaseMaterialDescription(int id){
            var res 
              = from property in json.materials
                where property.id == id
                select property;

            if(res == null || res.Count() != 1){
                DebugWindow.Logging.Error("There is no Base Material related to id : " + id);
                return "Not Found";
            }
            return res.ElementAt(0).description;
        }

        /// <summary>
        /// デフォルトの基本色マテリアルを生成
        /// </summary>
        private static Material CreateDefaultMaterial(){
            return Resources.Load(json.root + "/" + json.default_material_name) as Material;
        }
    }
}
