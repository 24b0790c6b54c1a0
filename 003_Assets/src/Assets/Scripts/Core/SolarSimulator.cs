/*
 * Computes the sun's altitude and azimuth for a date and clock time at the registered building
 * location, and turns that position into a light rotation. Register stores the location, date and
 * north direction from region JSON. Orientation picks either that date or a fixed seasonal date
 * and converts month, day, hour and minute into Julian centuries with get_time_value. It then runs
 * the series formulas for solar longitude, right ascension, declination and hour angle.
 * PositionToQuaternion finally rotates the result by the registered north direction. All state is
 * static, and until Register runs Orientation uses the default location and date.
 */
using Assets.Scripts.Core.JsonData;
using System;
using UnityEngine;

namespace Assets.Scripts.Core
{
    /// <summary>
    /// 太陽位置を計算して、太陽光の向き(Quaternion)を返す
    /// </summary>
    public static class SolarSimulator
    {
        private static float cos_deg(float degree)
        {
            return Mathf.Cos(degree * Mathf.Deg2Rad);
        }
        private static float sin_deg(float degree)
        {
            return Mathf.Sin(degree * Mathf.Deg2Rad);
        }
        private static float atan2_deg(float y, float x)
        {
            return Mathf.Atan2(y, x) * Mathf.Rad2Deg;
        }
        private static float asin_deg(float x)
        {
            // Clamped because float rounding can push the argument just past ±1, where Asin would
            // return NaN.
            if (x > 1f) x = 1f;
            if (x < -1f) x = -1f;
            return Mathf.Asin(x) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Every calculation uses this year; only the month and day come from the chosen date.
        /// </summary>
        private static readonly int reference_year = 2018;
        private static float get_time_value(int year, int month, int day, int hour, int minute)
        {
            int yr, mth;
            // January and February are counted as months 13 and 14 of the previous year, so month
            // 1 of 2018 becomes month 13 of 2017.
            if (month > 2) {
                yr = year;
                mth = month;
            }
            else {
                yr = year - 1;
                mth = month + 12;
            }

            int c, a, b;
            float time, time_value_1, time_value_2;

            // c は year の上2桁
            c = yr / 100;
            // Century correction term; for yr 2018, c is 20 and a is 2 - 20 + 5 = -13.
            a = 2 - c + (c / 4);

            // time_value_1 は、year から days までによる
            b = (int)(365.25f * yr);
            // Day count for midnight of the date. For March 21 with yr 2018, b is 737074 and
            // (int)(30.6001 * 4) is 122, so 122 + 1720994.5 - 13 + 737074 + 21 gives 2458198.5.
            float time_value_0 = (int)(30.6001f * (mth + 1)) + 1720994.5f + a + b + day;

            // time_value_2 は、UTC による
            float c_1 = 57;
            // Fraction of a day: c_1 enters as seconds and is turned into minutes, then hours.
            // Nine hours are subtracted before dividing by 24, so the result is negative for early
            // hours, which still adds correctly to the day count.
            time = ((c_1 / 60 + minute) / 60 + hour - 9f) / 24;
            time_value_2 = time;

            //2000年数からの経過時間[math:T_n]
            float time_value = (time_value_0 + time_value_2 - 2451545f) / 36525f;
            // Dividing by 36525 gives centuries; March 21 at 12:00 gives about (2458198.63 -
            // 2451545) / 36525 ≈ 0.182.
            return time_value;
            //計算1～3 ここまで
        }

        public static string UserRegionName 
        { 
            get;
            private set;
        } = "未設定";
        /// <summary>
        /// Date used for the 現在 mode. It is declared before CurrentDate because static initializers
        /// run in textual order and CurrentDate copies it.
        /// </summary>
        private static SeasonData.DATE UserDate = SeasonData.Default;
        /// <summary>
        /// 任意の日付を指定する
        /// </summary>
        public static SeasonData.DATE CurrentDate { get; private set; } = UserDate;

        /// <summary>
        /// 登録された建物の場所
        /// </summary>
        private static LAND_POSITION UserRegion = new LAND_POSITION()
        {
            latitude = 36.558945f,
            longitude = 136.6525f
        };

        /// <summary>
        /// Geographic position in degrees; longitude feeds the hour angle, and latitude feeds the
        /// altitude and azimuth terms.
        /// </summary>
        public struct LAND_POSITION
        {
            public float latitude;     // 緯度
            public float longitude;    // 経度
        }
        /// <summary>
        /// 住宅情報を登録する
        /// </summary>
        public static void Register(JsonRegion user_data)
        {
            // A null argument resets the region name and date to their defaults but leaves the
            // stored location and north direction untouched.
            UserRegionName = user_data?.region ?? "未設定";
            // Expects a date such as "2018-03-21 12:30:00", which splits on '-', space and ':'
            // into six fields. Any other field count falls back to SeasonData.Default, and a
            // non-numeric field makes int.Parse throw FormatException.
            var date_split = user_data?.date.Split(new char[] { '-',' ', ':' });
            if ((user_data != null) && (date_split.Length == 6))
            {
                UserDate = new SeasonData.DATE() {
                    season = string.Empty,
                    year = int.Parse(date_split[0]),
                    month = int.Parse(date_split[1]),
                    day = int.Parse(date_split[2]),
                    hour = int.Parse(date_split[3]),
                    minute = int.Parse(date_split[4]),
                    second = int.Parse(date_split[5])
                };
            }
            else
            {
                UserDate = SeasonData.Default;
            }

            if (user_data != null)
            {
                UserRegion.latitude = user_data.latitude;
                UserRegion.longitude = user_data.longitude;
                var direction = user_data.north;
                // Turns the north angle in degrees into a horizontal unit vector: 0 gives (0, 0,
                // 1), and 90 gives (1, 0, 0) up to rounding.
                North = new Vector3(sin_deg(direction), 0, cos_deg(direction));
            }
        }
        /// <summary>
        /// These two return the hour and minute of the registered date; Orientation itself takes
        /// the time only from its arguments.
        /// </summary>
        public static int InitialUserHour()
        {
            return UserDate.hour;
        }
        public static int InitialUserMinute()
        {
            return UserDate.minute;
        }
        /// <summary>
        /// モード別に太陽位置を計算する
        /// </summary>
        public static SUN_POSITION Orientation(MODE mode, int hour, int minute)
        {
            // Reset first so that 現在 uses the registered date rather than the seasonal date from a
            // previous call.
            CurrentDate = UserDate;

            switch (mode) {
                case MODE.春分:
                    CurrentDate = SeasonData.VernalEquinox;
                    break;
                case MODE.夏至:
                    CurrentDate = SeasonData.SummerSolstice;
                    break;
                case MODE.秋分:
                    CurrentDate = SeasonData.AutumnEquinox;
                    break;
                case MODE.冬至:
                    CurrentDate = SeasonData.WinterSolstice;
                    break;
                case MODE.現在:
                    break;
            }
            // Only the month and day of the chosen date are used; its year and seconds are not,
            // and the time comes from the arguments.
            return Orientation(CurrentDate.month, CurrentDate.day, hour, minute, UserRegion.latitude, UserRegion.longitude);
        }
        /// <summary>
        /// 太陽位置を計算する
        /// </summary>
        private static SUN_POSITION Orientation(
            int month, int day, int hour, int minute, float latitude, float longitude)
        {
            float time_value = get_time_value(reference_year, month, day, hour, minute);

            SUN_POSITION result;
            // Clock time in hours with the same -9 shift that get_time_value applies; it is added
            // into the central time below.
            float time = (float)minute / 60 + hour - 9;

            LAND_POSITION land;
            land.latitude = latitude;
            land.longitude = longitude;

            //計算4～7
            float deg, obliquity, equinox_time, gv;
            //太陽の真の経度[math:L_⊙](単位：度)
            float sun_longitude_deg = 280.4659f + 36000.77f * time_value + 1.9147f * cos_deg(35999.05f * time_value + 267.52f) - 0.0048f * time_value * cos_deg(35999.05f * time_value + 267.52f) + 0.02f * cos_deg(71998.1f * time_value + 265.1f) + 0.002f * cos_deg(32964f * time_value + 158f) + 0.0018f * cos_deg(19f * time_value + 159f) + 0.0018f * cos_deg(445267f * time_value + 208f) + 0.0015f * cos_deg(45038f * time_value + 254f) + 0.0013f * cos_deg(22519f * time_value + 352f) + 0.0007f * cos_deg(65929f * time_value + 45f) + 0.0007f * cos_deg(3035f * time_value + 110f) + 0.0007f * cos_deg(9038f * time_value + 64f) + 0.0006f * cos_deg(33718f * time_value + 316f) + 0.0005f * cos_deg(155f * time_value + 118f) + 0.0005f * cos_deg(2281f * time_value + 221f) + 0.0004f * cos_deg(29930f * time_value + 48f) + 0.0004f * cos_deg(31557f * time_value + 161f);
            float sun_longitude_deg_calc_1 = sun_longitude_deg / 360;
            // Wraps the longitude into [0, 360), with the +1 keeping the fraction positive for
            // negative values. For example, -10 gives -0.0278, then 0.9722, then 350, and 370
            // gives 10.
            sun_longitude_deg_calc_1 = sun_longitude_deg_calc_1 - (int)sun_longitude_deg_calc_1 + 1;
            sun_longitude_deg = (sun_longitude_deg_calc_1 - (int)sun_longitude_deg_calc_1) * 360;
            //黄緯[math:β](単位：度)
            deg = 0;
            //地球太陽間距離[math:R](単位：AU)
            float sun_earth_dist_AU = 1.00014f * cos_deg(0 * time_value + 0) + 0.016706f * cos_deg(35999.05f * time_value + 177.53f) - 0.000042f * time_value * cos_deg(35999.05f * time_value + 177.53f) + 0.000139f * cos_deg(71998f * time_value + 175f) + 0.000031f * cos_deg(445267f * time_value + 298f) + 0.000016f * cos_deg(32964f * time_value + 68f) + 0.000016f * cos_deg(45038f * time_value + 164f) + 0.000005f * cos_deg(22519f * time_value + 233f) + 0.000005f * cos_deg(33718f * time_value + 226f);

            // Small longitude correction in degrees, divided by the distance just computed.
            gv = -0.005693f / sun_earth_dist_AU;
            //太陽の視黄経(章動意外の補正)
            equinox_time = -0.00478f * sin_deg(125.04f - 1934.1361f * time_value) + 0.00037f * sin_deg(200.93f + 72001.54f * time_value);

            // The corrected longitude is not wrapped again, which has no effect on the result
            // because it is used only inside sine and cosine.
            sun_longitude_deg = sun_longitude_deg + gv + equinox_time;

            //黄道傾斜角
            obliquity = 23.43929f - 0.01300417f * time_value;

            //赤緯[math:ε]と赤経[math:λ]日本のを表
            float delta_deg, alpha_deg;

            float delta_x = sin_deg(obliquity);
            float delta_y = cos_deg(obliquity);

            // Rotates from ecliptic to equatorial axes by the obliquity; with deg fixed at 0, the
            // sin_deg(deg) terms vanish.
            float alpha_x = cos_deg(deg) * cos_deg(sun_longitude_deg);
            float alpha_y = cos_deg(deg) * sin_deg(sun_longitude_deg) * delta_y - sin_deg(deg) * delta_x;
            float alpha_z = cos_deg(deg) * sin_deg(sun_longitude_deg) * delta_x + sin_deg(deg) * delta_y;

            // Right ascension in degrees, shifted into [0, 360).
            alpha_deg = atan2_deg(alpha_y, alpha_x);
            if (alpha_deg < 0) alpha_deg += 360f;

            // Declination from the z component over the horizontal length, giving a value in [-90,
            // 90].
            delta_deg = atan2_deg(alpha_z, Mathf.Sqrt(alpha_x * alpha_x + alpha_y * alpha_y));

            //中心時刻[math:D_e](単位：日)
            float central_time_day;
            central_time_day = 2400.0513f * time_value / 24;
            // Keeps the fractional part and adds 1, so the result stays positive even when
            // time_value is negative.
            central_time_day = central_time_day - (int)central_time_day + 1;

            //中央時刻[math:T_e](時-分-秒)
            float central_time_deg;
            central_time_deg = 6.697375f + central_time_day * 24 + 0.0000259f * time_value * time_value + time + equinox_time * delta_y / 360 * 24;

            central_time_day = central_time_deg / 24;
            // Reduced to hours within one day. The cast truncates toward zero, so a negative total
            // leaves a negative remainder, which the next line moves into [0, 24).
            central_time_deg = (central_time_day - (int)central_time_day) * 24;
            if (central_time_deg < 0) central_time_deg += 24;

            //時角[math:H](単位：度)
            float hour_angle;
            // Each degree term is first turned into hours (360 degrees = 24 h), then the sum in
            // hours is turned back into degrees; a sum of 2 h gives 30 degrees.
            hour_angle = (central_time_deg + (land.longitude / 360 * 24) - (alpha_deg / 360 * 24)) / 24 * 360;

            //計算7～
            //方位角[math:A](単位：度)
            float delta_azi_x, delta_azi_y, delta_azi_z;

            // Horizon-frame components from declination, hour angle and latitude; z is the sine of
            // the altitude, and x and y give the azimuth.
            delta_azi_x = -cos_deg(delta_deg) * sin_deg(hour_angle);
            delta_azi_y = sin_deg(delta_deg) * cos_deg(land.latitude) - cos_deg(delta_deg) * cos_deg(hour_angle) * sin_deg(land.latitude);
            delta_azi_z = sin_deg(delta_deg) * sin_deg(land.latitude) + cos_deg(delta_deg) * cos_deg(hour_angle) * cos_deg(land.latitude);

            result.height = asin_deg(delta_azi_z);
            // atan2 of (x, y) measures the azimuth from the y axis, and negative results are
            // shifted into [0, 360).
            result.direction = atan2_deg(delta_azi_x, delta_azi_y);
            if (result.direction < 0) result.direction += 360;

            return result;
        }
        /// <summary>
        /// 太陽光角度
        /// </summary>
        /// <remarks>
        /// height 高度
        /// direction 方位角
        /// </remarks>
        public struct SUN_POSITION
        {
            /// <summary>
            /// Altitude in degrees, from -90 to 90.
            /// </summary>
            public float height;
            /// <summary>
            /// Azimuth in degrees, from 0 up to but not including 360.
            /// </summary>
            public float direction;
        }
        /// <summary>
        /// 建物の方角
        /// </summary>
        private static Vector3 North = Vector3.back;
        /// <summary>
        /// 太陽光の向きを返す
        /// </summary>
        public static Quaternion PositionToQuaternion(SUN_POSITION position)
        {
            // Pitches by altitude and yaws by azimuth; bias then turns the result 180 degrees
            // about the vertical axis.
            var src = Quaternion.Euler(position.height, position.direction, 0f);
            var bias = Quaternion.Euler(0f, 180f, 0f);
            // Extra yaw from the north vector. The default Vector3.back gives atan2(-1, 0) = -90,
            // and minus 90 makes -180 degrees. A registered north of 0 gives 90 - 90 = 0, meaning
            // no extra turn.
            var dir_bias = Quaternion.AngleAxis(Mathf.Atan2(North.z, -North.x) * Mathf.Rad2Deg - 90, Vector3.up);
            // Applied right to left: src first, then bias, then dir_bias.
            return dir_bias * bias * src;
        }
        /// <summary>
        /// Date choice for Orientation: 現在 uses the registered date, and each other value uses its
        /// own fixed SeasonData date.
        /// </summary>
        public enum MODE
        {
            現在 = 0,
            春分 = 1,
            夏至 = 2,
            秋分 = 3,
            冬至 = 4
        }
    }
}
