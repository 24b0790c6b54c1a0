/*
 * Holds the fields of one log entry: login, machine, product version, error and step details. The
 * enum values are written by name when serialized with Json.NET, and the string properties default
 * to empty rather than null. Clone builds an independent instance by copying each of the fifteen
 * properties one by one.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace InsMan.Cmn
{
    /// <summary>
    /// ログデータ保管クラス。ログの出力元データはこのクラスにまとめる。
    /// ログを出力する順番はインターフェイスに従う。
    /// </summary>
    public class LogData
    {
        /// <summary>
        /// StringEnumConverter makes Json.NET write the enum member's name instead of its integer.
        /// The log text then reads as names, and it does not depend on the enum's numbering.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public LogType   Type      { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public LogEvent  Event     { get; set; }

        public DataShape    DataShape   { get; set; }
        public ProductShape ProductShape { get; set; }



        // ログイン情報
        public string Id   { get; set; } = string.Empty;
        public string Pass { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;

        // 端末情報
        public string EnvName    { get; set; } = string.Empty;   // Environment.MachineName
        public string EnvDomain  { get; set; } = string.Empty;   // Environment.UserDomainName

        // 製品バージョン
        public string Ver        { get; set; } = string.Empty;

        // エラー情報
        public string TotalTime  { get; set; } = string.Empty;
        public string UniqKey    { get; set; } = string.Empty;   // 識別子^（コロン）を含まない
        public string Error      { get; set; } = string.Empty;   // 発生したエラーメッセージ。^（コロン）を含まない

        public string Step       { get; set; } = string.Empty;   // 処理ステップ。ログの種類によって別の意味を持つ場合も有る
        public string AntiProduct { get; set; } = string.Empty;  // 阻害していたアプリケーション名

        /// <summary>
        /// Copies member by member into a fresh object. The copy's Step, Error or other fields can
        /// then be changed without touching the source. String properties share the same immutable
        /// instances.
        /// </summary>
        public LogData Clone()
        {
            LogData data = new LogData()
            {
                Type        = this.Type,
                Event       = this.Event,

                Id          = this.Id,
                Pass        = this.Pass,
                Name        = this.Name,

                DataShape   = this.DataShape,
                ProductShape          = this.ProductShape,
                EnvName     = this.EnvName,
                EnvDomain   = this.EnvDomain,
                Ver         = this.Ver,
                TotalTime   = this.TotalTime,
                UniqKey     = this.UniqKey,
                Error       = this.Error,
                Step = this.Step,
                AntiProduct = this.AntiProduct,

            };

            return data;
        }
    }
}
