/*
 * Serializable value types for ranges. RangeInteger holds an integer min and max with value
 * equality, a centre and a length. RangeFloat3 is an axis-aligned box built from three RangeFloat
 * axes that grows to cover each point passed to Expand. Its isValid flag separates an empty box
 * from one holding points: Clear resets the flag, and the first Expand after that sets the box to
 * the point.
 */
using System;

namespace Assets.Scripts.Core.Utils
{
    [Serializable]
    public struct RangeInteger : IEquatable<RangeInteger>
    {
        //------------------------------------------------------
        // Public: Member
        //------------------------------------------------------
        public Int32 min;
        public Int32 max;

        //------------------------------------------------------
        // Public: Constructor
        //------------------------------------------------------
        public RangeInteger(Int32 min, Int32 max)
        {
            this.min = min;
            this.max = max;
        }

        //------------------------------------------------------
        // Public: Operator
        //------------------------------------------------------
        public static bool operator ==(RangeInteger a, RangeInteger b)
        {
            return((a.min == b.min) && (a.max == b.max));
        }
        public static bool operator !=(RangeInteger a, RangeInteger b)
        {
            return(!(a == b));
        }

        public override bool Equals(object i)
        {
            return(i is RangeInteger q && this.Equals(q));
        }
        public bool Equals(RangeInteger i)
        {
            return(this.min == i.min && this.max == i.max);
        }
        /// <summary>
        /// The hash is an XOR of both bounds, so swapped pairs such as (1, 2) and (2, 1) share a
        /// hash, which Equals still tells apart.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return(this.min.GetHashCode() ^ this.max.GetHashCode());
        }

        //------------------------------------------------------
        // Public: Function
        //------------------------------------------------------
        public override string ToString()
        {
            return($"({this.min}, {this.max})");
        }

        public void Clear()
        {
            this.min = 0;
            this.max = 0;
        }

        public float Center
        {
            get
            {
                // The midpoint is a float, so (1, 4) gives 2.5.
                return((this.min + this.max) * 0.5f);
            }
        }

        public Int32 Length
        {
            get
            {
                // The absolute difference makes the order of the bounds irrelevant: (5, 2) has
                // length 3.
                return(Math.Abs(this.max - this.min));
            }
        }
    }

    [Serializable]
    public struct RangeFloat3
    {
        //------------------------------------------------------
        // Public: Function
        //------------------------------------------------------
        public override string ToString()
        {
            // Prints isValid, then the three minima, then the three maxima.
            return $"{this.isValid}, ({this.x.min}, {this.y.min}, {this.z.min}), ({this.x.max}, {this.y.max}, {this.z.max})";
        }
        
        /// <summary>
        /// 計算する前にIsValidを確認する必要がある.
        /// キャッシュできないのでCenterプロパティを都度計算する
        /// </summary>
        public UnityEngine.Vector3 Center
        {
            get
            {
                return(new UnityEngine.Vector3(this.x.Center, this.y.Center, this.z.Center));
            }
        }

        /// <summary>
        /// Gives the size of the box on each axis from that axis's Length.
        /// </summary>
        public UnityEngine.Vector3 Scale
        {
            get
            {
                return(new UnityEngine.Vector3(this.x.Length, this.y.Length, this.z.Length));
            }
        }

        /// <summary>
        /// パラメータを初期化し、IsValidをfalseにする
        /// </summary>
        public void Clear()
        {
            // Resetting the flag makes the next Expand overwrite the zeroed bounds instead of
            // widening them.
            this.isValid = false;
            this.x.Clear();
            this.y.Clear();
            this.z.Clear();
        }

        /// <summary>
        /// 既存の範囲を座標をカバーする範囲に拡張を行う.
        /// 未初期化時に行うとパラメータを初期化し、IsValid == true とする. 
        /// </summary>
        public void Expand(ref UnityEngine.Vector3 pos)
        {
            // IsValidが false のときはパラメータが未初期化のため上書きを行う.
            if (this.isValid)
            {
                // After the first point each axis has min <= max, so a value below min can't also
                // be above max, and else-if is enough. Starting at (0,0,0), Expand((2,-1,5)) gives
                // x [0,2], y [-1,0] and z [0,5]. pos is read but never written.
                if (this.x.min > pos.x)
                {
                    this.x.min = pos.x;
                }
                else if (this.x.max < pos.x)
                {
                    this.x.max = pos.x;
                }

                if (this.y.min > pos.y)
                {
                    this.y.min = pos.y;
                }
                else if (this.y.max < pos.y)
                {
                    this.y.max = pos.y;
                }

                if (this.z.min > pos.z)
                {
                    this.z.min = pos.z;
                }
                else if (this.z.max < pos.z)
                {
                    this.z.max = pos.z;
                }
            }
            else
            {
                // A zero-size box at the point: Expand((1,2,3)) sets both min and max to 1, 2 and
                // 3 on the x, y and z axes.
                this.isValid = true;
                this.x.min = pos.x;
                this.x.max = pos.x;
                this.y.min = pos.y;
                this.y.max = pos.y;
                this.z.min = pos.z;
                this.z.max = pos.z;
            }
        }

        //------------------------------------------------------
        // Public: Member
        //------------------------------------------------------
        public bool isValid;
        /// <summary>
        /// Expand ignores these bounds while isValid is false and overwrites them with the next
        /// point.
        /// </summary>
        public RangeFloat x;
        public RangeFloat y;
        public RangeFloat z;
    }
}
