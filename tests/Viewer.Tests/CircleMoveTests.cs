using Assets.Scripts.CircleMove;
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Viewer.Tests.ViewScene;

namespace Viewer.Tests
{
    [Collection("Viewer")]
    public class CircleMoveTests
    {
        readonly ViewerWorld world;
        public CircleMoveTests(ViewerWorld world) { this.world = world; }

        // Starts a circle move from its button (span 2 s) with the camera 10 m beside the house centre; returns the centre and start.
        public static (Vector3 centre, Vector3 start) StartCircle()
        {
            Ensure();
            var c = CurrentSelfPosition.CenterPos.Value;
            Place(c + new Vector3(10, 2, 0), c);
            ViewerWorld.Frames(40);   // past the 0.5 s rest after an earlier run
            Press(Circle);
            return (c, Eye.transform.position);
        }

        [Fact]
        public void TurnsOnceAroundTheHouseCentre()
        {
            Load(world, new HouseData());
            var (c, start) = StartCircle();
            Assert.Equal(new Vector3(3, (0.5f + 3.3f + 2.8f) / 2, 2.5f), c);
            Assert.Equal((true, Selected), (CircleMoveMode.IsActive(), Circle.GetComponent<Image>().color));
            int frames = 0;
            for (; CircleMoveMode.IsActive() && frames < 50; frames++)
            {
                PlayerLoop.RunFrame(0.15f);   // -360·0.15/2 = -27° a frame
                var now = Eye.transform.position - c;
                if (frames == 0) Assert.InRange(Vector3.Distance(Quaternion.AngleAxis(-27, Vector3.up) * (start - c), now), 0f, 1e-3f);
                Assert.Equal(2f, now.y, 3);
                Assert.Equal(10f, new Vector2(now.x, now.z).magnitude, 3);
            }
            // 13 steps of 27° and the 9° left: once round, back at the start.
            Assert.Equal(14, frames);
            Assert.InRange(Vector3.Distance(start, Eye.transform.position), 0f, 1e-3f);
            Assert.NotEqual(Selected, Circle.GetComponent<Image>().color);
        }
    }
}
