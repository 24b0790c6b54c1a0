/*
 * Reads camera sets from JSON and checks how they are split into thumbnail pages. Cameras are
 * sorted by type, then by floor in InternalFloorOrder, then by order, and chunked by the page size
 * passed to CreateViewPoint. Paging wraps in both directions, and SpecificFloor jumps to the first
 * page of a type. UpdateData may add an appearance camera cloned from the main view.
 */
using System;
using System.Linq;
using Assets.Scripts.Core.JsonData;
using UnityEngine;
using Xunit;
using VT = Assets.Scripts.Core.JsonData.JsonCamera.ViewType;

public class JsonCameraSetPagingTests
{
    /// <summary>
    /// Names each camera as type, floor and order, so a page's contents read as a list of names.
    /// The default target lies straight ahead of the position (0,1,-5).
    /// </summary>
    static string Cam(VT type, int order, string floor = "", string to = "0,1,0") =>
        $"{{\"type\":{(int)type},\"name\":\"{type}{floor}{order}\",\"order\":{order},\"floor_name\":\"{floor}\",\"position\":[0,1,-5],\"to\":[{to}],\"up\":[0,1,0]}}";

    static JsonCameraSet Load(params string[] cams) => JsonUtility.FromJson<JsonCameraSet>(
        "{\"InternalFloorOrder\":[\"1F\",\"2F\"],\"CameraSet\":[" + string.Join(",", cams) + "]}");

    static JsonCameraSet Sample() => Load(
        Cam(VT.UserReg, 2), Cam(VT.Inside, 0, "2F"), Cam(VT.Appearance, 1), Cam(VT.Inside, 1, "1F"), Cam(VT.MainVew, 0),
        Cam(VT.Inside, 0, "3F"),                       // floor not in InternalFloorOrder
        Cam(VT.Inside, 3, "1F", "0,-5,-5"),            // looks straight down: bird's eye
        Cam(VT.UserReg, 0), Cam(VT.Inside, 0, "1F"), Cam(VT.Appearance, 0), Cam(VT.UserReg, 1), Cam(VT.Inside, 2, "1F"));

    static string Names(JsonCamera[] page) => string.Join(",", page.Select(c => c.name));

    [Fact]
    public void PagesAreSortedByTypeFloorOrderAndChunked()
    {
        // With a page size of 2, the two appearance cameras make one page, the four inside cameras
        // make two and the three user cameras make two. The 3F camera, the bird's-eye Inside1F3
        // and the main view stay out of the pages.
        var set = Sample().CreateViewPoint(2);
        Assert.Equal(5, set.ThumbnailListCount);
        var seen = new[] { set.CurrentFloor() }.Concat(Enumerable.Range(0, 5).Select(_ => set.NextFloor()))
            .Select(p => set.CurrentFloorName() + ":" + Names(p));
        Assert.Equal(new[] {
            "外観:Appearance0,Appearance1", "1F:Inside1F0,Inside1F1", "1F:Inside1F2,Inside2F0",
            "ユーザー:UserReg0,UserReg1", "ユーザー2:UserReg2", "外観:Appearance0,Appearance1" }, seen);
        Assert.Equal("MainVew0", set.GetStartViewCamera().name);
    }

    [Fact]
    public void PreviousWrapsAndSpecificJumpsToFirstPageOfType()
    {
        var set = Sample().CreateViewPoint(2);
        // Going back from the first page wraps round to the last page.
        Assert.Equal("UserReg2", Names(set.PreviousFloor()));
        Assert.Equal("Inside1F0,Inside1F1", Names(set.SpecificFloor(VT.Inside)));
        Assert.Equal("Inside1F0,Inside1F1", Names(set.SpecificFloor(VT.MainVew)));   // no such page: stays
        Assert.Null(Load(Cam(VT.MainVew, 0)).CreateViewPoint(0));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void UpdateDataAddsHiddenAppearanceFromMainView(bool withAppearance)
    {
        var set = withAppearance ? Load(Cam(VT.MainVew, 0, "", "3,1,0"), Cam(VT.Appearance, 0)) : Load(Cam(VT.MainVew, 0));
        set.UpdateData(new Version(1, 0)).CreateViewPoint(5);
        var appearance = set.GetCameras(VT.Appearance).ToArray();
        Assert.Equal(withAppearance ? 2 : 0, appearance.Length);
        if (!withAppearance) return;
        Assert.Equal(new[] { 0, 1 }, appearance.Select(c => c.order));
        Assert.Equal(new Vector3(3, 1, 0), appearance[0].vto);        // cloned from the main view
        Assert.Equal("Appearance0", Names(set.CurrentFloor()));      // the added one stays out of the pages
    }
}
