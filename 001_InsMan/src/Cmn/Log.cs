/*
 * Records installer progress and reports it to the server. Every step line goes to InstallLog.
 * Error steps also go to ErrorLog, to an in-memory error cache and to a background POST to the log
 * API. All event methods share one LogData template that InitUserInfo builds; Post builds it on
 * first use if needed and clones it before filling in the event fields. Each send runs as a task
 * kept in posts so that WaitPostEnd can wait for them, and nothing is sent while
 * Offline.OfflineMode is set.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace InsMan.Cmn
{
    /// <summary>
    /// インストールの記録。手順はInstallLog、エラーはErrorLogへ書き、イベントとエラーはログAPIへ送る。
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Template for every posted event. An empty UniqKey marks it as not yet initialised, and
        /// Post checks that before its first send.
        /// </summary>
        private static LogData user = new LogData();
        /// <summary>
        /// Messages of the error steps since the last ClearCashError. Every access takes the lock
        /// on this list.
        /// </summary>
        private static readonly List<string> cashError = new List<string>();
        /// <summary>
        /// Send tasks are added here and never removed, so finished tasks stay in the list.
        /// </summary>
        private static readonly List<Task> posts = new List<Task>();

        public static void InitUserInfo(LogType type)
        {
            // The template is replaced as a whole. Id and Name are filled only after the login
            // load, so any event posted during that load is cloned without them.
            user = new LogData
            {
                Type = type,
                EnvName = Environment.MachineName,
                EnvDomain = Environment.UserDomainName,
                Ver = Config.GetInstallerVer(),
                UniqKey = InstallLog.MakeUniqKey()
            };
            // ログイン情報の読込もログを書くため、識別子を決めてから読む
            WebLi.LoadLoginUserInfo(out string id, out _, out string name);
            user.Id = id;
            user.Name = name;
        }

        public static void InstallStep(string msg, bool error = false, bool debugOnly = false)
        {
            // The line has the form "yyyy/MM/dd HH:mm:ss [ERROR] msg" plus a newline; the tag
            // appears only when error is true. debugOnly is passed through to InstallLog.
            string line = $"{DateTime.Now:yyyy/MM/dd HH:mm:ss} {(error ? "[ERROR] " : "")}{msg}{Environment.NewLine}";
            InstallLog.WriteInstallStep(line, debugOnly);
            // Non-error steps stop here: they are not written to ErrorLog, not cached and not
            // sent.
            if (!error) return;
            ErrorLog.Write(msg + Environment.NewLine);
            lock (cashError) cashError.Add(msg);
            Post(LogEvent.STEP, d => d.Error = msg);
        }

        public static bool ErrorExists()
        {
            lock (cashError) return cashError.Count > 0;
        }

        public static List<string> GetAllError()
        {
            // Returns a snapshot, so callers can iterate it without holding the lock while other
            // threads add errors.
            lock (cashError) return new List<string>(cashError);
        }

        public static void ClearCashError()
        {
            lock (cashError) cashError.Clear();
        }

        /// <summary>
        /// 子プロセス(Installation)が結果レポートへlogKeyで書いた手順を取り込む。errorなら全てエラー扱い
        /// </summary>
        public static void InstallationStep(string logKey, bool error)
        {
            // A step counts as an error if the report marked it so or if the caller passed error =
            // true.
            foreach (var step in InstallLog.ReadInstallationMsg(logKey)) InstallStep(step.Msg, step.Error || error);
        }

        public static void InstallStart() => Post(LogEvent.ALL_ST);
        public static void InstallEnd(string time) => Post(LogEvent.ALL_EN, d => d.TotalTime = time);
        /// <summary>
        /// The start events pass no time, so Of leaves TotalTime as an empty string for them.
        /// </summary>
        public static void DownloadStart(ProductShape product, DataShape data, string ver) => Post(LogEvent.DL_ST, Of(product, data, ver));
        public static void DownloadEnd(ProductShape product, DataShape data, string ver, string time) => Post(LogEvent.DL_EN, Of(product, data, ver, time));
        public static void ExtractStart(ProductShape product, DataShape data, string ver) => Post(LogEvent.EX_ST, Of(product, data, ver));
        public static void ExtractEnd(ProductShape product, DataShape data, string ver, string time) => Post(LogEvent.EX_EN, Of(product, data, ver, time));
        public static void AD1SettingCopyStart() => Post(LogEvent.AD_SETTING_ST);
        public static void AD1SettingCopyEnd() => Post(LogEvent.AD_SETTING_EN);
        public static void AD1BukkenCopyStart() => Post(LogEvent.AD_BUKEN_ST);
        public static void AD1BukkenCopyEnd() => Post(LogEvent.AD_BUKEN_EN);
        public static void AD1BukkenSkipCopyStart() => Post(LogEvent.AD_BUKENSKIP_ST);
        public static void AD1BukkenSkipCopyEnd() => Post(LogEvent.AD_BUKENSKIP_EN);

        /// <summary>
        /// 送信中のログを待つ(最長で通信の既定タイムアウトまで)
        /// </summary>
        public static void WaitPostEnd()
        {
            Task[] pending;
            // The list is copied under the lock so that Post can add new tasks while this method
            // waits.
            lock (posts) pending = posts.ToArray();
            // Returns once all copied tasks finish or the default timeout (100 s) runs out. Tasks
            // still running after the timeout keep going in the background.
            Task.WaitAll(pending, NetWork.DefaultTimeout);
        }

        private static Action<LogData> Of(ProductShape product, DataShape data, string ver, string time = "") => d =>
        {
            d.ProductShape = product;
            d.DataShape = data;
            d.Ver = ver;
            d.TotalTime = time;
        };

        private static void Post(LogEvent ev, Action<LogData>? set = null)
        {
            // Checked first, so offline runs never build the user info or touch the network.
            if (Offline.OfflineMode) return;
            if (string.IsNullOrEmpty(user.UniqKey)) InitUserInfo(LogType.Install);
            var data = user.Clone();
            data.Event = ev;
            // The optional callback fills event-specific fields on the cloned data, not on the
            // shared template.
            set?.Invoke(data);
            var task = Task.Run(() =>
            {
                try
                {
                    using (var wc = new WebClientProxy { Encoding = Encoding.UTF8 })
                    {
                        wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                        wc.UploadString(Config.ServerApi(WebAPI.Log), "POST", Json.MakeLogPostData(data));
                    }
                }
                catch (Exception e)
                {
                    // Written straight to InstallLog instead of through InstallStep, because an
                    // error step would call Post again and start another send.
                    InstallLog.WriteInstallStep($"{DateTime.Now:yyyy/MM/dd HH:mm:ss} ログ送信失敗：{e.Message}{Environment.NewLine}");
                }
            });
            // The task is registered after Task.Run, so it may already have finished by the time
            // it is added.
            lock (posts) posts.Add(task);
        }
    }
}
