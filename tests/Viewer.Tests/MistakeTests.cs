/*
 * Each test repeats a call whose first effect must stand: a quit click, opening help, choosing a
 * quality level, and low-memory warnings. All tests share the one viewer world of the "Viewer"
 * collection. Each puts back what it changed in a finally block: it closes the quit question,
 * hides help, and sets quality to High with currentType None, so later tests start from defaults.
 */
using Assets.Scripts;
using Assets.Scripts.Help;
using Assets.Scripts.Quality;
using UnityEngine;
using Xunit;
using static Viewer.Tests.ViewerWorld;

namespace Viewer.Tests
{
    // The checks the smaller tools make for harmless mistakes.
    [Collection("Viewer")]
    public class MistakeTests
    {
        /// <summary>
        /// The shared world, passed in by xUnit through the "Viewer" collection; the tests read its
        /// open dialog and its Main from it.
        /// </summary>
        readonly ViewerWorld world;
        public MistakeTests(ViewerWorld world) => this.world = world;

        [Fact]
        public void SecondQuitClickWhileAskingIsIgnored()
        {
            // A new button on its own GameObject, destroyed in the finally block, so no button
            // outlives the test.
            var button = new GameObject("QuitButton").AddComponent<QuitButton>();
            try
            {
                button.OnClick();
                // The first click's dialog is kept so the second click can be checked by
                // reference: the same object must still be the open dialog.
                var asking = world.Dialog;
                button.OnClick();
                Assert.Same(asking, world.Dialog);
                Assert.Equal("Terminate Dialog", asking.name);
            }
            finally
            {
                // Answering "no" to the Terminate question closes it, so the next test does not
                // start with a question open.
                world.Main.OnConfirmationNegativeAction((int)Main.DialogIdentity.Terminate);
                Object.Destroy(button.gameObject);
            }
        }

        [Fact]
        public void HelpOpenedTwiceGivesOneWindow()
        {
            try
            {
                // The private static "instance" field is read by reflection, because the check is
                // that both ShowWindow calls leave the very same window object there.
                var field = typeof(HelpManager).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                HelpManager.ShowWindow();
                var window = field.GetValue(null);
                HelpManager.ShowWindow();
                Assert.Same(window, field.GetValue(null));
                // After two frames, the window's HelpWindow component must be what
                // HelpWindow.Instance reports.
                Frames(2);
                Assert.Same(((GameObject)window).GetComponent<HelpWindow>(), HelpWindow.Instance);
            }
            finally { HelpManager.HideWindow(); Frames(1); }
        }

        [Fact]
        public void SameQualityLevelAgainDoesNothing()
        {
            try
            {
                QualityManager.SetQuality(QualityManager.QualityType.Medium);
                // Unity's level is forced to 5 behind the manager's back; if the second Medium
                // request were applied again, qualityLevel would no longer be 5.
                QualitySettings.SetQualityLevel(5);
                QualityManager.SetQuality(QualityManager.QualityType.Medium);
                Assert.Equal(5, QualitySettings.qualityLevel);
            }
            finally { QualityManager.SetQuality(QualityManager.QualityType.High); QualityManager.currentType = QualityManager.QualityType.None; }
        }

        // A second warning within 0.5 s is dropped; after 0.5 s the next is handled (here: quality at its lowest, so its dialog).
        [Fact]
        public void LowMemoryWithinHalfASecondIsIgnored()
        {
            // Ends with AnswerLowMemoryDialog once quality is at its lowest.
            LowMemoryTests.Alert();
            try
            {
                // 31 frames of 1/60 s is about 0.517 s, more than the 0.5 s window, so the first
                // warning below is handled.
                SmallToolsKit.MainFrames(31);
                QualityManager.SetQuality(QualityManager.QualityType.Medium);
                world.Main.OnLowMemory();
                world.Main.OnLowMemory();
                // Only one step down was taken, Medium to Low, and no dialog opened, so the second
                // warning was dropped.
                Assert.Equal(QualityManager.QualityType.Low, QualityManager.currentType);
                Assert.NotEqual("Low Memory Dialog", world.Dialog?.name);
                // 29 frames is about 0.483 s since the handled warning, still inside the window.
                // Two more frames make 0.517 s, so the window counts from the last handled
                // warning, not the last dropped one.
                SmallToolsKit.MainFrames(29);
                world.Main.OnLowMemory();
                Assert.NotEqual("Low Memory Dialog", world.Dialog?.name);
                SmallToolsKit.MainFrames(2);
                // Quality is already Low, so this handled warning opens the low-memory dialog,
                // which is answered here.
                world.Main.OnLowMemory();
                LowMemoryTests.AnswerLowMemoryDialog(world);
            }
            finally { QualityManager.SetQuality(QualityManager.QualityType.High); QualityManager.currentType = QualityManager.QualityType.None; }
        }
    }
}
