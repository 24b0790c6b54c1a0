/*
 * Shows native open and save file dialogs by launching an external helper executable and reading
 * the chosen path back through a named shared-memory block. Each public entry point clears isDone
 * and response, disposes the previous subscription and starts a UniRx coroutine. The coroutine
 * shows a background, starts a worker thread and polls isDone once per frame. The worker creates
 * the mapping, runs the helper with the mapping name, waits for it to exit, decodes up to 1024
 * chars into response and finally sets isDone. The coroutine then yields response, or
 * string.Empty; select callers treat empty as cancel, and save passes it to the callback.
 */
using Assets.Scripts.Core.Utils;
using System;
using System.Collections;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;
using UniRx;
using UnityEngine;

namespace Assets.Scripts.Platform.Storage
{
    /// <summary>
    /// ファイルアクセスユーティリティ
    /// 
    /// 【注意】WindowsSDKをPCにインストールする必要があります。
    /// https://developer.microsoft.com/ja-jp/windows/downloads/windows-sdk/
    /// 
    /// ・オプション
    /// ・--warn   :ファイル存在チェック
    /// ・--save   :保存ダイアログで使用
    /// ・--select :読込みダイアログで使用
    /// </summary>
    public class FileAccessForWin : SingletonMonoBehaviour<FileAccessForWin>
    {
        /// <summary>
        /// Static; SelectFilePic and SelectFileBytes set it before starting the worker, and
        /// SelectFileThread appends it as the last helper argument; SaveFileThread does not use it.
        /// </summary>
        private static string OptionFileType;

        /// <summary>
        /// ファイルパラメータ受け渡し
        /// 　アプリケーションのメモリでは外部プロセスからのアクセスができないため
        ///   共有メモリ経由でアクセスする
        /// </summary>
        MemoryMappedFile share_mem = null;
        /// <summary>
        /// share_mem and accessor are created on the worker thread and released by
        /// InitializeSharedMemory both before a new mapping is made and right after the path is
        /// read.
        /// </summary>
        MemoryMappedViewAccessor accessor = null;

        private static readonly string OptionSeparator = " ";
        private static readonly string OptionSharedMemory = "-m";
        private static readonly string SharedMemoryName = "Shared_file_path";
        private static readonly string OptionSelectFile = "--select";
        private static readonly string OptionSaveFile = "--save";

        /// <summary>
        /// Resolved against AppDomain.CurrentDomain.BaseDirectory when the process is started.
        /// </summary>
        private static string FileAccessPlugin = "WinFileAccess.exe";

        /// <summary>
        /// Static; SaveFile adds its callback, and the subscription clears every handler after one
        /// invocation, so each registered callback fires at most once.
        /// </summary>
        public static event Action<string> OnCompleted = null;

        private IDisposable fileAccessDisposable = null;

        /// <summary>
        /// Shared between the main thread, which polls it, and the worker thread, which sets it in
        /// a finally block so the poll ends even if the worker throws.
        /// </summary>
        private bool isDone;
        private string response;

        public void SelectFilePic()
        {
            //"--image:画像ファイル，--sv：物件情報ファイル［未実装］
            OptionFileType = "--image";

            isDone = false;
            response = null;

            // Disposing the earlier subscription means its handler no longer receives a result
            // from a dialog that is being replaced.
            fileAccessDisposable?.Dispose();
            fileAccessDisposable = null;

            fileAccessDisposable = Observable.FromCoroutineValue<string>((tokenSource) => SelectFileAsync()).Subscribe((filePath) =>
            {
                // Empty means nothing was chosen: ReadAsFilePath returns Empty for a buffer of
                // only NUL chars, and the coroutine turns a null response into Empty.
                if (filePath == string.Empty)
                {
                    Main.Instance.OnCancel();
                    return;
                }

                BackgroundImageChange.Instance.SpriteFromFile(filePath); //壁紙読み込み
            });
        }

        /// <summary>
        /// ファイルを選択する
        /// 
        /// ファイルが選択されて処理完了
        /// 選択したファイルを住宅データとして読み込む
        /// 
        /// 注意：
        /// ダイアログ表示後、前面に表示するためにダイアログの登場演出はなくなりました。
        /// </summary>
        public void SelectFileBytes()
        {
            // 3D住宅 --sv:3D住宅ファイル
            OptionFileType = "--sv";

            isDone = false;
            response = null;

            fileAccessDisposable?.Dispose();
            fileAccessDisposable = null;

            fileAccessDisposable = Observable.FromCoroutineValue<string>((tokenSource) => SelectFileAsync()).Subscribe((filePath) =>
            {
                if (filePath == string.Empty)
                {
                    Main.Instance.OnCancel();
                    return;
                }

                // CADデータ置き換え
                DataManager.ReplaceCADData(filePath);
                // データ読み込み
                Main.Instance.OnDataReceived(DataManager.GetCADDataPath());
            });
        }

        private IEnumerator SelectFileAsync()
        {
            try
            {
                // 背景表示
                ExAppBackground.Instance.Show();

                // The blocking WaitForExit runs on this thread, so the main thread keeps rendering
                // frames while the dialog is open.
                new Thread(SelectFileThread).Start();
                while (!isDone)
                {
                    yield return null;
                }

                // With FromCoroutineValue, yielding null only waits a frame, so this string is the
                // value the subscriber receives; a null response, as when the worker threw before
                // assigning it, becomes Empty.
                yield return response ?? string.Empty;
            }
            finally
            {
                // 背景非表示
                ExAppBackground.Instance.Hide();
            }
        }

        /// <summary>
        /// ファイル選択ダイアログ処理スレッド
        /// </summary>
        private void SelectFileThread()
        {
            try
            {
                // Frees any mapping left from an earlier dialog first, because on Windows
                // MemoryMappedFile.CreateNew throws if a mapping with this name still exists.
                InitializeSharedMemory();

                // 2048 bytes: room for the 1024 UTF-16 chars read back below.
                share_mem = CreateSharedMemory(2048);
                // The view covers the whole mapping, starting at offset 0.
                accessor = share_mem.CreateViewAccessor();

                using (var FileAccessScript_exec_process = new System.Diagnostics.Process())
                {
                    //WinFileAccess（バイナリ）
                    FileAccessScript_exec_process.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar + FileAccessPlugin;
                    FileAccessScript_exec_process.StartInfo.CreateNoWindow = true;
                    // Builds "-m Shared_file_path --select " followed by OptionFileType, for
                    // example "-m Shared_file_path --select --image".
                    FileAccessScript_exec_process.StartInfo.Arguments = OptionSharedMemory + OptionSeparator +
                                                                        SharedMemoryName + OptionSeparator +
                                                                        OptionSelectFile + OptionSeparator +
                                                                        OptionFileType;
                    FileAccessScript_exec_process.Start();

                    // The shared memory is read only after the helper process has exited.
                    FileAccessScript_exec_process.WaitForExit();

                    //ファイル名を共有メモリから読み取る
                    char[] buffer = new char[1024];
                    // 1024 chars at 2 bytes each fill the 2048-byte mapping exactly.
                    accessor.ReadArray(0, buffer, 0, 1024);
                    string result = ReadAsFilePath(buffer);
                    // Releases the mapping straight away so the name is free for the next dialog.
                    InitializeSharedMemory();
                    // Assigned before the finally sets isDone, so the polling coroutine finds
                    // response already filled.
                    response = result;

                    return;
                }
            }
            finally
            {
                isDone = true;
            }
        }

        /// <summary>
        /// ファイルを保存する
        /// 
        /// 保存場所が決定されて処理完了
        /// 引数のコールバック関数を呼び出す
        /// </summary>
        /// <param name="onCompleted">保存先のファイルパスを受け取るコールバック関数</param>
        public void SaveFile(Action<string> onCompleted)
        {
            // Added before the dialog opens; the handler below invokes it and then clears the
            // event.
            OnCompleted += onCompleted;
            isDone = false;
            response = null;

            fileAccessDisposable?.Dispose();
            fileAccessDisposable = null;

            fileAccessDisposable = Observable.FromCoroutineValue<string>((tokenSource) => SaveFileAsync()).Subscribe((filePath) =>
            {
                // Receives the chosen save path, or string.Empty when nothing was chosen.
                OnCompleted?.Invoke(filePath);
                OnCompleted = null;
            });
        }

        private IEnumerator SaveFileAsync()
        {
            try
            {
                // 背景表示
                ExAppBackground.Instance.Show();

                new Thread(SaveFileThread).Start();
                while (!isDone)
                {
                    yield return null;
                }

                yield return response ?? string.Empty;
            }
            finally
            {
                // 背景非表示
                ExAppBackground.Instance.Hide();
            }
        }

        /// <summary>
        /// ファイル保存ダイアログ処理スレッド
        /// </summary>
        private void SaveFileThread()
        {
            try
            {
                InitializeSharedMemory();

                share_mem = CreateSharedMemory(2048);
                accessor = share_mem.CreateViewAccessor();

                using (var FileAccessScript_exec_process = new System.Diagnostics.Process())
                {
                    //WinFileAccess（バイナリ）
                    FileAccessScript_exec_process.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar + FileAccessPlugin;
                    FileAccessScript_exec_process.StartInfo.CreateNoWindow = true;
                    // Builds "-m Shared_file_path --save"; no file-type option is passed for
                    // saving.
                    FileAccessScript_exec_process.StartInfo.Arguments = OptionSharedMemory + OptionSeparator +
                                                                        SharedMemoryName + OptionSeparator +
                                                                        OptionSaveFile;
                    FileAccessScript_exec_process.Start();

                    FileAccessScript_exec_process.WaitForExit();

                    //ファイル名を共有メモリから読み取る
                    char[] buffer = new char[1024];
                    accessor.ReadArray(0, buffer, 0, 1024);
                    string result = ReadAsFilePath(buffer);
                    InitializeSharedMemory();
                    response = result;

                    return;
                }
            }
            finally
            {
                isDone = true;
            }
        }

        // 写真ファイル拡張子
        string[] PhotoFileExtensionType = new string[]
        {
            ".jpg",
            ".jpeg",
            ".png",
        };

        /// <summary>
        /// Under Mono a named mapping is visible only inside the process that created it, so where
        /// the platform is not Windows the mapping of that name is the file /dev/shm/&lt;name&gt;,
        /// which the helper opens.
        /// </summary>
        private static MemoryMappedFile CreateSharedMemory(long capacity)
        {
            // On Windows the mapping is created by name, and CreateNew throws if that name is
            // already in use.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return MemoryMappedFile.CreateNew(SharedMemoryName, capacity);
            }
            // Made anew and zeroed each time: Mono's FileMode.Create on a file left from an earlier dialog truncates it to 0 bytes.
            File.Delete("/dev/shm/" + SharedMemoryName);
            return MemoryMappedFile.CreateFromFile("/dev/shm/" + SharedMemoryName, FileMode.CreateNew, null, capacity);
        }

        /// <summary>
        /// 共有メモリを初期化する
        /// </summary>
        private void InitializeSharedMemory()
        {
            // 共有メモリの開放
            if (null != share_mem)
            {
                // Does nothing for either field that is already null, so it can run both before
                // creation and after the read.
                share_mem.Dispose();
                share_mem = null;
            }

            if (null != accessor)
            {
                accessor.Dispose();
                accessor = null;
            }
        }

        /// <summary>
        /// resultFilePathの読み取り
        /// </summary>
        /// <param name="data">共有メモリに書き込まれている予定の char[]</param>
        /// <returns>読み取ったファイルパス。空のときは string.Empty</returns>
        private string ReadAsFilePath(char[] data)
        {
            // Includes every char of the buffer, including the trailing NULs after the path.
            string result = new string(data);

            // NULLなどを削除
            result = result.TrimEnd((char)0);

            // Example: "C:\a.png" followed by 1016 NULs trims to 8 chars, while a buffer of only
            // NULs trims to length 0 and returns Empty.
            if (result.Length == 0)
            {
                return string.Empty;
            }

            return result;
        }
        static CancellationTokenSource tokenSource = new CancellationTokenSource();
    }
}
