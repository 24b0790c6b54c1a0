/*
 * Checks the steps that turn raw JSON arrays into vectors. Old action files become one unit per
 * action, and each array field yields the vectors that its first numbers make. View angles outside
 * the allowed range fall back to 60, and vectors are built only once.
 */
using System.Linq;
using Assets.Scripts.Core.JsonData;
using UnityEngine;
using Xunit;
using ViewPoint = Assets.Scripts.Core.JsonData.JsonColorChanges.JsonViewPoint;

public class JsonDataRulesTests
{
    [Theory]
    [InlineData("{\"ActionSet\":[{\"name\":\"a\"},{\"name\":\"b\"}]}", "a|b")]                         // old file: one unit per action
    [InlineData("{\"ActionData\":[{\"ActionUnit\":[{\"name\":\"a\"},{\"name\":\"b\"}]}]}", "a,b")]     // new file: kept as read
    public void KeepCompatibilityTurnsOldActionSetIntoUnits(string json, string units)
    {
        var data = JsonUtility.FromJson<JsonActionData>(json);
        data.KeepCompatibility();
        // Units are joined by | and the actions within a unit by a comma, so a|b means two units
        // of one action each.
        Assert.Equal(units, string.Join("|", data.ActionData.Select(u => string.Join(",", u.ActionUnit.Select(a => a.name)))));
    }

    [Fact]
    public void ActionNormalizeTakesFirstVectorOfEachArray()
    {
        var action = JsonUtility.FromJson<JsonActionData.JsonAction>(
            "{\"origin\":[1,2,3],\"axis_rotate\":[0,1,0,9,9,9],\"key_frames\":[{\"elapsed_rate\":0.5,\"translate\":[4,5,6],\"rotate\":[0,90,0]}]}");
        action.Normalize();
        Assert.Equal(new Vector3(1, 2, 3), action.vOrigin);
        // Only the first three numbers count: the trailing 9,9,9 is ignored.
        Assert.Equal(Vector3.up, action.vAxis_rotate);
        Assert.Equal(new Vector3(4, 5, 6), action.key_frames[0].vTranslate);
        Assert.Equal(new Vector3(0, 90, 0), action.key_frames[0].vRotate);
    }

    /// <summary>
    /// Both 20 and 160 are kept, so the range is inclusive; a value just outside either end gives
    /// 60.
    /// </summary>
    [Theory]
    [InlineData(19.9f, 60f)]
    [InlineData(20f, 20f)]
    [InlineData(160f, 160f)]
    [InlineData(160.1f, 60f)]
    public void ViewPointNormalizeResetsAngleOutside20To160(float angle, float expected)
    {
        var vp = new ViewPoint { position = new float[] { 1, 2, 3 }, to = new float[] { 0, 0, 0 }, up = new float[] { 0, 1, 0 }, viewing_angle = angle };
        vp.vto = Vector3.one;   // an existing vector is kept
        vp.Normalize();
        Assert.Equal(expected, vp.viewing_angle);
        Assert.Equal(new Vector3(1, 2, 3), vp.vposition);
        Assert.Equal(Vector3.one, vp.vto);
    }

    [Fact]
    public void MeshPartConvertBuildsVectorsOnceAndDropsArrays()
    {
        var part = new JsonMeshPart { positions = new float[] { 0, 1, 2, 3, 4, 5 }, uvs = new float[] { 0.5f, 1 } };
        // The second Convert finds the arrays already dropped and leaves the vectors as built.
        // With no normals array, vnormals stays null.
        part.Convert().Convert();
        Assert.Equal(new[] { new Vector3(0, 1, 2), new Vector3(3, 4, 5) }, part.vpositions);
        Assert.Equal(new[] { new Vector2(0.5f, 1) }, part.vuvs);
        Assert.Null(part.vnormals);
        Assert.Null(part.positions);

        var uv = new JsonCoordinates.JsonUVInfo { uvs = new float[] { 1, 2, 3, 4 } };
        uv.Normalize();
        uv.uvs = new float[] { 9, 9 };
        // The second Normalize keeps vuvs from the first call, so the new 9,9 array is never read.
        uv.Normalize();
        Assert.Equal(new[] { new Vector2(1, 2), new Vector2(3, 4) }, uv.vuvs);
    }
}
