/*
 * Checks the horizontal-direction helpers: turning a vector into one of four sides or None,
 * rotating a side given relative to a front into a world side, and reversing a side.
 */
using Assets.Scripts.Core;
using UnityEngine;
using Xunit;

public class HDirectionRulesTests
{
    /// <summary>
    /// The first case is about 3.4 degrees off +Z and still counts as Forward, while (1,0,1), at 45
    /// degrees, falls between two sides and gives None.
    /// </summary>
    [Theory]
    [InlineData(0.06f, 0f, 1f, HDirection.Forward)]     // within 5 degrees of +Z
    [InlineData(-1f, 0f, 0f, HDirection.Left)]
    [InlineData(-0.05f, 0f, -1f, HDirection.Back)]      // +177
    [InlineData(0.05f, 0f, -1f, HDirection.Back)]       // -177
    [InlineData(1f, -2f, 0f, HDirection.Right)]         // height is ignored
    [InlineData(1f, 0f, 1f, HDirection.None)]           // between sides
    [InlineData(0f, -1f, 0f, HDirection.None)]          // straight down: no horizontal direction
    public void VectorToSide(float x, float y, float z, HDirection expected)
        => Assert.Equal(expected, new Vector3(x, y, z).ToHDirection());

    [Theory]
    [InlineData(HDirection.Forward, HDirection.Left, HDirection.Left)]
    [InlineData(HDirection.Back, HDirection.Left, HDirection.Right)]
    [InlineData(HDirection.Left, HDirection.Right, HDirection.Forward)]
    [InlineData(HDirection.Right, HDirection.Forward, HDirection.Right)]
    [InlineData(HDirection.Right, HDirection.Left, HDirection.Forward)]
    public void RotateTurnsRelativeSideIntoWorldSide(HDirection front, HDirection dir, HDirection expected)
    {
        Assert.Equal(expected, front.Rotate(dir));
        // the same turn done on vectors: dir's vector rotated as far as front is from Forward
        var turned = Quaternion.LookRotation(front.ToVector3()) * dir.ToVector3();
        Assert.Equal(expected, turned.ToHDirection());
    }

    [Theory]
    [InlineData(HDirection.Forward, HDirection.Back)]
    [InlineData(HDirection.Left, HDirection.Right)]
    public void ReverseIsHalfTurn(HDirection dir, HDirection expected) => Assert.Equal(expected, dir.Reverse());
}
