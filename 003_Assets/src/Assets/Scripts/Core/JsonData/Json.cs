/*
 * Serializable classes whose public fields map JSON keys for scenes, lights, components and their
 * mesh, sphere and cylinder parts, color coordinates, plan and floor data, region, preference and
 * treasure-hunt data. Raw float arrays are turned into vectors by Convert or Normalize and kept in
 * NonSerialized fields; mesh, sphere and cylinder parts drop the raw array once converted, while
 * lights and UV info keep it and convert only once. Release methods walk down the tree clearing
 * names and lists. JsonManager holds the data file names, and plan data is upgraded from older
 * data versions by UpdateData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.Core.JsonData
{

[Serializable]
public class JsonScene
{
    public string           name;
    public List<JsonComponent>  component;
    public JsonLight       light;
    public List<JsonBillboard>  billboard;

    public void AddComponent(JsonComponent component){
        // Creates the list lazily so components can be added to a scene whose JSON had no
        // component array.
        if (this.component == null) this.component = new List<JsonComponent>();
        this.component.Add(component);
    }

    public void Release(){
        name = null;
        // Expects both component and billboard lists present, since these loops run before the
        // null-aware clears; each child releases its own data first.
        foreach (var key in component) key.Release();
        foreach (var key in billboard) key.Release();
        component?.Clear();
        component = null;
        billboard?.Clear();
        billboard = null;
    }
}

/// <summary>
/// Color coordinate definition: each coordinate names a target and a side and lists member colors,
/// each with a base material ID and per-code UV data.
/// </summary>
[Serializable]
public class JsonCoordinates {
    public int                      version;
    public List<JsonCoordinate>     coordinates;

    [Serializable]
    public class JsonCoordinate {
        public List<JsonBuzaiColor> buzai_color_table;
        public string               name;       // "GLASS_WALL"
        public string               side;       // "outside" | "inside"
    }

    [Serializable]
    public class JsonBuzaiColor {
        public int      base_material;
        public string   name;               // 部材色名称
        public string   texture_url;        // null可
        public List<JsonUVInfo> target_codes;
    }

    [Serializable]
    public class JsonUVInfo {
        public string           code;
        public float[]          uvs;
        [NonSerialized]
        public List<Vector2>    vuvs;

        public void Normalize(){
            // Converts uvs only on the first call; later calls keep the existing vuvs even if uvs
            // has changed since.
            vuvs = vuvs ?? uvs.ArrayToVector2(); 
        }
    }
}

[Serializable]
public class JsonLight
{
    public List<JsonPointLight> point_light;
    public List<JsonSpotLight>  spot_light;
}

[Serializable]
public class JsonPointLight
{
    public string       name;
    public string       article_name;
    public float        intensity;
    public string       color;
    public bool         shadow_mode;    // true=輪郭線あり
    public float[]      position;
    [NonSerialized]
    public List<Vector3>    vposition;  // float[3] => Vector3

    public JsonPointLight Convert(){
        // Converts only when vposition is still null and returns itself so the call can be
        // chained.
        vposition = vposition ?? position.ArrayToVector3();
        return this;
    }
}

[Serializable]
public class JsonSpotLight
{
    public string       name;
    public string       article_name;
    public float        intensity;
    public string       color;
    public bool         shadow_mode;    // true=輪郭線あり
    public float        spot_angle;     // スポット角
    public float[]      position;
    public float[]      to;
    [NonSerialized]
    public List<Vector3>    vposition;  // float[3] => Vector3
    [NonSerialized]
    public List<Vector3>    vto;        // float[3] => Vector3

    public JsonSpotLight Convert(){
        vposition   = vposition ?? position.ArrayToVector3();
        vto         = vto       ?? to.ArrayToVector3();
        return this;
    }
}

[Serializable]
public class JsonComponent
{
    public string           name;
    public List<JsonPart>   parts;

    public void Release(){
        name = null;
        foreach (var key in parts) key.Release();
        parts?.Clear();
        parts = null;
    }
}

[Serializable]
public class JsonPart
{
    public string           name;
    public string           texture_url;    // 未使用予定
    public int              base_material;  // 標準素材ID
    public List<JsonMeshPart>       mesh_part;
    public List<JsonSpherePart>     sphere_part;
    public List<JsonCylinderPart>   cylinder_part;

    public void Release(){
        name = null; 
        texture_url = null; 
        foreach (var key in mesh_part) key.Release();
        foreach (var key in sphere_part) key.Release();
        foreach (var key in cylinder_part) key.Release();
        mesh_part?.Clear();
        sphere_part?.Clear();
        cylinder_part?.Clear();
        mesh_part = null;
        sphere_part = null;
        cylinder_part = null;
    }
}

[Serializable]
public class JsonMeshPart
{
    public string       name;
    public string       code;
    public int          buzai_type;     // 部材色ID（旧）
    public float[]      positions;
    public float[]      uvs;
    public int[]        indices;
    public float[]      normals;
    [NonSerialized]
    public List<Vector3>    vpositions;
    [NonSerialized]
    public List<Vector2>    vuvs;
    [NonSerialized]
    public List<Vector3>    vnormals;

    /// <summary>
    /// Each raw array is converted and then set to null, so a second Convert leaves the built lists
    /// untouched; indices are kept as they are.
    /// </summary>
    public JsonMeshPart Convert(){
        if (positions != null) 
        {
            vpositions = positions.ArrayToVector3();
            positions = null;
        }
        if (uvs != null) 
        {
            vuvs = uvs.ArrayToVector2(); 
            uvs = null;
        }
        if (normals != null)
        {
          vnormals = normals.ArrayToVector3(); 
          normals = null;
        }
        return this; 
    }

    public void Release(){
        name = null;
        positions = null;
        uvs = null;
        indices = null;
        normals = null;
        vpositions?.Clear();
        vuvs?.Clear();
        vnormals?.Clear();
        vpositions = null;
        vuvs = null;
        vnormals = null;
    }
}

[Serializable]
public class JsonSpherePart
{
    public string       name;
    public string       code;
    public int          buzai_type;     // 部材色ID（旧）
    public float[]      center;
    public float        radius;
    [NonSerialized]
    public Vector3      vcenter = new Vector3(0.0f, 0.0f, 0.0f);

    public JsonSpherePart Convert(){
        if (center != null) 
        {
            // Only the first vector of the converted list becomes the center; without a center
            // array vcenter stays at the origin.
            vcenter = center.ArrayToVector3()[0];
            center = null;
        }
        return this; 
    }

    public void Release() { name = null; center = null; }
}

[Serializable]
public class JsonCylinderPart
{
    public string       name;
    public string       code;
    public int          buzai_type;     // 部材色ID（旧）
    public float[]      top;
    public float[]      bottom;
    public float        radius;
    [NonSerialized]
    public Vector3      vtop = new Vector3(0.0f, 0.0f, 0.0f);
    [NonSerialized]
    public Vector3      vbottom = new Vector3(0.0f, 0.0f, 0.0f);

    /// <summary>
    /// top and bottom convert independently, so a missing one stays at the origin while the other
    /// is still converted.
    /// </summary>
    public JsonCylinderPart Convert(){
        if (top != null) 
        {
            vtop = top.ArrayToVector3()[0];
            top = null;
        }
        if (bottom != null) 
        {
            vbottom = bottom.ArrayToVector3()[0];
            bottom = null;
        }
        return this; 
    }

    public void Release() { name = null; top = null; bottom = null; }
}

/// <summary>
/// File names of the JSON data sources, with no directory part.
/// </summary>
public static class JsonManager
{
    public static readonly string InAppResourceFileName        = "app.json";
    public static readonly string InResourceFileName           = "model.json";
    public static readonly string InComponentFileName          = "components.json";
    public static readonly string InViewResourceFileName       = "camera.json";
    public static readonly string InPlanResourceFileName       = "plan.json";
    public static readonly string InRegionResourceFileName     = "region.json";

    // コーディネート定義
    public static readonly string InCoordinateFileName	        = "coordinate.json";
    // 色変え定義
    public static readonly string	InColorChangeFileName 	    =	"colorchange.json";
    // アクションモード定義
    public static readonly	string	InActionFileName 	        =	"tateguaction.json";
    // プリファレンス定義
    public static readonly	string	InPreferencFileName         = "preference.json";
    // 謎解き定義
    public static readonly string InTreasureHuntFileName = "treasure_hunt.json";
}

[Serializable]
public class JsonPlanData
{
    public JsonPlanDetailData plan;

    /// <summary>
    /// Returns itself after upgrading so the call can be chained after parsing.
    /// </summary>
    public JsonPlanData UpdateData(Version dataVer){
        plan.UpdateData(dataVer);
        return this;
    }
}

[Serializable]
public class JsonPlanDetailData
{
    public List<JsonFloorData>  floors;
    public string               owner_name;
    public string               owner_name_suffix;

    /// <summary>
    /// Floors are upgraded first, then plan-level fields.
    /// </summary>
    public JsonPlanDetailData UpdateData(Version dataVer){
        // val1.3.1 パラメータ追加
        foreach (var floor in floors) floor.UpdateData(dataVer);

        //=== 2019.11.23 strings¥画面一覧マトリクス表ver1.4.xlsx ===
        // val1.2.1：様邸のtypo修正
        if (dataVer < new Version(1, 2, 1)) {
            // Data older than 1.2.1, for example 1.2.0, gets this suffix overwritten; 1.2.1 and
            // newer keep the stored value.
            owner_name_suffix = "様邸";
        }

        return this;
    }
}

[Serializable]
public class JsonFloorData
{
    public int      floor;
    public float[]  coords;
    public int[]    num_of_coords;
    // val1.3.1 パラメータ追加
    public float    floor_height;
    public float    floor_base;         //== 2019.11.23 strings¥画面一覧マトリクス表ver1.4.xlsx ==
    public bool     is_koyaura;         //== 2019.11.23 strings¥画面一覧マトリクス表ver1.4.xlsx ==

    /// <summary>
    /// Returns the floor unchanged; there is no upgrade step for floor fields.
    /// </summary>
    public JsonFloorData UpdateData(Version dataVer){
        return this;
    }
}

[Serializable]
public class JsonRegion
{
    public string   region;         // 地域区分
    public string   date;           // 作成日
    public float    latitude;       // 緯度
    public float    longitude;      // 経度
    public float    north;          // 北方向
}

//
// プリファレンス
//
[Serializable]
public class JsonPreference{
	//
	// オートフィールドのオン・オフ
	//
	public	bool		auto_field = true;				// オートフィールドのオン・オフ
}

[System.Serializable]
public sealed class JsonTreasureHuntData{
    /// <summary>
    /// Debug text such as {floors[2], limit_time_minutes=10, IsValid=True, TreasureCount=3}; the
    /// doubled braces in the interpolated strings are literal braces.
    /// </summary>
    public override string ToString()
      => $"{{{FloorsString}, limit_time_minutes={limit_time_minutes}, IsValid={IsValid()}, TreasureCount={GetTreasureCount()}}}";
    string FloorsString
      => floors == null ? $"floors={{null}}" : $"floors[{floors.Length}]";

    [System.Serializable]
    public sealed class Floor{
        public override string ToString()
          => $"{{floor_id={floor_id}, {TreasuresString}}}";
        string TreasuresString
          => treasures == null ? $"treasures={{null}}" : $"treasures[{treasures.Length}]";

        [System.Serializable]
        public sealed class Treasure{
            /// <summary>
            /// pos is joined without a null check, so this needs pos set.
            /// </summary>
            public override string ToString()
              => $"{{pos={{{string.Join(",", pos.Select(i => i.ToString()))}}}, height={height}, message={message}}}";

            /// <summary>
            /// A treasure is valid only with exactly two coordinates, X and Z.
            /// </summary>
            public bool IsValid()
              => pos?.Length == 2;

            /// <summary>
            /// Maps the stored pair to Unity's X and Z axes and puts height plus baseHeight on Y:
            /// pos (1.5, -2) with height 0.8 and baseHeight 3 gives (1.5, 3.8, -2).
            /// </summary>
            public Vector3 GetPosOnUnity(float baseHeight = 0f)
              => new Vector3((float)pos[0], (float)(this.height+baseHeight), (float)pos[1]);

            public double[] pos;        // 謎解きPOS位置（XZ）
            public double height;       // 謎解きPOS高さ（m）
            // 2024/11/20 サンプル画面デザイン仕様書.pdf 4-3 2)内容→i)	ポップアップに表示するメッセージ文;
            public string message;      // 発見時メッセージ文
        }

        /// <summary>
        /// A floor with no treasure array counts as valid, and any treasure with a bad pos makes it
        /// invalid; the count includes only valid treasures and is 0 for a null array.
        /// </summary>
        public bool IsValid()
          => treasures?.All(t => t.IsValid()) ?? true;
        public int GetTreasureCount()
          => treasures?.Count(t => t.IsValid()) ?? 0;

        public int          floor_id;   // フロアID
        public Treasure[]   treasures;  // 謎解きPOS
    }

    public bool IsValid()
      => floors?.All(f => f.IsValid()) ?? true;
    public int GetTreasureCount()
      => floors?.Sum(f => f.GetTreasureCount()) ?? 0;

    /// <summary>
    /// Null floors count as valid with zero treasures, so readiness needs every floor valid and at
    /// least one treasure: two floors with 2 and 0 valid treasures are ready, while one treasure
    /// whose pos has three values makes the whole data not ready.
    /// </summary>
    public bool IsReady()
      => IsValid() && GetTreasureCount()>0;

    public Floor[]  floors;                 // フロア情報
    public int      limit_time_minutes;     // 制限時間（分）
}

} 
