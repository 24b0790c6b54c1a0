/*
 * Runs an external updater executable from the app's base directory while a background overlay is
 * shown. CheckUpdate clears isDone and starts a coroutine that shows the overlay, starts a worker
 * thread and then polls isDone once per frame. The worker launches the updater, blocks until it
 * exits and sets isDone in a finally block, after which the coroutine hides the overlay.
 */
using Assets.Scripts.Core.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Assets.Scripts.Platform.SystemSettings
{
    /// <summary>
    /// アップデートユーティリティ
    /// 
    /// 【注意】WindowsSDKをPCにインストールする必要があります。
    /// https://developer.microsoft.com/ja-jp/windows/downloads/windows-sdk/
    /// 
    /// アップデートダイアログを表示させます。
    /// アプリケーションの更新を行うのはアプリケーションから呼び出されるアップデータです。
    /// </summary>
    public class UpdateManager : SingletonMonoBehaviour<UpdateManager>
    {
        private static readonly string c_updater_VR = "c_updater_VR.exe";

        public void CheckUpdate()
        {
            isDone = false;
            StartCoroutine(CheckUpdateAsync());
        }

        private IEnumerator CheckUpdateAsync()
        {
            try
            {
                // 背景表示
                ExAppBackground.Instance.Show();

                // The blocking WaitForExit runs off the main thread so frames keep updating while
                // the updater runs.
                new Thread(CheckUpdateThread).Start();
                while (!isDone)
                {
                    yield return null;
                }
            }
            finally
            {
                // 背景非表示
                ExAppBackground.Instance.Hide();
            }
        }
        /// <summary>
        /// Static, so it is shared by every instance; it is written by the worker thread and read
        /// by the coroutine on the main thread.
        /// </summary>
        static bool isDone = false;

        private void CheckUpdateThread()
        {
            using (var updater_exec_process = new System.Diagnostics.Process())
            {
                try
                {
                    updater_exec_process.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar + c_updater_VR;
                    // Started with no arguments and without CreateNoWindow.
                    updater_exec_process.Start();
                    updater_exec_process.WaitForExit();

                    return;
                }
                finally
                {
                    // Set in finally so the polling loop ends and the overlay is hidden even if
                    // starting the updater throws.
                    isDone = true;
                }
            }
        }
    }
}
