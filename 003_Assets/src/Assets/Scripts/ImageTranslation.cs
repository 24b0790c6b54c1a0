/*
 * Moves this object by a screen-space offset: it converts the position to screen coordinates
 * through BackgroundCam, adds the offset, clamps the result and converts it back to world space.
 */
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts
{
    public class ImageTranslation : SingletonMonoBehaviour<ImageTranslation>
    {
        [SerializeField]
        private Camera BackgroundCam;

        public void ImageTranslate(Vector2 distance)
        {
            Vector3 _sPosition = BackgroundCam.WorldToScreenPoint(this.transform.position);

            _sPosition.x += distance.x;
            _sPosition.y += distance.y;

            // カーソルはみだし制限
            _sPosition.x = Mathf.Clamp(_sPosition.x, -Screen.width, Screen.width * 2);
            // The range reaches one screen size past each edge. On a 1080-high screen, y stays
            // between -1080 and 2160.
            _sPosition.y = Mathf.Clamp(_sPosition.y, -Screen.height, Screen.height * 2);

            // The z from WorldToScreenPoint is kept, so the object's depth from the camera is
            // unchanged.
            this.transform.position = BackgroundCam.ScreenToWorldPoint(_sPosition);
        }
    }
}
