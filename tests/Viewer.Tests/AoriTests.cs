/*
 * Checks the Aori button on a loaded house. Switching it on levels the camera to zero pitch while
 * keeping its yaw and position, and shifts the projection vertically by the old pitch. Switching
 * it off resets the projection and restores the pitch.
 */
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Viewer.Tests.ViewerWorld;
using static Viewer.Tests.ViewScene;

namespace Viewer.Tests
{
    /// <summary>
    /// Tests in the "Viewer" collection share one ViewerWorld, and xUnit runs them one after
    /// another.
    /// </summary>
    [Collection("Viewer")]
    public class AoriTests
    {
        readonly ViewerWorld world;
        public AoriTests(ViewerWorld world) { this.world = world; }

        /// <summary>
        /// Unity reports Euler angles from 0 to 360; this maps 335 to -25, so a pitch can be
        /// checked against a signed range.
        /// </summary>
        static float Signed(float degrees) => degrees > 180 ? degrees - 360 : degrees;

        [Fact]
        public void LevelsTheCameraAndShiftsTheProjection()
        {
            Load(world, new HouseData());
            Place(new Vector3(10, 8, -10), new Vector3(3, 1.5f, 2.5f));
            var t = Eye.transform;
            var (position, pitch, yaw) = (t.position, Signed(t.eulerAngles.x), t.eulerAngles.y);
            // The pitch is positive because the eye at height 8 looks down at a target at height
            // 1.5.
            Assert.InRange(pitch, 20f, 30f);   // looking down

            Press(Aori);
            ViewerWorld.Frames(1);
            Assert.Equal((true, "あおり補正\nON", Selected), (AoriHoseiMode.IsAoriEnabled(), Popup, Aori.GetComponent<Image>().color));
            Assert.Equal(0f, Signed(t.eulerAngles.x), 3);
            Assert.Equal(yaw, t.eulerAngles.y, 3);
            Assert.Equal(position, t.position);
            // Screen 1920×1080, fov 60, near 0.3, far 1000.
            float f = Mathf.Tan(30 * Mathf.Deg2Rad), n = 0.3f, F = 1000;
            var p = Eye.projectionMatrix;
            // p[1,2] = tan(-pitch)/f is the vertical lens shift that keeps the old view with a
            // level camera; the other entries are a plain 60° perspective scaled by 1080/1920 on
            // x.
            Assert.Equal(new[] { 1080f / 1920 / f, 1 / f, Mathf.Tan(-pitch * Mathf.Deg2Rad) / f, -(F + n) / (F - n), -2 * F * n / (F - n), -1, 0 },
                new[] { p[0, 0], p[1, 1], p[1, 2], p[2, 2], p[2, 3], p[3, 2], p[0, 2] }, new FloatNear(1e-4f));

            Press(Aori);
            Assert.Equal((false, "あおり補正\nOFF", 0f), (AoriHoseiMode.IsAoriEnabled(), Popup, Eye.projectionMatrix[3, 2]));   // projection reset
            Assert.Equal(pitch, Signed(t.eulerAngles.x), 3);
            Assert.Equal(yaw, t.eulerAngles.y, 3);
        }
    }

    sealed class FloatNear : System.Collections.Generic.IEqualityComparer<float>
    {
        readonly float tolerance;
        public FloatNear(float tolerance) { this.tolerance = tolerance; }
        public bool Equals(float a, float b) => System.Math.Abs(a - b) <= tolerance;
        /// <summary>
        /// A constant hash leaves every comparison to Equals and its tolerance.
        /// </summary>
        public int GetHashCode(float v) => 0;
    }
}
