/*
 * Holds one camera position read from JSON: eye, target and up as raw float arrays, plus type,
 * order, floor and field of view. Create rebuilds the nullable Vector3 fields from those arrays
 * and resets an out-of-range viewing angle. The validity and eye-vector queries read only those
 * rebuilt fields, so they depend on Create having run. JsonCameraSet uses these queries to decide
 * which cameras are listed and shown.
 */
using System;
using System.Runtime;
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.Core.JsonData
{
    /// <summary>
    /// カメラポジションを定義する JSON データのクラス。
    /// </summary>
    [Serializable]
    public class JsonCamera : ICloneable
    {
        // 視野角に設定できる最小値
        private static readonly float VIEWING_ANGLE_MIN = 20;
        // 視野角に設定できる最大値
        private static readonly float VIEWING_ANGLE_MAX = 160;
        // 視野角の初期値
        private static readonly float VIEWING_ANGLE_DEFAULT = 60;

        public enum ViewType
        {
            /// <summary> 初期状態。 </summary>
            MainVew = 0,

            /// <summary> 外観撮影。 </summary>
            Appearance,

            /// <summary> 内観の階層。 </summary>
            Inside,

            /// <summary> ユーザー登録。 </summary>
            UserReg,
        }

        /// <summary> 撮影タイプ。 </summary>
        public ViewType type;

        /// <summary> 撮影名。 </summary>
        public string name;

        /// <summary> [Vector3] カメラの視点位置を表す配列。 </summary>
        [SerializeField]
        private float[] position;

        /// <summary> [Vector3] カメラの注視点を表す配列。 </summary>
        [SerializeField]
        private float[] to;

        /// <summary> [Vector3] カメラの上ベクトルを表す配列。 </summary>
        [SerializeField]
        private float[] up;

        /// <summary> カメラポジションの視野角。 </summary>
        public float viewing_angle = VIEWING_ANGLE_DEFAULT;

        /// <summary> カメラポジション生成前にカメラ振れ止めにより元位置へ自動で戻る機能。 </summary>
        public bool aori = false;

        /// <summary> 撮影順序。 </summary>
        public int order = 0;

        /// <summary> 内観の階層を識別する任意の名前。 </summary>
        public string floor_name = "";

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

        /// <summary> カメラ撮影を使用する。 </summary>
        [NonSerialized]
        public bool is_available = true;

        /// <summary>
        /// An Inside camera with order 2, floor '1F' and name 'Hall' gives Inside[2] '1F' 'Hall'
        /// (available); the floor part is omitted when floor_name is empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}[{1}] {2} '{3}' ({4})", this.type, this.order,
                string.IsNullOrEmpty(this.floor_name) ? "" : "'" + floor_name + "' ",
                this.name, this.is_available ? "available" : "not available");
        }

        #region ICloneable
        /// <summary>
        /// MemberwiseClone copies every field, including is_available and the vector fields.
        /// position, to and up must be non-null here because Array.Copy is called on each of them.
        /// </summary>
        public object Clone()
        {
            var clone = this.MemberwiseClone() as JsonCamera;
            Array.Copy(this.position, clone.position, this.position.Length);
            Array.Copy(this.to, clone.to, this.to.Length);
            Array.Copy(this.up, clone.up, this.up.Length);

            return clone;
        }
        #endregion

        /// <summary>
        /// JSON データ上の position, to, up の型を Vector3 型に正規化する。
        /// </summary>
        private JsonCamera Normalize()
        {
            // ?? keeps any vector that is already set, which is why Create clears the vectors
            // first.
            this.vposition = this.vposition ?? FirstVector(this.position);
            this.vto = this.vto ?? FirstVector(this.to);
            this.vup = this.vup ?? FirstVector(this.up);

            // Angles outside 20–160 fall back to 60, so 170 becomes 60 while 20 is kept.
            if (this.viewing_angle < VIEWING_ANGLE_MIN || VIEWING_ANGLE_MAX < this.viewing_angle)
            {
                this.viewing_angle = VIEWING_ANGLE_DEFAULT;
            }

            return this;
        }

        /// <summary>
        /// A null or empty array yields null rather than a vector, which leaves the camera invalid
        /// when position or to is missing.
        /// </summary>
        private static Vector3? FirstVector(float[] values)
        {
            if (values == null || values.Length == 0)
            {
                return null;
            }
            return TypeConverter.ArrayToVector3(values)[0];
        }

        /// <summary>
        /// Release runs before Normalize, so the vectors always reflect the current arrays, even
        /// after Clone has copied earlier vectors.
        /// </summary>
        public JsonCamera Create()
        {
            this.Release();
            this.Normalize();
            return this;
        }

        private void Release()
        {
            this.vposition = null;
            this.vto = null;
            this.vup = null;
        }

        /// <summary>
        /// up is not required; the eye vector needs only position and to.
        /// </summary>
        public bool IsValid()
        {
            return this.vposition.HasValue && this.vto.HasValue;
        }

        public Vector3 GetEyeVector()
        {
            return this.IsValid() ? (this.vto.Value - this.vposition.Value) : Vector3.zero;
        }

        public Vector3 GetEyeVectorR()
        {
            return this.IsValid() ? (this.vposition.Value - this.vto.Value) : Vector3.zero;
        }

        public bool IsBirdEye()
        {
            // True when the view points almost straight down: position (0, 10, 0) looking at the
            // origin gives a normalized y of -1, which is below -0.99.
            return this.IsValid() ? (this.GetEyeVector().normalized.y < -0.99) : false;
        }
    }
}
