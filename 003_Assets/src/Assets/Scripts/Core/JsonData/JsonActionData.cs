/*
 * Holds keyframed actions read from JSON, either as a flat legacy list or as a list of units that
 * each group several actions. KeepCompatibility moves the legacy list into the unit form. Each
 * action's Normalize converts its origin, rotation axis and keyframe arrays into Vector3 values,
 * which are kept in non-serialized fields for runtime use.
 */
using Assets.Scripts.Core.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Core.JsonData
{
    [System.Serializable]
    public class JsonActionData
    {
        /// <summary>
        /// Legacy flat list; when it is non-empty, KeepCompatibility gives it precedence over
        /// ActionData.
        /// </summary>
        public List<JsonAction> ActionSet;

        /// <summary>
        /// アクションデータ本体
        /// </summary>
        public List<JsonActionUnit> ActionData;

        // JsonActionDataの互換性確保
        public void KeepCompatibility()
        {
            // アクションデータが古い場合、新しいデータ構造に変換して保持する
            if (this.ActionSet != null && this.ActionSet.Count > 0)
            {
                // Any ActionData loaded from JSON is discarded and rebuilt with one unit per
                // legacy action, so ActionSet [A, B] becomes ActionData [[A], [B]]. When ActionSet
                // is null or empty, ActionData is left as loaded.
                this.ActionData = new List<JsonActionUnit>();
                foreach (var jsonAction in this.ActionSet)
                {
                    var unit = new JsonActionUnit();
                    unit.ActionUnit = new List<JsonAction>();
                    unit.ActionUnit.Add(jsonAction);
                    this.ActionData.Add(unit);
                }
            }
        }

        /// <summary>
        /// ActionUnit.json
        /// </summary>
        [Serializable]
        public class JsonActionUnit
        {
            /// <summary>
            /// アクション情報※複数の情報を持つため、Listにする
            /// </summary>
            public List<JsonAction> ActionUnit;
        }

        /// <summary>
        /// アクション情報
        /// </summary>
        [System.Serializable]
        public class JsonAction
        {
            /// <summary>
            /// 名前
            /// </summary>
            public string name;

            /// <summary>
            /// [対象となる動体物の配列]
            /// </summary>
            public List<string> targets;

            /// <summary>
            /// アクション管理情報の始点
            /// </summary>
            public float[] origin;
            /// <summary>
            /// Filled from origin by Normalize; stays zero until Normalize runs.
            /// </summary>
            [NonSerialized]
            public Vector3 vOrigin = new Vector3(0.0f, 0.0f, 0.0f);

            /// <summary>
            /// アクション管理情報におけるKey Frameの配列
            /// </summary>
            public List<JsonKeyFrame> key_frames;

            /// <summary>
            /// [基準軸ベクトル]- その軸を起点として、回転を動的に発生させる
            /// </summary>
            public float[] axis_rotate;
            [NonSerialized]
            public Vector3 vAxis_rotate = new Vector3(0.0f, 0.0f, 0.0f);

            /// <summary>
            /// アクションのTYPE
            /// </summary>
            public int type;

            /// <summary>
            /// Only the first Vector3 converted from each array is kept. key_frames must be
            /// non-null because it is iterated directly, and each keyframe is normalized in turn.
            /// </summary>
            public void Normalize()
            {
                this.vAxis_rotate = TypeConverter.ArrayToVector3(this.axis_rotate)[0];
                this.vOrigin = TypeConverter.ArrayToVector3(this.origin)[0];
                foreach (var key in key_frames)
                {
                    key.Normalize();
                }
            }
        }

        /// <summary>
        /// JsonActionDataにおけるKeyFrameクラス
        /// </summary>
        [Serializable]
        public class JsonKeyFrame
        {
            public float elapsed_rate;
            public float[] translate;
            public float[] rotate;

            /// <summary>
            /// Set from rotate and translate by Normalize; both stay zero until Normalize runs.
            /// </summary>
            [NonSerialized]
            public Vector3 vRotate = new Vector3(0.0f, 0.0f, 0.0f);
            [NonSerialized]
            public Vector3 vTranslate = new Vector3(0.0f, 0.0f, 0.0f);

            public void Normalize()
            {
                this.vRotate = TypeConverter.ArrayToVector3(this.rotate)[0];
                this.vTranslate = TypeConverter.ArrayToVector3(this.translate)[0];
            }
        }
    }
}
