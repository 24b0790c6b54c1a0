using System;
using Assets.Scripts.Core;
using Assets.Scripts.Core.JsonData;
using UnityEngine;
using Xunit;
using MODE = Assets.Scripts.Core.SolarSimulator.MODE;

public class SolarPositionTests
{
    const float Tilt = 23.44f;   // the sun's declination at the solstices

    // At solar noon the elevation is 90 - |lat - declination|, the sun due south (north south of the tropic); on the
    // equator at an equinox the sun runs along the east-west line, 15 degrees an hour (9:00 and 15:00 JST at 135E
    // are 3 h from noon less the equation of time, 7.5 min = 1.9 degrees then).
    [Theory]
    [InlineData(MODE.現在, "2018-06-21 12:00:00", 35f, 12, 90 - 35 + Tilt, 180f, 0.3f, 3f)]
    [InlineData(MODE.冬至, "2018-06-21 12:00:00", 35f, 12, 90 - 35 - Tilt, 180f, 0.3f, 1f)]   // the season replaces the user date
    [InlineData(MODE.現在, "2018-06-21 12:00:00", -35f, 12, 90 - 35 - Tilt, 0f, 0.3f, 1f)]
    [InlineData(MODE.春分, "none", 0f, 9, 45f - 1.9f, 90f, 0.5f, 1f)]    // solar time 8:52
    [InlineData(MODE.秋分, "none", 0f, 15, 45f - 1.9f, 270f, 0.5f, 1f)]   // solar time 15:07
    public void SunPositionForDateAndPlace(MODE mode, string date, float lat, int hour, float height, float direction, float tolH, float tolD)
    {
        SolarSimulator.Register(new JsonRegion { latitude = lat, longitude = 135f, date = date });
        var sun = SolarSimulator.Orientation(mode, hour, 0);
        Assert.InRange(sun.height, height - tolH, height + tolH);
        Assert.InRange(Math.Abs(((sun.direction - direction) % 360 + 540) % 360 - 180), 0f, tolD);
        Assert.InRange(sun.direction, 0f, 360f);
    }

    [Theory]
    [InlineData(0f, -0.866f, 0f)]    // north along +Z: the east lies along +X
    [InlineData(90f, 0f, 0.866f)]    // north along +X: the east lies along -Z
    public void LightPointsAwayFromSunInBuildingNorth(float north, float x, float z)
    {
        SolarSimulator.Register(new JsonRegion { latitude = 35, longitude = 135, date = "none", north = north });
        var light = SolarSimulator.PositionToQuaternion(new SolarSimulator.SUN_POSITION { height = 30, direction = 90 }) * Vector3.forward;
        Assert.Equal(x, light.x, 3);
        Assert.Equal(-0.5f, light.y, 3);
        Assert.Equal(z, light.z, 3);
    }
}
