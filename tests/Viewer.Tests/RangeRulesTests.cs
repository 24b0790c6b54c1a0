/*
 * Checks that RangeFloat3 grows a box over the given points and starts a new one after Clear.
 */
using Assets.Scripts.Core.Utils;
using UnityEngine;
using Xunit;

public class RangeRulesTests
{
    [Fact]
    public void Float3ExpandGrowsBoxOverPoints()
    {
        var box = new RangeFloat3();
        foreach (var p in new[] { new Vector3(1, 2, 3), new Vector3(-1, 5, 3), new Vector3(4, 0, 3) })
        {
            // Copied to a local because Expand takes a ref, and a foreach variable cannot be
            // passed by ref.
            var pos = p;
            box.Expand(ref pos);
        }
        Assert.True(box.isValid);
        // x runs from −1 to 4 (centre 1.5, size 5), y from 0 to 5 (2.5, 5), and z stays 3 (size
        // 0).
        Assert.Equal(new Vector3(1.5f, 2.5f, 3), box.Center);
        Assert.Equal(new Vector3(5, 5, 0), box.Scale);
        Assert.Equal((-1f, 4f), (box.x.min, box.x.max));
        box.Clear();
        var q = new Vector3(7, 7, 7);
        box.Expand(ref q);                       // after Clear the next point starts a new box
        Assert.Equal(Vector3.zero, box.Scale);
        Assert.Equal(q, box.Center);
    }
}
