using System;
using Assets.Scripts.Core;
using Xunit;

public class SeasonDataTests
{
    // The sun's apparent ecliptic longitude (low-precision solar theory, about 0.01 degree).
    static double SunLongitude(DateTime utc)
    {
        double t = (utc.ToOADate() + 2415018.5 - 2451545.0) / 36525, rad = Math.PI / 180;
        double m = (357.52911 + 35999.05029 * t) * rad;
        double l = 280.46646 + 36000.76983 * t + (1.914602 - 0.004817 * t) * Math.Sin(m) + 0.019993 * Math.Sin(2 * m) + 0.000289 * Math.Sin(3 * m)
                   - 0.00569 - 0.00478 * Math.Sin((125.04 - 1934.136 * t) * rad);
        return (l % 360 + 360) % 360;
    }

    // The instant (JST) in the given month when the sun reaches the given longitude.
    static DateTime Crossing(int year, int month, double longitude)
    {
        Func<DateTime, double> ahead = jst => ((SunLongitude(jst.AddHours(-9)) - longitude) % 360 + 540) % 360 - 180;
        DateTime lo = new DateTime(year, month, 1), hi = lo.AddMonths(1);
        while ((hi - lo).TotalMinutes > 1) { var mid = lo.AddTicks((hi - lo).Ticks / 2); if (ahead(mid) < 0) lo = mid; else hi = mid; }
        return lo;
    }

    [Theory]
    [InlineData("春分", 3, 0)]
    [InlineData("夏至", 6, 90)]
    [InlineData("秋分", 9, 180)]
    [InlineData("冬至", 12, 270)]
    [InlineData("unknown", 3, 0)]   // anything else is the vernal equinox
    public void SeasonDayHoldsTheSolarTermInJapan(string season, int month, double longitude)
    {
        var date = new SeasonData.DATE(season);
        Assert.Equal((DateTime.Now.Year, month, 12, 0, 0, season), (date.year, date.month, date.hour, date.minute, date.second, date.season));
        // The term falls on that day in Japan time (15 minutes' slack, the accuracy of the solar theory above).
        var hours = (Crossing(date.year, month, longitude) - new DateTime(date.year, month, date.day)).TotalHours;
        Assert.InRange(hours, -0.25, 24.25);
    }
}
