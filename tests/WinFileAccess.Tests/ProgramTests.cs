using System.IO;
using Tests.Shared;
using Xunit;

namespace WinFileAccess.Tests
{
    /// <summary>
    /// The helper's jobs through Program.Main as the viewer starts it. Dialog tests share one class,
    /// so they never drive the display at the same time.
    /// </summary>
    public class ProgramTests
    {
        [Theory]
        [InlineData("--image", "画像を選択してください", "house.jpg")]
        [InlineData("--vr", "VR 3Dデータを選択してください", "house.bytes")]
        [InlineData("--sv", "3Dデータを選択してください", "house.asvf")]
        public void SelectHandsThePickedPathBackThroughTheMap(string type, string title, string name)
        {
            // A fresh random temp folder per run keeps parallel or repeated runs from colliding.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var file = Path.Combine(dir, name);
            File.WriteAllText(file, "x");
            using (var helper = new HelperProcess())
            {
                helper.Start("-m {map} --select " + type);
                var dialog = HelperDialog.Find(title);
                Assert.NotNull(dialog);
                Assert.True(HelperDialog.EnterFileName(dialog, file));
                // False here means the helper did not exit within 20 seconds.
                Assert.True(helper.WaitForExit(20000));
                Assert.Equal(file, helper.ReadMap());
            }
            // Deleted only after the helper is disposed, so nothing still holds the folder.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SaveHandsTheChosenJpegPathBack()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var file = Path.Combine(dir, "shot.jpg");
            using (var helper = new HelperProcess())
            {
                helper.Start("-m {map} --save");
                var dialog = HelperDialog.Find("名前を付けて保存する");
                Assert.NotNull(dialog);
                Assert.True(HelperDialog.EnterFileName(dialog, file));
                Assert.True(helper.WaitForExit(20000));
                Assert.Equal(file, helper.ReadMap());
                // Save only reports the chosen path; the helper never creates the file itself.
                Assert.False(File.Exists(file));
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CancelledDialogLeavesTheMapUntouched()
        {
            using (var helper = new HelperProcess())
            {
                helper.Start("-m {map} --select --image");
                var dialog = HelperDialog.Find("画像を選択してください");
                Assert.NotNull(dialog);
                Assert.True(HelperDialog.Cancel(dialog));
                Assert.True(helper.WaitForExit(20000));
                // An empty map means nothing was picked.
                Assert.Equal("", helper.ReadMap());
            }
        }

        /// <summary>
        /// Cases: no map, both select and save, select with no type, and an unknown type.
        /// </summary>
        [Theory]
        [InlineData("--select --image")]
        [InlineData("-m {map} --select --image --save")]
        [InlineData("-m {map} --select")]
        [InlineData("-m {map} --select --pdf")]
        public void BadArgumentsEndWithoutAnyDialog(string args)
        {
            using (var helper = new HelperProcess())
            {
                helper.Start(args);
                Assert.True(helper.WaitForExit(20000));
                Assert.Null(HelperDialog.Find("画像を選択してください", 0));
                // Bad arguments must leave the map empty as well as show no dialog.
                Assert.Equal("", helper.ReadMap());
            }
        }
    }
}
