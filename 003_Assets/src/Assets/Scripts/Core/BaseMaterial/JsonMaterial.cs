/*
 * Serializable shapes of the base material table: a root and a default material name, then entries
 * that each give an id, a material name and a description.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Core.BaseMaterial
{
    /// <summary>
    /// 基本色情報テーブル（Resources "Base Materials/material"）
    /// </summary>
    [Serializable]
    public class JsonMaterial
    {
        public string root;
        public string default_material_name;
        public List<JsonMaterialProperty> materials;
    }

    [Serializable]
    public class JsonMaterialProperty
    {
        public int id;              // 5桁固有のID
        public string material_name;
        public string description;
    }
}
