/*
 * Builds noon dates for the four seasonal turning points in the current year. The DATE constructor
 * picks the month and the coefficients for the season name it is given and computes the day with
 * SolarTermCalculate. Any other name falls back to the 春分 values while keeping the given name, and
 * Default is built the same way as VernalEquinox. The static fields are set once, when the class
 * is first used, so their year is the clock's year at that moment.
 */
namespace Assets.Scripts.Core
{
    /// <summary>
    /// 季節の日付データ
    /// </summary>
    public static class SeasonData
    {
        /// <summary>
        /// 春分
        /// </summary>
        public static readonly DATE VernalEquinox = new DATE("春分");

        /// <summary>
        /// 夏至
        /// </summary>
        public static readonly DATE SummerSolstice = new DATE("夏至");

        /// <summary>
        /// 秋分
        /// </summary>
        public static readonly DATE AutumnEquinox = new DATE("秋分");

        /// <summary>
        /// 冬至
        /// </summary>
        public static readonly DATE WinterSolstice = new DATE("冬至");

        /// <summary>
        /// 既定値
        /// </summary>
        public static readonly DATE Default = new DATE("春分");

        /// <summary>
        /// 月日時分秒データ
        /// </summary>
        public struct DATE
        {
            /// <summary>
            /// 季節
            /// </summary>
            public string season;
            /// <summary>
            /// 年
            /// </summary>
            public int year;
            /// <summary>
            /// 月
            /// </summary>
            public int month;
            /// <summary>
            /// 日
            /// </summary>
            public int day;
            /// <summary>
            /// 時
            /// </summary>
            public int hour;
            /// <summary>
            /// 分
            /// </summary>
            public int minute;
            /// <summary>
            /// 秒
            /// </summary>
            public int second;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="season"></param>
            public DATE(string season)
            {
                //既定値ではシステム日付を利用する
                //システム日付の年をベース年とする
                var baseYear = System.DateTime.Now.Year;
                // season must not be null, because Equals is called on it; the names are matched
                // exactly.
                int baseDay = 0;

                //d:24節気の差分日数 a:公転周期の1年との差分日数　y:対象年の100年前との差分年数
                if (season.Equals("春分"))
                {
                    // With y - 1900 = 120: 21.4471 + 0.242194 * 120 - 30 = 20.51..., truncated to
                    // day 20 of month 3.
                    baseDay       = SolarTermCalculate(21.4471f, 0.242194f, baseYear);
                    month          = 3;
                }
                else if (season.Equals("夏至"))
                {
                    baseDay       = SolarTermCalculate(22.2724f, 0.24162602f, baseYear);
                    month          = 6;
                }
                else if (season.Equals("秋分"))
                {
                    baseDay       = SolarTermCalculate(23.8896f, 0.242032f, baseYear);
                    month          = 9;
                }
                else if (season.Equals("冬至"))
                {
                    baseDay       = SolarTermCalculate(22.6587f, 0.2427405f, baseYear);
                    month          = 12;
                }
                //規定値が指定された場合
                else
                {
                    // Unknown season names use the same coefficients and month as 春分.
                    baseDay       = SolarTermCalculate(21.4471f, 0.242194f, baseYear);
                    month          = 3;
                }

                this.season      = season;
                this.year        = baseYear;
                this.day         = baseDay;
                // The time is always 12:00:00.
                this.hour        = 12;  //12時
                this.minute      = 0;  
                this.second      = 0;
            }

            /// <summary>
            /// 二十四節気
            /// </summary>
            /// <param name="d"></param>
            /// <param name="a"></param>
            /// <param name="y"></param>
            /// <returns></returns>
            static int SolarTermCalculate(float d,float a,int y)
            {
                // (y - 1900) / 4 is integer division done before conversion to float, and the cast
                // truncates toward zero; with y - 1900 = 123 the subtracted term is 30, not 30.75.
                return (int)(d + a * (y - 1900) - (y - 1900) / 4);
            }
        }
    }
}
