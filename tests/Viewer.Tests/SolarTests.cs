/*
 * Loads a house whose region is Tokyo (latitude 35.681, longitude 139.767, north 30, date
 * 2018-12-22 noon) and turns on the solar simulation. It checks the information text, light
 * direction and intensity, and outdoor ambient colours, first for the summer solstice and then for
 * the house's own date. It then plays one step and turns the simulation off. The component is
 * disabled again in finally.
 */
using Assets.Scripts.Core;
using Assets.Scripts.SolarSimulation;
using UnityEngine;
using Xunit;
using static Viewer.Tests.ViewerWorld;
using static Viewer.Tests.ViewScene;

namespace Viewer.Tests
{
    [Collection("Viewer")]
    public class SolarTests
    {
        readonly ViewerWorld world;
        public SolarTests(ViewerWorld world) { this.world = world; }

        public const string Tokyo = "{\"region\":\"東京\",\"date\":\"2018-12-22 12:00:00\",\"latitude\":35.681,\"longitude\":139.767,\"north\":30}";

        // The light points away from the sun (elevation h, azimuth a), turned by the building's north (30°).
        static void Sun(SolarOperation solar, float h, float a)
        {
            // Euler(h, a + 180 + 30) tilts the light down by the elevation and turns it opposite
            // the sun, plus the building's 30° north, with a 0.3° tolerance.
            Assert.InRange(Vector3.Angle(Quaternion.Euler(h, a + 180 + 30, 0) * Vector3.forward, solar.directional_light.transform.forward), 0f, 0.3f);
            // Intensity is 1.3 × √sin h: at h = 30.7°, sin is about 0.5105, its root 0.7145, so
            // the intensity is about 0.929.
            Assert.Equal(1.3f * Mathf.Sqrt(Mathf.Sin(h * Mathf.Deg2Rad)), solar.directional_light.intensity, 2);
        }

        [Fact]
        public void SunOfTheSeasonAndOfTheHouseDate()
        {
            Load(world, new HouseData().With("region.json", Tokyo));
            var solar = SolarOperation.Instance;
            solar.enabled = true;
            try
            {
                // The camera is placed outside, because the ambient values checked below are the
                // outdoor ones.
                Place(new Vector3(20, 1.5f, -20), new Vector3(3, 1.5f, 2.5f));   // outside the house
                Press(Solar);
                Assert.Equal((true, "太陽光\nシミュレーション", true), (solar.IsOn, Popup, solar.option.activeSelf));
                Press(solar.option.transform.Find("夏至"));
                // The slider holds seconds of the day: 12 × 3600 = 43200 is noon.
                SolarTime.value = 12 * 3600;
                ViewerWorld.Frames(1);
                // Errors logged during the frame fail the test, with the errors listed as its
                // message.
                Assert.True(world.Errors.Count == 0, string.Join("\n", world.Errors));
                // The solstice day comes from SeasonData, so the expected text follows the year
                // the test runs in.
                var d = new SeasonData.DATE("夏至");
                Assert.Equal($"東京 夏至 {d.year}年{d.month:D2}月{d.day:D2}日 12時00分", solar.informationArea.text);
                Sun(solar, 77.2f, 198.3f);
                // Outside at noon: the ambient grey is 160/255, the ground 0.7 of it.
                Assert.Equal(160 / 255f, RenderSettings.ambientSkyColor.g, 4);
                Assert.Equal(0.7f * 160 / 255f, RenderSettings.ambientGroundColor.g, 4);

                Press(solar.option.transform.Find("現在"));
                ViewerWorld.Frames(1);
                // With no season chosen, the name between region and date is empty, which leaves
                // two spaces.
                Assert.Equal("東京  2018年12月22日 12時00分", solar.informationArea.text);
                Sun(solar, 30.7f, 185.5f);

                // Play: five minutes a step; stop keeps the time and the slider follows.
                solar.StartSimulation(1);
                // After StartSimulation(1), one frame of 0.06 s is one step of 300 s, moving 12:00
                // to 12:05.
                UnityEngine.PlayerLoop.RunFrame(0.06f);
                solar.StopSimulation();
                ViewerWorld.Frames(1);
                Assert.Equal((12 * 3600 + 300f, "東京  2018年12月22日 12時05分"), (SolarTime.value, solar.informationArea.text));
                // A second press turns the simulation off and hides its options.
                Press(Solar);
                Assert.False(solar.option.activeSelf);
            }
            finally { solar.enabled = false; }
        }
    }
}
