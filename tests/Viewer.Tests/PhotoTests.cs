/*
 * Checks the background photo. The photo button opens the external helper's file dialog, and the
 * test types the path of a generated JPEG into it. It then checks the cameras, base field and edit
 * buttons, and the photo's fit scale. It also checks the limits on scale, rotation and
 * translation, the reset dialog, and how the photo wall and the background option work together.
 * Each test gets a new PhotoScene, released in Dispose after the test.
 */
using System;
using System.IO;
using Assets.Scripts;
using Assets.Scripts.Core;
using Assets.Scripts.Config;
using Assets.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Viewer.Tests.ViewerWorld;

namespace Viewer.Tests
{
    // Background photo: through the real helper (--select --image) under Xvfb.
    [Collection("Viewer")]
    public sealed class PhotoTests : IDisposable
    {
        /// <summary>
        /// Made anew for each test, because xUnit builds a new class instance per test; Dispose
        /// releases it.
        /// </summary>
        readonly PhotoScene scene = new PhotoScene();

        /// <summary>
        /// Expected fit scale: r = h / w × screen aspect, and the larger of r and 1 / r, so the
        /// result is at least 1. On a 16:9 screen, a 400×300 photo gives r = 0.75 × 1.778 ≈ 1.333,
        /// so K ≈ 1.333.
        /// </summary>
        static float K(float w, float h) { var r = h / w * ((float)Screen.width / Screen.height); return Math.Max(r, 1 / r); }

        /// <summary>
        /// The helper window must appear with its title. The ExAppBackground image stays enabled
        /// while the helper is open. The test waits for PhotoLoadCheck before deleting the
        /// temporary file the photo is read from.
        /// </summary>
        void LoadPhoto(int w, int h)
        {
            var file = Edge.Jpeg(w, h);
            scene.PhotoButton.onClick.Invoke();
            var dialog = Edge.HelperWindow("画像を選択してください");
            Assert.NotNull(dialog);
            Assert.True(ExAppBackground.Instance.GetComponent<Image>().enabled);
            Assert.True(Edge.EnterFileName(dialog, file));
            Assert.True(Edge.Wait(() => scene.Operation.PhotoLoadCheck()));
            File.Delete(file);
        }

        [Fact]
        public void PhotoButtonThroughTheHelperBecomesTheBackground()
        {
            LoadPhoto(400, 300);
            var sprite = scene.Photo.sprite;
            Assert.Equal(new Vector2(400, 300), new Vector2(sprite.texture.width, sprite.texture.height));
            Assert.True(scene.BackgroundCamera.gameObject.activeSelf);
            Assert.Equal(CameraClearFlags.Depth, Camera.main.clearFlags);
            Assert.False(BaseField.Instance.gameObject.activeSelf);
            Assert.True(scene.EditToolButtons.activeSelf);
            Assert.False(ExAppBackground.Instance.GetComponent<Image>().enabled);
            // The loaded photo is scaled to exactly K on both axes, with z left at 1.
            var k = K(400, 300);
            Assert.Equal(new Vector3(k, k, 1), scene.Photo.transform.localScale);

            // Photo wall on, editing on: the gestures drive the photo.
            scene.WallButton.OnClick();
            Assert.True(scene.Operation.isOn);
            Assert.True(scene.OptionButton.activeSelf);
            Assert.Equal("背景編集", Popup);
            scene.EditButton.OnClick();
            // Checked by type name, so only the kind of input target is compared.
            Assert.Equal("ImageUserInput", UserInputController.Instance.Target.GetType().Name);
            Assert.Equal("背景操作\nON", Popup);
        }

        [Fact]
        public void CancelledDialogChangesNothing()
        {
            scene.PhotoButton.onClick.Invoke();
            var dialog = Edge.HelperWindow("画像を選択してください");
            Assert.NotNull(dialog);
            Assert.True(Edge.CancelDialog(dialog));
            Assert.True(Edge.Wait(() => !ExAppBackground.Instance.GetComponent<Image>().enabled));
            Assert.Null(scene.Photo.sprite);
            Assert.False(scene.BackgroundCamera.gameObject.activeSelf);
        }

        [Fact]
        public void EditLimitsResetAndNoPhoto()
        {
            // Photo wall on with no photo: the mode is on, the background stays hidden.
            scene.WallButton.OnClick();
            Assert.True(scene.Operation.isOn);
            Assert.False(scene.BackgroundCamera.gameObject.activeSelf);
            Assert.False(scene.Photo.gameObject.activeSelf);
            scene.WallButton.OnClick();

            // A portrait 200×400 photo is set straight through BackgroundImageChange, with no
            // helper dialog.
            var file = Edge.Jpeg(200, 400);
            scene.Photo.GetComponent<BackgroundImageChange>().SpriteFromFile(file);
            File.Delete(file);
            var k = K(200, 400);
            var t = scene.Photo.transform;
            var expansion = ImageExpansion.Instance;
            // One step of 100 multiplies the scale by 1.1. Thirty more would give 1.1^31 ≈ 19, but
            // the scale stops at 3 × k; a step of −5000 stops at 0.01 × k.
            expansion.ImageExpand(100);
            Assert.Equal(k * 1.1f, t.localScale.x, 4);
            for (int i = 0; i < 30; i++) expansion.ImageExpand(100);
            Assert.Equal(k * 3f, t.localScale.x, 4);
            expansion.ImageExpand(-5000);
            Assert.Equal(k * 0.01f, t.localScale.x, 4);

            // Rotation: a step above 45 degrees is dropped, a smaller one is applied.
            var centre = scene.BackgroundCamera.WorldToScreenPoint(t.position);
            var rotation = ImageRotation.Instance;
            // The first call only sets a reference point to the right of the centre. The second,
            // straight above, is a 90° step and is dropped.
            rotation.ImageRotate(new Vector2(centre.x + 100, centre.y), 0, 0);
            rotation.ImageRotate(new Vector2(centre.x, centre.y + 100), 0, 0);
            Assert.Equal(0f, t.localEulerAngles.z, 3);
            // (−36.4, 100) from the centre is atan(36.4 / 100) ≈ 20° from straight up but 110°
            // from the first point. The 20° result shows that the dropped step still moved the
            // reference point.
            rotation.ImageRotate(new Vector2(centre.x - 36.4f, centre.y + 100), 0, 0);
            Assert.Equal(20f, t.localEulerAngles.z, 0);

            // Translation: the centre stays within one screen beyond each edge.
            ImageTranslation.Instance.ImageTranslate(new Vector2(100000, -100000));
            var moved = scene.BackgroundCamera.WorldToScreenPoint(t.position);
            Assert.Equal(Screen.width * 2f, moved.x, 1);
            Assert.Equal(-Screen.height, moved.y, 1);

            // Reset: "no" only closes, "yes" restores position, rotation and scale k.
            scene.Reset.OnClick();
            var dialog = Edge.Dialog("Photo Edit Reset");
            Assert.Equal("背景を最初の状態に戻しますか？", dialog.message.text);
            // The left button is "no": after a frame the dialog is gone and the scale is still
            // 0.01 × k.
            dialog.leftButton.onClick.Invoke();
            Frames(1);
            Assert.Null(Edge.Dialog("Photo Edit Reset"));
            Assert.Equal(k * 0.01f, t.localScale.x, 4);
            scene.Reset.OnClick();
            Edge.Dialog("Photo Edit Reset").rightButton.onClick.Invoke();
            Frames(1);
            Assert.Null(Edge.Dialog("Photo Edit Reset"));
            // "Yes" puts the photo back at scale k, position (0, 0, 10) and no rotation.
            Assert.Equal(new Vector3(k, k, 1), t.localScale);
            Assert.Equal(new Vector3(0, 0, 10), t.position);
            Assert.Equal(0f, t.localEulerAngles.z, 3);

            // The background option off, then the photo wall on and off: the option's choice comes back.
            ConfigWindow.Instance.OnPhotoSliderValueChanged(0);
            scene.WallButton.OnClick();
            Assert.True(scene.Photo.gameObject.activeSelf);
            scene.WallButton.OnClick();
            Assert.False(scene.Photo.gameObject.activeSelf);
        }

        public void Dispose() => scene.Dispose();
    }
}
