/*
 * A serializable float min/max pair; Center is the midpoint and Length uses Abs, so both hold even
 * when min exceeds max.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Core.Utils
{
    /// <summary>
    /// float の範囲（RangeInteger の float 版）
    /// </summary>
    [Serializable]
    public struct RangeFloat
    {
        public float min;
        public float max;

        public void Clear()
        {
            this.min = 0;
            this.max = 0;
        }

        public float Center => (this.min + this.max) * 0.5f;

        public float Length => Mathf.Abs(this.max - this.min);
    }
}
