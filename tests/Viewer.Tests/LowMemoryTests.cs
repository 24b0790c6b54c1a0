/*
 * Drives Main.OnLowMemory through its three outcomes in order in the shared viewer world. From
 * Medium quality it steps to Low and plays the alert. During a running load it cancels the load.
 * With a loaded house it clears SceneData. After each of the last two, the test answers the Low
 * Memory Dialog with OK. The finally block restores quality and runs frames before deleting the
 * zip.
 */
using Assets.Scripts;
using Assets.Scripts.Platform.Storage;
using Assets.Scripts.Quality;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Viewer.Tests.ViewerWorld;

namespace Viewer.Tests
{
    [Collection("Viewer")]
    public class LowMemoryTests
    {
        readonly ViewerWorld world;
        public LowMemoryTests(ViewerWorld world) => this.world = world;

        /// <summary>
        /// Set looks the field up by its exact name, NorimalAnimation. The alert GameObject needs
        /// an Animation and a Text because the test reads both.
        /// </summary>
        internal static LowMemoryAlert Alert() =>
            SmallToolsKit.One<LowMemoryAlert>("LowMemoryAlert", a => Set(a, "NorimalAnimation", new GameObject("Alert", typeof(Animation), typeof(Text))));

        internal static void AnswerLowMemoryDialog(ViewerWorld world)
        {
            // Fails unless the current dialog is the Low Memory Dialog, then presses its right
            // button.
            Assert.Equal("Low Memory Dialog", world.Dialog?.name);
            world.Press();
        }

        // Low memory lowers the quality one step with the alert; at the lowest it cancels a running load, else it clears the
        // house, each time with its dialog.
        [Fact]
        public void LowersQualityElseCancelsLoadElseClears()
        {
            var alert = (GameObject)Get(Alert(), "NorimalAnimation");
            var house = new HouseData().Write();
            try
            {
                SmallToolsKit.MainFrames(31);
                QualityManager.SetQuality(QualityManager.QualityType.Medium);
                world.Main.OnLowMemory();
                Assert.Equal(QualityManager.QualityType.Low, QualityManager.currentType);
                // The Low setting is asserted to be Unity quality level 0.
                Assert.Equal(0, QualitySettings.qualityLevel);
                Assert.Equal("●クオリティ自動調整", alert.GetComponent<Text>().text);
                Assert.True(alert.GetComponent<Animation>().isPlaying);

                SmallToolsKit.MainFrames(31);
                // These are the same two steps ViewerWorld.Load takes, but with no wait, so the
                // load is still running when OnLowMemory arrives.
                DataManager.ReplaceCADData(house);
                world.Main.OnDataReceived(DataManager.GetCADDataPath());
                Assert.True(world.Main.IsSceneDataLoading());
                world.Main.OnLowMemory();
                // The dialog appears on a later frame, so frames are run until it does.
                Assert.True(RunUntil(() => world.Dialog?.name == "Low Memory Dialog"));
                Assert.False(world.Main.IsReadySceneData);
                AnswerLowMemoryDialog(world);

                SmallToolsKit.MainFrames(31);
                // Loads the same zip fully this time, so OnLowMemory meets a ready scene.
                Assert.True(world.Load(house));
                world.Main.OnLowMemory();
                Assert.Null(world.Main.SceneData);
                Assert.False(world.Main.IsReadySceneData);
                AnswerLowMemoryDialog(world);
            }
            finally
            {
                QualityManager.SetQuality(QualityManager.QualityType.High);
                QualityManager.currentType = QualityManager.QualityType.None;
                // The zip is deleted only after these frames, because the cancelled loads close
                // the stored file on the following frames.
                Frames(10); // the cancelled loads end (and close the stored file) on the next frames, as in the player
                System.IO.File.Delete(house);
            }
        }
    }
}
