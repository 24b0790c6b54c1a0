/*
 * Joins any sequence into one string and splits a sequence into arrays of a fixed size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Core.Utils
{
    internal static partial class Extensions
    {
        /// <summary>
        /// string.Join()の拡張版
        /// </summary>
        public static string JoinString(
            this IEnumerable<string> src,
            string separator = "")
        {
            return(string.Join(separator, src));
        }

        /// <summary>
        /// string.Join()の拡張版
        /// </summary>
        public static string JoinString<T>(
            this IEnumerable<T> src,
            string separator = "")
        {
            // string.Join<T> calls ToString on each element, so [1, 2, 3] with "," becomes
            // "1,2,3"; the default separator simply concatenates.
            return(string.Join(separator, src));
        }

        public static IEnumerable<TSource[]> Chunk<TSource>(this IEnumerable<TSource> source, int size)
        {
            // Because the method yields, these checks run when enumeration starts, not when Chunk
            // is called.
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (size <= 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(size),
                    "Chunk size must be greater than zero."
                );
            }

            using (var enumerator = source.GetEnumerator())
            {
                TSource[] chunk = null;
                int chunkItemCount = 0;

                while (enumerator.MoveNext())
                {
                    if (chunk == null)
                    {
                        chunk = new TSource[size];
                    }
                    chunk[chunkItemCount++] = enumerator.Current;

                    if (chunkItemCount == size)
                    {
                        yield return chunk;
                        // Dropping the reference forces a new array for the next chunk, so arrays
                        // already handed to the caller are never overwritten.
                        chunk = null;
                        chunkItemCount = 0;
                    }
                }

                if (chunk != null && chunkItemCount > 0)
                {
                    // The last partial chunk is trimmed to its real length: 7 items with size 3
                    // give [a,b,c], [d,e,f], [g]. An empty source yields nothing.
                    Array.Resize(ref chunk, chunkItemCount);
                    yield return chunk;
                }
            }
        }
    }
}
