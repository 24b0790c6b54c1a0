using System.Linq;
using System.Text;
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Viewer.Tests.ViewerWorld;
using static Viewer.Tests.ViewScene;

namespace Viewer.Tests
{
    [Collection("Viewer")]
    public class DanmenTests
    {
        readonly ViewerWorld world;
        public DanmenTests(ViewerWorld world) { this.world = world; }

        // Every part renderer carries the cut; back faces black only on the listed types (wall, floor: yes; glass "窓": no).
        void Cut(ShaderDanmenMode mode, float pos)
        {
            foreach (var r in world.Main.SceneData.scene.gameObject.GetComponentsInChildren<MeshRenderer>())
            {
                Assert.Equal((float)mode, r.material.GetFloat("_DanmenMode"));
                Assert.Equal(pos, r.material.GetFloat("_DanmenPos"), 4);
                Assert.Equal(mode == ShaderDanmenMode.None || r.name == "窓" ? 0f : 1f, r.material.GetFloat("_BlackOnBackside"));
            }
        }

        // Box x 0..6, y 0..5.6, z 0..5; floors at 0.5 and 3.3 (height 2.8) and an attic at 6.1; the front camera looks along +Z (front Back).
        [Fact]
        public void FloorAndSideCutsFromTheButtons()
        {
            Ensure();
            var house = new HouseData().With("camera.json", Cameras)
                .With("plan.json", "{\"plan\":{\"owner_name\":\"山田\",\"owner_name_suffix\":\"様邸\",\"floors\":[" + HouseData.PlanFloor(1, 0.5) + ","
                    + HouseData.PlanFloor(2, 3.3) + "," + HouseData.PlanFloor(3, 6.1).Replace("false", "true") + "]}}");
            house.With("components.json", Encoding.UTF8.GetString(house.Entries["components.json"]) + "\n" + HouseData.Component("3D立体(窓)",
                HouseData.Part("窓", "", 10003, HouseData.MeshPart("窓", "G1", (int)BuzaiType.ガラス, "1,1,0,2,1,0,2,2,0,1,2,0", "0,0,-1,0,0,-1,0,0,-1,0,0,-1"))));
            Load(world, house);
            var m = DanmenModeManager.Instance;

            Press(Danmen);
            Assert.Equal((true, DanmenMode.F1, "断面表示", LightShadows.None, Selected), (m.IsOn, m.Mode, Popup, RenderSettings.sun.shadows, Danmen.GetComponent<Image>().color));
            Cut(ShaderDanmenMode.YMax, 0.5f + 1.8f);
            Assert.Equal((5.6f - 2.3f) / 5.6f, DanmenSlider.value, 4);
            Assert.Equal(new[] { "F1", "F2", "小屋裏", "Forward", "Back", "Left", "Right" },
                DanmenModes.GetComponentsInChildren<Text>().Select(t => t.text));   // F4: no such floor

            Press(ModeButton<Button>(DanmenMode.F2));
            Cut(ShaderDanmenMode.YMax, 3.3f + 1.8f);
            Assert.True(MoveDone());
            Assert.Equal(new Vector3(3, 20, 2.4f), Eye.transform.position);   // the bird's-eye view

            DanmenSlider.value = 0.25f;
            Cut(ShaderDanmenMode.YMax, 5.6f - 5.6f * 0.25f);

            // Left of a house whose front is Back is world Right: cut from xmax, seen from +X.
            Press(ModeButton<Button>(DanmenMode.Left));
            Cut(ShaderDanmenMode.XMax, 6 - 6 * 0.25f);
            Assert.True(MoveDone());
            Assert.Equal((new Vector3(16, 1.5f, 2.5f), true), (Eye.transform.position, AoriHoseiMode.IsAoriEnabled()));   // side views levelled
            AoriHoseiMode.EnableAoriHosei(false);

            Press(Danmen);
            Assert.Equal((false, DanmenMode.None, "標準", LightShadows.Soft), (m.IsOn, m.Mode, Popup, RenderSettings.sun.shadows));
            Cut(ShaderDanmenMode.None, 0);
        }
    }
}
