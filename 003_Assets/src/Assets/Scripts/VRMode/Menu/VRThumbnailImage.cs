/*
 * One VR thumbnail slot: it shows a texture or the default image and holds a viewpoint or a
 * color-change pattern name. MoveMainCameraToThumbnailView acts on whichever is set: a pattern
 * name goes to ColorChange; otherwise the view name pops up and VRCamera moves to the stored pose.
 */
using Assets.Scripts.ColorArrangement;
using Assets.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.VRMode.Menu
{
    /// <summary>
    /// VR のサムネイル1枚分。視点、またはカラーチェンジのパターンを持つ
    /// </summary>
    public class VRThumbnailImage : MonoBehaviour
    {
        [SerializeField] private RawImage image;
        [SerializeField] private Texture defaultImage;

        private Vector3 position;
        private Quaternion rotation;
        private string viewName;
        private string colorChangeName;
        private bool colorChangeKeepViewPoint;

        public void Clear()
        {
            position = default(Vector3);
            rotation = default(Quaternion);
            viewName = "";
            // null, not empty, means no pattern, which is the test MoveMainCameraToThumbnailView
            // makes; viewName resets to empty instead.
            colorChangeName = null;
            colorChangeKeepViewPoint = false;
            ResetImage();
        }

        public bool IsDefaultImage() => image.texture == defaultImage;

        public void ResetImage() => image.texture = defaultImage;

        public void SetImage(Texture texture) => image.texture = texture;

        /// <summary>
        /// Shows the sprite's whole texture, so a sprite from an atlas shows the full atlas.
        /// </summary>
        public void SetImage(Sprite sprite) => image.texture = sprite.texture;

        public void SetPosition(Vector3 position, Vector3 to, float viewingAngle, string name)
        {
            this.position = position;
            // Faces from position toward to, with world up; if the two points match, Unity logs a
            // zero-vector warning and uses identity.
            this.rotation = Quaternion.LookRotation(to - position);
            this.viewName = name;
        }

        public void SetColorChangeName(string name) => colorChangeName = name;

        public void SetColorChangeKeepViewPoint(bool keepViewPoint) => colorChangeKeepViewPoint = keepViewPoint;

        /// <summary>
        /// カラーチェンジのサムネイルならそのパターンを進め（視点保持ならその視点へ）、それ以外は視点へ移動する
        /// </summary>
        public void MoveMainCameraToThumbnailView()
        {
            if (colorChangeName != null)
            {
                ColorChange.Instance.SetChangeColorByName(colorChangeName, true, colorChangeKeepViewPoint);
                return;
            }
            SingletonMonoBehaviour<MessagePopup>.Instance.Play(viewName);
            VRCamera.Instance.MoveMainCameraToThumbnailView(position, rotation);
        }
    }
}
