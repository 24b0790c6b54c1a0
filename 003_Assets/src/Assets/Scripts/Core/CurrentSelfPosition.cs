/*
 * Turns plan data into per-outline floor boxes and tests positions against them. Register clears
 * and refills the shared static state: the boxes, each with its floor fields and XZ bounds, plus
 * the owner name and the center. The queries then scan all boxes, so every caller sees the last
 * Register.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core.JsonData;
using UnityEngine;

namespace Assets.Scripts.Core
{
    /// <summary>
    /// 住棟位置情報（plan.json）から、自分の位置が室内か・どの階かを求める
    /// </summary>
    public static class CurrentSelfPosition
    {
        /// <summary>
        /// 階の範囲（plan.json の floors の1つの外形）。水平は外形の XZ の外接矩形で判定する
        /// </summary>
        public sealed class FloorSegment
        {
            public int floor;
            public float floor_base;
            public float floor_height;
            public bool koyaura;
            /// <summary>
            /// XZ bounding rectangle of one outline, set by Register; IsOnArea counts points on its
            /// edges as inside.
            /// </summary>
            internal float xMin, xMax, zMin, zMax;

            internal bool IsOnArea(Vector3 pos)
                => xMin <= pos.x && pos.x <= xMax && zMin <= pos.z && pos.z <= zMax;
        }

        private static readonly List<FloorSegment> segments = new List<FloorSegment>();
        /// <summary>
        /// True after Register with a non-null plan, even if that plan yields no boxes.
        /// </summary>
        private static bool registered;

        public static IEnumerable<FloorSegment> FloorSegments => segments;

        /// <summary>
        /// 施主名（敬称付き）。未登録なら null
        /// </summary>
        public static string ownerName { get; private set; }

        /// <summary>
        /// 全ての階の範囲の中心。範囲が無ければ null
        /// </summary>
        public static Vector3? CenterPos { get; private set; }

        /// <summary>
        /// 住棟位置情報を登録する。null なら登録を解除する
        /// </summary>
        public static void Register(JsonPlanData planData)
        {
            // Reset first, so registering again or registering null drops the old boxes and
            // center.
            segments.Clear();
            CenterPos = null;
            var plan = planData?.plan;
            registered = plan != null;
            // A null name or suffix concatenates as empty text.
            ownerName = registered ? plan.owner_name + plan.owner_name_suffix : null;
            if (!registered) return;

            foreach (var floor in plan.floors)
            {
                // coords は XZ の組の並び、num_of_coords は外形ごとの点数
                var index = 0;
                foreach (var num in floor.num_of_coords)
                {
                    // Outline points are taken from a running index: num_of_coords {4, 3} gives
                    // points 0–3 (coords 0–7) to the first outline and points 4–6 (coords 8–13) to
                    // the second.
                    var xs = Enumerable.Range(index, num).Select(i => floor.coords[i * 2]).ToArray();
                    var zs = Enumerable.Range(index, num).Select(i => floor.coords[i * 2 + 1]).ToArray();
                    index += num;
                    segments.Add(new FloorSegment {
                        floor = floor.floor, floor_base = floor.floor_base, floor_height = floor.floor_height, koyaura = floor.is_koyaura,
                        xMin = xs.Min(), xMax = xs.Max(), zMin = zs.Min(), zMax = zs.Max(),
                    });
                }
            }

            // Min and Max throw on an empty list, so with no boxes CenterPos stays null.
            if (segments.Count > 0)
            {
                // Y spans the lowest floor base to the highest floor top: bases 0 and 3, each 3
                // high, give Y 3.
                CenterPos = new Vector3(
                    (segments.Min(i => i.xMin) + segments.Max(i => i.xMax)) * 0.5f,
                    (segments.Min(i => i.floor_base) + segments.Max(i => i.floor_base + i.floor_height)) * 0.5f,
                    (segments.Min(i => i.zMin) + segments.Max(i => i.zMax)) * 0.5f);
            }
        }

        public static bool IsRegistered() => registered;

        /// <summary>
        /// 室内か（いずれかの階の範囲内で、その階の床から天井までの高さにある）
        /// </summary>
        public static bool IsInside(Vector3 pos)
            => segments.Any(i => i.IsOnArea(pos) && i.floor_base <= pos.y && pos.y < i.floor_base + i.floor_height);

        /// <summary>
        /// 指定した階の範囲の上（高さは問わない）にあるか
        /// </summary>
        public static bool IsOnInsideArea(Vector3 pos, int floorId)
            => segments.Any(i => i.floor == floorId && i.IsOnArea(pos));

        /// <summary>
        /// 立っている床の高さ。範囲の上で、足元にある最も高い階の床。どの範囲にも無ければ 0（地面）
        /// </summary>
        public static float CurrentFloorLevel(Vector3 pos)
            => segments.Where(i => i.IsOnArea(pos) && i.floor_base <= pos.y).Select(i => i.floor_base).DefaultIfEmpty(0f).Max();
    }
}
