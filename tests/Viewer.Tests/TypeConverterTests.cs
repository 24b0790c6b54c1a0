/*
 * Checks ArrayToVector3 and ArrayToVector2: values group into vectors in order, an empty array
 * gives none, and a length that does not divide by 3 or 2 throws ArgumentException.
 */
using System;
using Assets.Scripts.Core.Utils;
using UnityEngine;
using Xunit;

public class TypeConverterTests
{
    [Fact]
    public void FloatsBecomeVectorsInOrderWholeVectorsOnly()
    {
        Assert.Equal(new[] { new Vector3(1, 2, 3), new Vector3(4, 5, 6) }, new float[] { 1, 2, 3, 4, 5, 6 }.ArrayToVector3());
        Assert.Equal(new[] { new Vector2(1, 2), new Vector2(3, 4), new Vector2(5, 6) }, new float[] { 1, 2, 3, 4, 5, 6 }.ArrayToVector2());
        Assert.Empty(new float[0].ArrayToVector3());
        Assert.Throws<ArgumentException>(() => new float[] { 1, 2, 3, 4 }.ArrayToVector3());
        Assert.Throws<ArgumentException>(() => new float[] { 1, 2, 3 }.ArrayToVector2());
    }
}
