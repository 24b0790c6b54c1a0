/*
 * Rotates this object about its z axis by following a cursor as it moves around the object's
 * screen position. ImageRotate is called from outside with each cursor position. It measures the
 * angle between the previous and current cursor vectors from the object's centre, signs that angle
 * with a cross product and adds it to the current z rotation. Update resets the previous position
 * on a right mouse press, or flags a touch start, so the next step starts from the current cursor.
 */
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts
{
    public class ImageRotation : SingletonMonoBehaviour<ImageRotation>
    {
        /// <summary>
        /// Working z angle in degrees, re-read from the transform at the start and end of each
        /// rotation step.
        /// </summary>
        private float Rz;
        private float angle;
        /// <summary>
        /// Cursor position from the previous rotation step, in screen pixels.
        /// </summary>
        private Vector2 prevPosition = new Vector2(0, 0);
        private bool TouchBegin;

        /// <summary>
        /// A step larger than this many degrees in one call is discarded instead of applied.
        /// </summary>
        [SerializeField]
        private float degreeLimit = 45.0f;

        [SerializeField]
        private Camera BackgroundCam;

        // Update is called once per frame
        void Update()
        {
            if (Input.GetMouseButtonDown(1))
            {
                // The return skips the touch check for this frame.
                prevPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                return;
            }

            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    // Consumed and cleared by the next ImageRotate call, which then starts from
                    // the current cursor.
                    TouchBegin = true;
                }
            }
        }

        public void ImageRotate(Vector2 CursorPosition, float deltaX, float deltaY)
        {
            Rz = this.transform.localEulerAngles.z;

            // The object's centre in screen coordinates; both cursor vectors are measured from it.
            Vector3 _sPosition = BackgroundCam.WorldToScreenPoint(this.transform.position);

            if (TouchBegin)
            {
                prevPosition = CursorPosition;
                TouchBegin = false;
            }

            Vector2 _start = new Vector2(prevPosition.x - _sPosition.x, prevPosition.y - _sPosition.y);
            Vector2 _target = new Vector2(CursorPosition.x - _sPosition.x, CursorPosition.y - _sPosition.y);

            angle = GetAngle(_start, _target);

            // Example: with the default limit of 45, a jump giving 90 degrees rotates nothing this
            // step, yet prevPosition still moves to the cursor.
            if (angle > degreeLimit)
            {
                angle = 0;
            }

            // GetAngle is unsigned, from 0 to 180 degrees, and GetAngleDirection supplies the
            // sign: a counter-clockwise cursor turn on screen adds to Rz.
            Rz = Rz + (angle * GetAngleDirection(_start, _target));

            // A NaN angle leaves the current rotation untouched.
            if (!float.IsNaN(Rz))
            {
                this.transform.rotation = Quaternion.Euler(0, 0, Rz);
            }

            Rz = this.transform.localEulerAngles.z;

            prevPosition = CursorPosition;

        }

        private float GetAngle(Vector2 start, Vector2 target)
        {
            // A zero vector means the cursor sits on the object's centre, where the angle is
            // undefined, so no rotation is applied.
            if (start == Vector2.zero || target == Vector2.zero)
            {
                return 0;
            }
            float dot = start.x * target.x + start.y * target.y;
            // The square root of the product of the squared lengths equals the product of the two
            // lengths.
            float length = Mathf.Sqrt((Mathf.Pow(start.x, 2) + Mathf.Pow(start.y, 2)) * (Mathf.Pow(target.x, 2) + Mathf.Pow(target.y, 2)));
            // Clamp keeps rounding from pushing the cosine outside -1..1, where Acos would return
            // NaN. Example: (1,0) and (0,1) give dot 0 and acos 0, which is 90 degrees.
            return Mathf.Acos(Mathf.Clamp(dot / length, -1, 1)) * Mathf.Rad2Deg;
        }

        private float GetAngleDirection(Vector2 start, Vector2 target)
        {
            // 2D cross product. For (1,0) to (0,1) it is 1*1 - 0*0 = 1, giving +1. Collinear
            // vectors give 0, so no rotation.
            float direction = (start.x * target.y) - (start.y * target.x);
            if (direction > 0.0f)
            {
                direction = 1.0f;
            }
            else if (direction < 0.0f)
            {
                direction = -1.0f;
            }
            return direction;
        }
    }
}
