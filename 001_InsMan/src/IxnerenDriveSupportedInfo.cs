/*
 * Plain data classes for supported-version information. IxnerenDriveSupportedInfo pairs a header,
 * which holds the request, status and messages, with a body, which holds version and installer
 * details. Every value except version_id is kept as a string.
 */
#pragma warning disable S3459, S1104, S2346, S100
namespace InsMan
{
    /// <summary>
    /// 対応バージョン情報
    /// </summary>
    /// <remarks>治療家ドライブでのみ使用</remarks>
    public class IxnerenDriveSupportedHeaderInfo
    {
        #region public プロパティ

        /// <returns>リクエストに成功したかどうか</returns>
        public string request { get; set; } = string.Empty;

        /// <returns>リクエスト結果</returns>
        public string status { get; set; } = string.Empty;

        /// <returns>エラーメッセージ</returns>
        public string[] messages { get; set; } = null;

        #endregion
    }

    /// <summary>
    /// 対応バージョン情報
    /// </summary>
    /// <remarks>治療家ドライブでのみ使用</remarks>
    public class IxnerenDriveSupportedBodyInfo
    {
        #region public プロパティ

        /// <returns>主管ソフトのバージョンID</returns>
        public int version_id { get; set; }

        /// <returns>文字列で表した主管ソフトのバージョン</returns>
        public string client_ver { get; set; } = string.Empty;

        /// <returns>対応している主管ソフトのメジャーバージョン</returns>
        public string supported_as_major { get; set; } = string.Empty;

        /// <returns>対応している主管ソフトのメジャーバージョン名</returns>
        public string supported_as_major_name { get; set; } = string.Empty;

        /// <returns>
        /// 対応している主管ソフトのリリースアップバージョン
        /// <strong>対応している主管ソフトが存在しない場合はnull</strong>
        /// </returns>
        public string supported_as_rup { get; set; } = string.Empty;

        /// <returns>インストーラのURL</returns>
        public string installer_url { get; set; } = string.Empty;

        /// <returns>リリース日</returns>
        public string release_at { get; set; } = string.Empty;

        /// <returns>有効かどうか</returns>
        public string is_valid { get; set; } = string.Empty;

        #endregion
    }

    /// <summary>
    /// 対応バージョン情報
    /// </summary>
    /// <remarks>治療家ドライブでのみ使用</remarks>
    public class IxnerenDriveSupportedInfo
    {
        /// <summary>
        /// Neither part has an initializer, so both stay null until they are assigned.
        /// </summary>
        public IxnerenDriveSupportedHeaderInfo header { get; set; }
        public IxnerenDriveSupportedBodyInfo body { get; set; }
    }
}
#pragma warning restore S3459, S1104, S2346, S100
