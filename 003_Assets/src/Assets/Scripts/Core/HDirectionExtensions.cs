/*
 * Converts between horizontal directions, Unity vectors and directions relative to a facing.
 * ToHDirection snaps a vector on the x–z plane to one of four directions, and ToVector3 goes the
 * other way. Rotate maps a direction given relative to a front into world terms, and Reverse is
 * built on Rotate.
 */
using UnityEngine;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.Core {
    public static class HDirectionExtensions {
        public static HDirection ToHDirection(this Vector3 vec) {
            // Only x and z count, so a vector with both of them zero, such as straight up, gives
            // None.
            var v2 = new Vector2(vec.x, vec.z);
            if ( v2.IsZero() ) {
                return HDirection.None;
            }

            // SignedAngle is measured counterclockwise from +z in the x–z plane, so +x gives -90
            // and -x gives +90, which matches ToVector3. Each direction accepts only ±5 degrees
            // around its exact angle; for example, 30 degrees returns None.
            var angle = Vector2.SignedAngle(Vector2.up, v2);
            if ( angle > -5 && angle < 5 ) {
                return HDirection.Forward;
            }
            else if ( angle > 85 && angle < 95 ) {
                return HDirection.Left;
            }
            else if ( angle < -175 || angle > 175 ) {
                //	180度付近と-180度付近は境界が曖昧なため、どちらが来てもいいように
                return HDirection.Back;
            }
            else if ( angle > -95 && angle < -85 ) {
                return HDirection.Right;
            }
            else {
                // 稀に計算誤差で来る可能性がある
                return HDirection.None;
            }
        }

        public static Vector3 ToVector3(this HDirection dir) {
            switch ( dir ) {
                case HDirection.None:
                    return Vector3.zero;
                case HDirection.Forward:
                    return Vector3.forward;
                case HDirection.Back:
                    return Vector3.back;
                case HDirection.Left:
                    return Vector3.left;
                case HDirection.Right:
                    return Vector3.right;
                default:
                    throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// front is where the scene front points, and dir is relative to it. Example: front Left
        /// with dir Forward gives Left, and with dir Right gives Forward. With front Forward, dir
        /// is returned unchanged, even None; the other fronts throw for a None dir, and a None
        /// front throws.
        /// </summary>
        public static HDirection Rotate(this HDirection front, HDirection dir) {
            switch ( front ) {
                case HDirection.Forward:	//	正面がｚ軸方向の時
                    return dir;
                case HDirection.Back:
                    switch ( dir ) {
                        case HDirection.Forward:
                            return HDirection.Back;
                        case HDirection.Back:
                            return HDirection.Forward;
                        case HDirection.Left:
                            return HDirection.Right;
                        case HDirection.Right:
                            return HDirection.Left;
                        default:
                            throw new System.ArgumentOutOfRangeException(nameof(dir));
                    }
                case HDirection.Left:
                    switch ( dir ) {
                        case HDirection.Forward:
                            return HDirection.Left;
                        case HDirection.Back:
                            return HDirection.Right;
                        case HDirection.Left:
                            return HDirection.Back;
                        case HDirection.Right:
                            return HDirection.Forward;
                        default:
                            throw new System.ArgumentOutOfRangeException(nameof(dir));
                    }
                case HDirection.Right:
                    switch ( dir ) {
                        case HDirection.Forward:
                            return HDirection.Right;
                        case HDirection.Back:
                            return HDirection.Left;
                        case HDirection.Left:
                            return HDirection.Forward;
                        case HDirection.Right:
                            return HDirection.Back;
                        default:
                            throw new System.ArgumentOutOfRangeException(nameof(dir));
                    }
                default:
                    throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// 逆方向を求める
        /// </summary>
        public static HDirection Reverse(this HDirection front) {
            // Rotating by Back flips a direction, swapping Forward with Back and Left with Right,
            // as the Rotate tables give; a None direction throws.
            return Rotate(front, HDirection.Back);
        }
    }
}
