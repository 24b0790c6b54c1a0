/*
 * Static wrappers over UnityEngine.Debug that prefix each message with its level tag; Warning and
 * Error go to Unity's warning and error logs. ShowInfo logs the title and then one line per entry,
 * e.g. title Env with os=Win logs [INF]Env, a newline, then os : Win.
 */
using System.Collections.Generic;
using System.Linq;

namespace DebugWindow
{
    /// <summary>
    /// ログ出力（UnityEngine.Debug に書く）
    /// </summary>
    public static class Logging
    {
        public static void Debug(string message) => UnityEngine.Debug.Log("[DBG]" + message);

        public static void Info(string message) => UnityEngine.Debug.Log("[INF]" + message);

        public static void Warning(string message) => UnityEngine.Debug.LogWarning("[WRN]" + message);

        public static void Error(string message) => UnityEngine.Debug.LogError("[ERR]" + message);

        /// <summary>
        /// 題名と項目の一覧を情報として出す
        /// </summary>
        public static void ShowInfo(string title, Dictionary<string, string> info)
            => UnityEngine.Debug.Log("[INF]" + title + string.Concat(info.Select(i => "\n" + i.Key + " : " + i.Value)));
    }
}
