using Assets.Scripts.CircleMove;
using Assets.Scripts.Core;
using Assets.Scripts.Danmen;
using Assets.Scripts.SolarSimulation;
using Assets.Scripts.Thumbnail;
using TouchScript;
using TouchScript.Pointers;
using UnityEngine;
using Xunit;
using static Viewer.Tests.ViewerWorld;
using static Viewer.Tests.ViewScene;

namespace Viewer.Tests
{
    // The view jobs' rules: the solar auto-play wrap and the harmless mistakes the code checks for.
    [Collection("Viewer")]
    public class ViewJobRulesTests
    {
        readonly ViewerWorld world;
        public ViewJobRulesTests(ViewerWorld world) { this.world = world; }

        // Forward 20:55 wraps to 4:00; backward from 4:05 (or 4:00) the code goes to "20:60" (21:00), then 20:55.
        [Fact]
        public void SolarAutoPlayWraps()
        {
            Load(world, new HouseData().With("region.json", SolarTests.Tokyo));
            var solar = SolarOperation.Instance;
            solar.enabled = true;
            try
            {
                string Step() { PlayerLoop.RunFrame(0.06f); return solar.informationArea.text.Substring(solar.informationArea.text.Length - 6); }
                ViewerWorld.Frames(1);
                SolarTime.value = 20 * 3600 + 50 * 60;
                solar.StartSimulation(1);
                Assert.Equal(new[] { "20時55分", "04時00分" }, new[] { Step(), Step() });
                SolarTime.value = 12 * 3600;   // ignored while playing
                Assert.Equal("04時05分", Step());
                solar.StopSimulation();
                solar.StartSimulation(-1);
                Assert.Equal(new[] { "20時60分", "20時55分" }, new[] { Step(), Step() });
                solar.StopSimulation();
            }
            finally { solar.enabled = false; }
        }

        // No camera.json: paging does nothing and a side cut keeps the camera; floors 3 and 4 do not exist: no buttons.
        [Fact]
        public void NoCameraSetAndMissingFloors()
        {
            Load(world, new HouseData());
            Assert.Null(As3DViewerThumbnailComposer.Instance.JsonCameraSet);
            Place(new Vector3(1, 2, -9), Vector3.zero);
            var popup = Popup;
            As3DViewerThumbnailComposer.Instance.ChangeToNextThambnail();
            Assert.Equal((popup, ""), (Popup, ThumbnailTests.Slots()));

            Press(Danmen);
            Assert.False(ModeButton<DanmenToolButton>(DanmenMode.F3).gameObject.activeSelf);
            Assert.False(ModeButton<DanmenToolButton>(DanmenMode.F4).gameObject.activeSelf);
            Press(ModeButton<UnityEngine.UI.Button>(DanmenMode.Back));
            Assert.Equal(ShaderDanmenMode.XMin, (ShaderDanmenMode)world.Main.SceneData.scene.gameObject.GetComponentInChildren<MeshRenderer>().material.GetFloat("_DanmenMode"));   // front falls back to Right (+X)
            ViewerWorld.Frames(5);
            Assert.Equal(new Vector3(1, 2, -9), Eye.transform.position);
            Press(Danmen);
        }

        // Clicks while a circle move runs, or within 0.5 s of its end, start nothing; any user input ends it.
        [Fact]
        public void CircleMoveClicksAndInput()
        {
            Load(world, new HouseData());
            CircleMoveTests.StartCircle();
            PlayerLoop.RunFrame(0.5f);
            Press(Circle);   // ignored: the run keeps its sum and ends on time
            Assert.True(ViewerWorld.RunUntil(() => !CircleMoveMode.IsActive(), 120));
            Press(Circle);
            Assert.False(CircleMoveMode.IsActive());
            ViewerWorld.Frames(40);
            Press(Circle);
            Assert.True(CircleMoveMode.IsActive());
            TouchManager.Instance.PressPointers(new Pointer());
            ViewerWorld.Frames(2);
            Assert.False(CircleMoveMode.IsActive());
        }
    }
}
