/*
 * Saves a screenshot through the external helper's save dialog. It checks the result message, the
 * JPEG's first bytes and pixel size, and that both cameras give up their render targets. A second
 * save is then cancelled, and the test checks that no file is written and no dialog appears.
 */
using System;
using System.Drawing;
using System.IO;
using Assets.Scripts;
using UnityEngine;
using Xunit;
using static Viewer.Tests.ViewerWorld;

namespace Viewer.Tests
{
    // Screenshot save: a JPEG of the screen's size, its path from the real helper (--save).
    [Collection("Viewer")]
    public class ScreenshotTests
    {
        [Fact]
        public void SavedThroughTheHelperAsAJpegOfTheScreen()
        {
            // ScreenRecord renders through both cameras, so they are set before use and destroyed
            // at the end.
            var record = Make<ScreenRecord>("ScreenRecord", r =>
            {
                r.recordCamera = new GameObject("RecordCamera").AddComponent<Camera>();
                r.backgroundCamera = new GameObject("RecordBackgroundCamera").AddComponent<Camera>();
            });
            // A unique temporary name, so runs cannot find each other's file.
            var path = Path.Combine(Path.GetTempPath(), "shot_" + Guid.NewGuid().ToString("N") + ".jpg");

            record.OnRecordButton();
            var dialog = Edge.HelperWindow("名前を付けて保存する");
            Assert.NotNull(dialog);
            Assert.True(Edge.EnterFileName(dialog, path));
            Assert.True(Edge.Wait(() => Edge.Dialog("Screen Capture Dialog") != null));
            Assert.Equal("画像を保存しました", Edge.Dialog("Screen Capture Dialog").message.text);
            var bytes = File.ReadAllBytes(path);
            // Every JPEG starts with the SOI marker FF D8.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { bytes[0], bytes[1] });
            using (var image = Image.FromFile(path)) Assert.Equal(new Size(Screen.width, Screen.height), image.Size);
            // Both target textures are cleared after the capture, so the cameras render to the
            // screen again.
            Assert.Null(record.recordCamera.targetTexture);
            Assert.Null(record.backgroundCamera.targetTexture);
            Assert.False(ExAppBackground.Instance.GetComponent<UnityEngine.UI.Image>().enabled);
            Edge.Dialog("Screen Capture Dialog").rightButton.onClick.Invoke();

            // Cancel: no file, no dialog.
            File.Delete(path);
            record.OnRecordButton();
            dialog = Edge.HelperWindow("名前を付けて保存する");
            Assert.NotNull(dialog);
            Assert.True(Edge.CancelDialog(dialog));
            Assert.True(Edge.Wait(() => !ExAppBackground.Instance.GetComponent<UnityEngine.UI.Image>().enabled));
            // Two frames give a late result dialog time to appear before checking that there is
            // none.
            Frames(2);
            Assert.Null(Edge.Dialog("Screen Capture Dialog"));
            Assert.False(File.Exists(path));
            foreach (var o in new[] { record.recordCamera.gameObject, record.backgroundCamera.gameObject, record.gameObject }) UnityEngine.Object.Destroy(o);
        }
    }
}
