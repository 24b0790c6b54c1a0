/*
 * Holds the hunt's shared settings and state. RegisterData keeps the hunt data only when IsReady,
 * takes the time limit and the treasure count from it or from the serialized defaults, and
 * rebuilds the floor-to-base map from the plan. ScreenShotImage and ToolShowModeBackup are
 * settable by any caller.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;
using Assets.Scripts.Core.JsonData;
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.TreasureHunt
{
    /// <summary>
    /// 宝探しの共通データ（設定と状態）
    /// </summary>
    public sealed class TreasureHuntCommonData : SingletonMonoBehaviour<TreasureHuntCommonData>
    {
        /// <summary>
        /// 宝データが無い時の制限時間（分、0 は制限なし）と宝の数
        /// </summary>
        [SerializeField] private int defaultLimitTimeMinutes = 3;
        [SerializeField] private int defaultTreasureNum = 5;

        public int LimitTimeMinutes { get; private set; }
        public int TreasureNum { get; private set; }
        /// <summary>
        /// 階ごとの床の高さ（plan.json）
        /// </summary>
        public Dictionary<int, float> FloorBaseDic { get; } = new Dictionary<int, float>();
        public JsonTreasureHuntData TreasureHuntData { get; private set; }
        public Texture2D ScreenShotImage { get; set; }
        public ToolShowMode ToolShowModeBackup { get; set; }

        /// <summary>
        /// 読み込んだデータを登録する。宝データは使える時（IsReady）だけ保持する
        /// </summary>
        public void RegisterData(JsonTreasureHuntData data, JsonPlanData plan)
        {
            TreasureHuntData = data != null && data.IsReady() ? data : null;
            // With no usable data these come from the defaults, e.g. 3 minutes and 5 treasures
            // unless changed in the Inspector.
            LimitTimeMinutes = TreasureHuntData?.limit_time_minutes ?? defaultLimitTimeMinutes;
            TreasureNum = TreasureHuntData?.GetTreasureCount() ?? defaultTreasureNum;

            FloorBaseDic.Clear();
            // A null anywhere along plan.plan.floors leaves the map empty.
            foreach (var floor in plan?.plan?.floors ?? new List<JsonFloorData>())
            {
                // For a repeated floor number the first base wins.
                if (!FloorBaseDic.ContainsKey(floor.floor)) FloorBaseDic.Add(floor.floor, floor.floor_base);
            }
        }
    }
}
