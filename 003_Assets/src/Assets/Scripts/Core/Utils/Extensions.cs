/*
 * Reports a sequence's element count only when it can be read without enumerating, through
 * IReadOnlyCollection<T> or the non-generic ICollection.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Assets.Scripts.Core.Utils
{
    internal static partial class Extensions
    {
        //------------------------------------------------------
        // Public: Function
        //------------------------------------------------------
        /// <summary>
        /// 要素の個数を取得する.
        /// 取得不可能な場合は Count() 呼出しを抑止するため -1 を返す
        /// </summary>
        public static Int32 GetCountIfKnown<T>(this IEnumerable<T> items)
        {
            if (items is IReadOnlyCollection<T> ro)
            {
                return(ro.Count);
            }
            if (items is ICollection col)
            {
                return(col.Count);
            }
            // -1 marks an unknown count, such as that of a lazy LINQ query, and stays distinct
            // from the 0 of an empty collection.
            return(-1);
        }
    }
}
