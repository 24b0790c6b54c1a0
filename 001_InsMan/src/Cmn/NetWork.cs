/*
 * Network helpers shared by the installer. They give a 100-second default timeout, wrappers that
 * race a task against a delay, an ETag lookup and a reachability check for the license server.
 * Requests go through WebClientProxy, and failures are logged as non-error steps and returned as
 * an empty string or false.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace InsMan.Cmn
{
    public static class NetWork
    {
        /// <summary>
        /// 通信の既定のタイムアウト(WebClientの既定と同じ100秒)
        /// </summary>
        public static TimeSpan DefaultTimeout { get; } = TimeSpan.FromSeconds(100);

        /// <summary>
        /// Awaits the timeout check first, then awaits the task again to get its result, which is
        /// already complete by then.
        /// </summary>
        public static async Task<T> Timeout<T>(Task<T> task, TimeSpan timeout)
        {
            await Timeout((Task)task, timeout);
            return await task;
        }

        public static async Task Timeout(Task task, TimeSpan timeout)
        {
            // If the delay wins, a TimeoutException is thrown but the original task is not
            // cancelled and keeps running. Otherwise the task is awaited so that its own exception
            // surfaces.
            if (await Task.WhenAny(task, Task.Delay(timeout)) != task) throw new TimeoutException($"{timeout.TotalSeconds}秒以内に通信が終わりませんでした。");
            await task;
        }

        /// <summary>
        /// ファイルのETag(引用符なし)。取得できなければ空文字
        /// </summary>
        public static async Task<string> GetETagTaskAsync(string url)
        {
            try
            {
                using (var wc = new WebClientProxy())
                {
                    // 本体は読まずに閉じ、応答ヘッダーだけを使う
                    using (await Timeout(wc.OpenReadTaskAsync(url), DefaultTimeout)) { }
                    // For example, the header value "\"abc\"" becomes abc. A missing header gives
                    // an empty string.
                    return wc.ResponseHeaders?[HttpResponseHeader.ETag]?.Trim('"') ?? string.Empty;
                }
            }
            catch (Exception e)
            {
                Log.InstallStep($"{url}のETag取得失敗：{e.Message}", false);
                return string.Empty;
            }
        }

        /// <summary>
        /// ライセンスサーバーに接続できるか(HTTPの応答があれば接続できている)
        /// </summary>
        public static bool CheckWebliServer()
        {
            var url = Config.ServerApi(WebAPI.License);
            try
            {
                using (var wc = new WebClientProxy())
                using (wc.OpenRead(url)) return true;
            }
            catch (WebException e) when (e.Response != null)
            {
                // Any HTTP error response, such as 404, 500 or a proxy 407, still counts as
                // reachable. Only failures without a response, such as DNS or connection errors,
                // return false.
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep($"{url}へ接続できません：{e.Message}", false);
                return false;
            }
        }
    }
}
