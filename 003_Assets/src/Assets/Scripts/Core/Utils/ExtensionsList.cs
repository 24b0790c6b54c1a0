/*
 * Builds a List<T> with a caller-given starting capacity and fills it from the sequence in a
 * single AddRange pass.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Assets.Scripts.Core.Utils
{
    internal static partial class Extensions
    {
        /// <summary>
        /// System.Collections.Generic.IEnumerable<T>的を、コレクションの組み立てが事前にわかっている List<T> に変換する
        /// </summary>
        /// <remarks>
        /// 1回目のループでカウント数をしてList組み立て、再度2回目のループ で要素を追加する処理をパフォーマンス向上のために1回にまとめた
        /// </remarks>
        public static List<TSource> ToList<TSource>(
            this IEnumerable<TSource> source,
            Int32 capacity)
        {
            // A capacity below the real count only makes the list grow; a negative one throws
            // ArgumentOutOfRangeException.
            var list = new List<TSource>(capacity);
            list.AddRange(source);
            return(list);
        }
    }
}
