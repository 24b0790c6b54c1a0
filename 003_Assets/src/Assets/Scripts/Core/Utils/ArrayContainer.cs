/*
 * Fills a fixed-size array in order and returns the segment each call wrote.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Core.Utils
{
    public class ArrayContainer<T> where T : struct
    {
        public int Count { get; private set; }
        public T[] items;
        public ArrayContainer(int capacity)
        {
            items = new T[capacity];
        }
        public ArraySegment<T> Add(params T[] values)
        {
            return Append(values.ToArray());
        }
        public ArraySegment<T> Append(IReadOnlyCollection<T> values)
        {
            // All or nothing: with capacity 4 and Count 3, adding two values writes none and
            // returns a default segment, whose Array is null.
            if (values.Count > this.items.Length - Count) {
                return default;
            }

            int startIndex = Count;
            foreach (var v in values) {
                // Count advances once per item, so after the loop it marks the first free slot.
                this.items[Count++] = v;
            }

            return new ArraySegment<T>(this.items, startIndex, values.Count);
        }
    }
}
