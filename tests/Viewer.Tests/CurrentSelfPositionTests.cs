using Assets.Scripts.Core;
using Assets.Scripts.Core.JsonData;
using UnityEngine;
using Xunit;

public class CurrentSelfPositionTests
{
    // 1F (floor 0.5 to 3.0): a 10 x 8 house plus a 4 x 4 annex as a second outline; 2F (3.0 to 5.8): 10 x 6.
    const string Plan = "{\"plan\":{\"owner_name\":\"山田\",\"owner_name_suffix\":\"様邸\",\"floors\":[" +
        "{\"floor\":1,\"floor_base\":0.5,\"floor_height\":2.5,\"num_of_coords\":[4,4],\"coords\":[0,0,10,0,10,8,0,8, 10,0,14,0,14,4,10,4]}," +
        "{\"floor\":2,\"floor_base\":3.0,\"floor_height\":2.8,\"num_of_coords\":[4],\"coords\":[0,0,10,0,10,6,0,6]}]}}";

    public CurrentSelfPositionTests() => CurrentSelfPosition.Register(JsonUtility.FromJson<JsonPlanData>(Plan));

    [Theory]
    [InlineData(5f, 1.5f, 4f, true, 0.5f)]
    [InlineData(5f, 3.0f, 4f, true, 3.0f)]     // on the 2F floor
    [InlineData(5f, 5.8f, 4f, false, 3.0f)]    // at the 2F ceiling: out, but still above the 2F floor
    [InlineData(5f, 4.0f, 7f, false, 0.5f)]    // above 1F only
    [InlineData(12f, 1f, 2f, true, 0.5f)]      // the annex (second outline)
    [InlineData(12f, 1f, 6f, false, 0f)]       // beside the annex: ground
    [InlineData(5f, 0.4f, 4f, false, 0f)]      // below the 1F floor
    public void InsideAndFloorLevel(float x, float y, float z, bool inside, float level)
    {
        var pos = new Vector3(x, y, z);
        Assert.Equal((inside, level), (CurrentSelfPosition.IsInside(pos), CurrentSelfPosition.CurrentFloorLevel(pos)));
    }

    [Fact]
    public void RegistryOfFloors()
    {
        Assert.True(CurrentSelfPosition.IsRegistered());
        Assert.Equal("山田様邸", CurrentSelfPosition.ownerName);
        Assert.Equal(new Vector3(7f, 3.15f, 4f), CurrentSelfPosition.CenterPos);
        Assert.True(CurrentSelfPosition.IsOnInsideArea(new Vector3(5, 100, 7), 1));
        Assert.False(CurrentSelfPosition.IsOnInsideArea(new Vector3(5, 100, 7), 2));
    }
}
