/*
 * Checks treasure-hunt data parsed with Unity's JsonUtility: its validity, its treasure count over
 * all floors, and that ready means valid with at least one treasure. It also checks how a
 * treasure's two-value pos maps onto Unity space.
 */
using Assets.Scripts.Core.JsonData;
using UnityEngine;
using Xunit;

public class JsonTreasureHuntDataTests
{
    [Theory]
    [InlineData("{}", true, 0)]                                                         // no floors: valid, nothing to find
    [InlineData("{\"floors\":[{\"floor_id\":1}]}", true, 0)]                             // floor without treasures
    [InlineData("{\"floors\":[{\"floor_id\":1,\"treasures\":[{\"pos\":[1,2]},{\"pos\":[1,2,3]}]}]}", false, 1)]   // a 3-value pos is invalid and not counted
    [InlineData("{\"floors\":[{\"floor_id\":1,\"treasures\":[{\"pos\":[1,2]},{\"pos\":[3,4]}]},{\"floor_id\":2,\"treasures\":[{\"pos\":[5,6]}]}]}", true, 3)]
    public void ReadyOnlyWhenAllValidAndSomethingToFind(string json, bool valid, int count)
    {
        var data = JsonUtility.FromJson<JsonTreasureHuntData>(json);
        Assert.Equal(valid, data.IsValid());
        Assert.Equal(count, data.GetTreasureCount());
        // Ready is asserted as valid && count > 0, so the first two rows, which are valid with
        // zero treasures, must not be ready.
        Assert.Equal(valid && count > 0, data.IsReady());
    }

    [Fact]
    public void TreasurePosMapsXzAndAddsBaseHeight()
    {
        var t = new JsonTreasureHuntData.Floor.Treasure { pos = new[] { 2.0, 5.0 }, height = 1 };
        // pos [2,5] becomes x=2 and z=5, and y is the base 3 plus height 1, which is 4.
        Assert.Equal(new Vector3(2, 4, 5), t.GetPosOnUnity(3f));
        Assert.False(new JsonTreasureHuntData.Floor.Treasure().IsValid());
    }
}
