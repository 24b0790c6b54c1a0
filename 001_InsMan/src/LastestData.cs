/*
 * Holds a version string and a download URL. LastestResponse wraps them under a body field.
 */
namespace InsMan
{
    /// <summary>
    /// 最新バージョン情報
    /// </summary>
    public class LastestData
    {
        #pragma warning disable S1104
        public string version = string.Empty;       //バージョン
        public string url = string.Empty;
        #pragma warning restore S1104
    }

    /// <summary>
    /// API応答データ
    /// </summary>
    public class LastestResponse
    {
        /// <summary>
        /// Null until it is assigned, so readers must check it before use.
        /// </summary>
        public LastestData body = null;
    }
}
