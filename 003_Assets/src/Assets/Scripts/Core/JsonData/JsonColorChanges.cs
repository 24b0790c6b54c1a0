using System;
using System.Collections.Generic;
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.Core.JsonData
{
    /// <summary>
    /// 色変えを定義する JSON データのクラス。
    /// </summary>
    [Serializable]
    public class JsonColorChanges
    {
        /// <summary> 色変えの定義のリスト。 </summary>
        public List<JsonColorChange> colorchanges;

        /// <summary>
        /// 色変え 1 種類の大項目定義のクラス。
        /// </summary>
        [Serializable]
        public class JsonColorChange
        {
            /// <summary> 色変え 1 種類の名前。 </summary>
            public string name;

            /// <summary> カメラポジションを初期値も含め変更しない。 </summary>
            public bool keep_view_point;

            /// <summary> カメラポジション。 </summary>
            public JsonViewPoint view_point;

            /// <summary> 色の選択肢。 </summary>
            public List<JsonColorInfo> colors;

            /// <summary>
            /// 色変えの適用対象名のリスト。
            /// </summary>
            /// <remarks>
            /// 例：外壁色変えならば外壁、窓枠色変えならば窓
            /// </remarks>
            public List<string> targets;
        }

        /// <summary>
        /// カメラポジションを定義する JsonCamera クラスの代わりの軽量版のクラス。
        /// </summary>
        [Serializable]
        public class JsonViewPoint
        {
            /// <summary> [Vector3] カメラの視点位置を表す配列。 </summary>
            public float[] position;

            /// <summary> [Vector3] カメラの注視点を表す配列。 </summary>
            public float[] to;

            /// <summary> [Vector3] カメラの上ベクトルを表す配列。 </summary>
            public float[] up;

            /// <summary> カメラポジション生成前にカメラ振れ止めにより元位置へ自動で戻る機能。 </summary>
            public bool aori;

            /// <summary> カメラポジションの視野角。 </summary>
            public float viewing_angle;

            #region
            /// <summary> カメラの視点位置。JSON の position の実体。 </summary>
            [NonSerialized]
            public Vector3? vposition;

            /// <summary> カメラの注視点。JSON の to の実体。 </summary>
            [NonSerialized]
            public Vector3? vto;

            /// <summary> カメラの上ベクトル。JSON の up の実体。 </summary>
            [NonSerialized]
            public Vector3? vup;
            #endregion

            // 視野角に設定できる最小値
            private static readonly float VIEWING_ANGLE_MIN = 20;

            // 視野角に設定できる最大値
            private static readonly float VIEWING_ANGLE_MAX = 160;

            // 視野角の初期値
            private static readonly float VIEWING_ANGLE_DEFAULT = 60;

            /// <summary>
            /// JSON データ上の position, to, up の型を Vector3 型に正規化する。
            /// </summary>
            public JsonViewPoint Normalize()
            {
                // Same rules as JsonCamera: first vector only, existing values kept. viewing_angle
                // defaults to 0 here when omitted, so Normalize turns it into 60.
                this.vposition = this.vposition ?? TypeConverter.ArrayToVector3(position)[0];
                this.vto = this.vto ?? TypeConverter.ArrayToVector3(to)[0];
                this.vup = this.vup ?? TypeConverter.ArrayToVector3(up)[0];

                if (this.viewing_angle < VIEWING_ANGLE_MIN || VIEWING_ANGLE_MAX < this.viewing_angle)
                {
                    this.viewing_angle = VIEWING_ANGLE_DEFAULT;
                }

                return this;
            }
        }

        [Serializable]
        public class JsonColorInfo
        {
            /// <summary> 色変えメーカー名。 </summary>
            public string maker;

            /// <summary> 色変えの色名。 </summary>
            public string name;

            /// <summary> 色変えの色のテクスチャ URL。 </summary>
            public string texture_url;

            /// <summary> ベースマテリアル。 </summary>
            public int base_material;

            /// <summary> 色変え対象情報。 </summary>
            public List<JsonUVInfo> target_codes;

            /// <summary>
            /// A null maker or name yields an empty part, leaving a stray space.
            /// </summary>
            public string label => this.maker + " " + this.name;
        }

        /// <summary>
        /// 色変え対象情報を定義する JSON データのクラス。
        /// </summary>
        [Serializable]
        public class JsonUVInfo
        {
            /// <summary> コード。 </summary>
            public string code;

            /// <summary> [Vector2] UV 座標変更の配列。 </summary>
            public float[] uvs;

            #region
            /// <summary> UV 座標変更。JSON の uvs の実体。 </summary>
            [NonSerialized]
            public List<Vector2> vuvs;
            #endregion

            /// <summary>
            /// JSON データ上の uvs の型を Vector2 型に正規化する。
            /// </summary>
            public void Normalize()
            {
                // Only converts once; an already-set vuvs is kept.
                this.vuvs = this.vuvs ?? TypeConverter.ArrayToVector2(uvs);
            }
        }
    }
}
