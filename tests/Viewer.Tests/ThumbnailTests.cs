using System.Linq;
using Assets.Scripts.Thumbnail;
using VT = Assets.Scripts.Core.JsonData.JsonCamera.ViewType;
using TMPro;
using UnityEngine;
using Xunit;
using static Viewer.Tests.ViewerWorld;
using static Viewer.Tests.ViewScene;

namespace Viewer.Tests
{
    [Collection("Viewer")]
    public class ThumbnailTests
    {
        readonly ViewerWorld world;
        public ThumbnailTests(ViewerWorld world) { this.world = world; }

        // The shown slots' labels.
        public static string Slots() => string.Join(",", Strip.Cast<Transform>().Where(s => s.gameObject.activeSelf)
            .Select(s => s.GetComponentInChildren<TextMeshProUGUI>().text));

        [Fact]
        public void PagesFromCameraJsonAndACameraMove()
        {
            // A camera with no position is left out; the others page as before.
            Load(world, new HouseData().With("camera.json", Cameras.Replace("]}", "," + Cam(VT.Appearance, "位置なし", "", "3,1.5,2.5", 3) + "]}")));
            Assert.True(MoveDone());
            Assert.Equal(new Vector3(3, 3, -12), Eye.transform.position);   // the main view
            // 2 slots: Appearance (the bird's-eye view left out), Inside by floor order, UserReg (the paging rules: JsonCameraSetPagingTests).
            Assert.Equal(("1/3", "外観正面,外観右"), (Indicator.text, Slots()));
            Press(InsideGroup);
            Assert.Equal(("2/3", "リビング,寝室", "1F"), (Indicator.text, Slots(), Popup));

            // リビング: from (2,1.5,2) towards +X; its angle 200 is out of range, so 60.
            Press(Strip.GetChild(0));
            Assert.Equal("リビング", Popup);
            Assert.True(MoveDone());
            Assert.Equal((new Vector3(2, 1.5f, 2), 60f), (Eye.transform.position, Eye.fieldOfView));
            Assert.InRange(Vector3.Angle(Vector3.right, Eye.transform.forward), 0f, 0.01f);
        }
    }
}
