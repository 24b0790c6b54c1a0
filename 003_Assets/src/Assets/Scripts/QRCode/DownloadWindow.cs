/*
 * Drives a download panel. Open resets the progress bar and text, stores five caller callbacks and
 * the URL, then StartDownload registers this object's handlers with WWWClient and issues a GET
 * capped at the available storage capacity. Progress reports flow into OnProgressing, which
 * updates the bar and percentage. Once the fill reaches 1, it switches to the saving message and
 * fires the completed callback. The response body arrives in OnCompleteDownload, which only stores
 * it and sets a flag. The next Update sees both, and SaveDownloadData stores the bytes through
 * DataManager and reports the path or a failure.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.Platform.Network;
using Assets.Scripts.Platform.Storage;
using Assets.Scripts.Core.UIComponent;

namespace Assets.Scripts.QRCode
{
    /// <summary>
    /// コンテンツダウンロードのUIを管理するスクリプト。
    /// </summary>
    public class DownloadWindow : MonoBehaviour
    {
        /// <summary>
        /// コンテンツダウンロード中の表示メッセージ
        /// </summary>
        private static readonly string DOWNLOAD_PROGRESS = "3Dデータを読み込んでいます...";

        /// <summary>
        /// コンテンツダウンロード完了の表示メッセージ
        /// </summary>
        private static readonly string DOWNLOAD_COMPLETE = "3Dデータを読み込んでいます...";

        /// <summary>
        /// コンテンツダウンロード完了後、ファイル保存時の表示メッセージ
        /// </summary>
        private static readonly string DOWNLOAD_PROGRESS_SAVING = "データ読込中...";

        /// <summary>
        /// コンテンツダウンロード失敗の表示メッセージ
        /// </summary>
        private static readonly string ERROR_DOWNLOAD_FAILED = "読み込みに失敗しました。";

        /// <summary>
        /// コンテンツダウンロード完了後、ファイル保存失敗の表示メッセージ
        /// </summary>
        private static readonly string ERROR_SAVEFILE_FAILED = "読み込みに失敗しました。";

        /// <summary>
        /// コンテンツダウンロード中のメッセージのフォントサイズ
        /// </summary>
        static readonly int PROGRESS_DOWNLOADING_FONTSIZE = 60;

        /// <summary>
        /// コンテンツ保存メッセージのフォントサイズ
        /// </summary>
        static readonly int PROGRESS_SAVINGING_FONTSIZE = 40;

        /// <summary>
        /// コンテンツ取得開始時に呼ばれるコールバック
        /// </summary>
        public delegate void OnDownloadStarted();

        /// <summary>
        /// 「キャンセル」ボタンを押した時に呼ばれるコールバック
        /// </summary>
        public delegate void OnDownloadCanceled();

        /// <summary>
        /// 「ダウンロード完了」時に呼ばれるコールバック
        /// </summary>
        public delegate void OnDownloadCompleted();

        /// <summary>
        /// コンテンツ保存時に呼ばれるコールバック
        /// </summary>
        public delegate void OnDataSaved(string path);

        /// <summary>
        /// エラーメッセージ表示時に呼ばれるコールバック
        /// </summary>
        public delegate void OnFailed(string message);

        /// <summary>
        /// ダウンロードのプログレス状況を表示する <see cref="Image"/> コンポーネント
        /// </summary>
        [SerializeField]
        private Image progressBar = null;

        /// <summary>
        /// ダウンロード時のメッセージを設定する <see cref="Text"/> コンポーネント
        /// </summary>
        [SerializeField]
        private Text statusMessage = null;

        /// <summary>
        /// ダウンロード中のプログレス値、コンテンツ取得成功時のステータスメッセージを表示する <see cref="Text"/> コンポーネント
        /// </summary>
        [SerializeField]
        private Text displayValue = null;

        /// <summary>
        /// HTTP通信クラスのインスタンス
        /// </summary>
        private WWWClient wwwClient = null;

        /// <summary>
        /// コンテンツ取得開始時のイベントハンドラ
        /// </summary>
        OnDownloadStarted onDownloadStarted = null;

        /// <summary>
        /// ボタン [Cancel] が押下された時のイベントハンドラ
        /// </summary>
        OnDownloadCanceled onDownloadCanceled = null;

        /// <summary>
        /// ダウンロードが完了した時に呼ばれるイベントハンドラ
        /// </summary>
        OnDownloadCompleted onDownloadCompleted = null;

        /// <summary>
        /// コンテンツ保存が完了した時に呼ばれるイベントハンドラ
        /// </summary>
        OnDataSaved onDataSaved = null;

        /// <summary>
        /// 通信エラー、コンテンツ取得エラー、コンテンツ保存エラーが発生した時に呼ばれるイベントハンドラ
        /// </summary>
        OnFailed onFailed = null;

        /// <summary>
        /// ダウンロードのプログレス表示中かどうかを保持
        /// </summary>
        bool progressing = false;

        /// <summary>
        /// Awake is called when the script instance is being loaded.
        /// </summary>
        void Awake()
        {
            // The client is created once per component and reused by every Open, and StartDownload
            // re-registers this window's handlers on it each time.
            wwwClient = new WWWClient();
        }

        /// <summary>
        /// url holds the address from the latest Open. isDataAvailable and downloadData together
        /// hand a received body from OnCompleteDownload to Update, and both are cleared again once
        /// SaveDownloadData has run.
        /// </summary>
        string url = default(string);
        bool isDataAvailable = false;
        byte[] downloadData = null;

        /// <summary>
        /// Update is called every frame, if the MonoBehaviour is enabled.
        /// </summary>
        void Update()
        {
            // Saving runs here in the frame loop rather than inside the response callback. It
            // starts only once a body has been stored and the flag set, and SaveDownloadData
            // clears both afterwards, so each body is saved once.
            if (downloadData != null && isDataAvailable)
            {
                SaveDownloadData();
            }
        }

        /// <summary>
        /// ダウンロードUIを起動する
        /// コンテンツ取得を開始する
        /// </summary>
        /// <param name="onstated">コンテンツ取得開始時のイベントハンドラー</param>
        /// <param name="oncanceled">コンテンツ取得キャンセル時のイベントハンドラー</param>
        /// <param name="oncompleted">コンテンツ取得完了時のイベントハンドラー</param>
        /// <param name="onsaved">コンテンツ保存完了時のイベントハンドラー</param>
        /// <param name="onfailed">取得、保存など、エラー発生時のイベントハンドラー</param>
        /// <param name="url">取得するコンテンツのURL</param>
        public void Open(OnDownloadStarted onstated, OnDownloadCanceled oncanceled, OnDownloadCompleted oncompleted, OnDataSaved onsaved, OnFailed onfailed, string url)
        {
            // The callbacks stored below are later called with Invoke and no null check, so every
            // delegate handed to Open must be non-null.
            gameObject.SetActive(true);

            onDownloadStarted = onstated;
            onDownloadCanceled = oncanceled;
            onDownloadCompleted = oncompleted;
            onDataSaved = onsaved;
            onFailed = onfailed;
            this.url = url;

            // The bar restarts near empty and the label restarts at 0% in the larger downloading
            // font, because the same instance is reused across downloads.
            progressBar.fillAmount = 0.001f;
            progressBar.gameObject.SetActive(true);

            displayValue.fontSize = PROGRESS_DOWNLOADING_FONTSIZE;
            displayValue.text = "0%";
            displayValue.gameObject.SetActive(true);

            statusMessage.text = DOWNLOAD_PROGRESS;

            // Drops any body left from an earlier download, so Update cannot save it while the new
            // request runs.
            downloadData = null;

            //Start Request
            StartDownload();

            DebugWindow.Logging.Debug("Download UI has been opend.");
        }

        /// <summary>
        /// Downloading the 3d contents data
        /// </summary>
        private void StartDownload()
        {
            // Register HTTP callbacks
            wwwClient.Open(new WWWClient.OnProgressing(OnProgressing), new WWWClient.OnGetRespReceived(OnCompleteDownload), new WWWClient.OnFailed(OnDownloadFailed));

            // レスポンスサイズを超えた場合はダウンロードを停止するために、
            // サイズチェック条件を設定する。
            int storageSize = StorageCondition.AvailableStorageCapacity();

            // The second argument is passed as null, and the storage capacity goes in as the size
            // limit described above.
            wwwClient.Get(url, null, storageSize);

            // progressing is set once the request is issued, and OnProgressing ignores every
            // report while it is false.
            progressing = true;
            isDataAvailable = false;

            onDownloadStarted.Invoke();
        }

        /// <summary>
        /// Cancel Downloading process at the request of the user
        /// </summary>
        public void CancelDownload()
        {
            // An inactive window has no download to stop, so neither the client cancel nor the
            // cancel callback happens in that case.
            if (!gameObject.activeSelf)
            {
                return;
            }

            // Clearing progressing turns later progress reports into no-ops, and clearing
            // isDataAvailable keeps Update from saving.
            progressing = false;
            isDataAvailable = false;

            wwwClient.Cancel();

            // The window itself stays visible here, and hiding it is left to Close.
            onDownloadCanceled.Invoke();

            DebugWindow.Logging.Debug("Download has been canceled.");
        }

        /// <summary>
        /// ダウンロードのプログレス状況を表示する
        /// </summary>
        public void OnProgressing(float prog)
        {
            // Reports that arrive after a cancel, or after the bar has already reached full, are
            // ignored.
            if (!progressing)
            {
                return;
            }

            progressBar.fillAmount = prog;
            // The percentage is truncated, not rounded; for example, prog 0.456 gives 45.6, and
            // the int cast makes it "45%".
            displayValue.text = ((int)(prog * 100.0f)).ToString() + "%";

            // A full bar is treated as the end of the transfer. progressing is cleared so this
            // branch runs once, the label switches to the smaller saving font and text, and
            // onDownloadCompleted fires before the body is actually saved in a later Update.
            if (progressBar.fillAmount >= 1.0f)
            {
                progressing = false;
                progressBar.fillAmount = 1.0f;
                displayValue.fontSize = PROGRESS_SAVINGING_FONTSIZE;
                displayValue.text = DOWNLOAD_PROGRESS_SAVING;
                statusMessage.text = DOWNLOAD_COMPLETE;

                onDownloadCompleted.Invoke();
            }

            DebugWindow.Logging.Debug("OnProgressing : " + displayValue.text);
        }

        /// <summary>
        /// ダウンロードの完了処理を行う
        /// </summary>
        public void OnCompleteDownload(byte[] body)
        {
            DebugWindow.Logging.Debug("Download has been completed.");

            // Only stores the body. The write to storage is deferred to the next Update, so it
            // runs in the frame loop.
            downloadData = body;

            //データの取得完了
            isDataAvailable = true;
        }

        /// <summary>
        /// ダウンロードしたデータをストレージに保存する
        /// </summary>
        private void SaveDownloadData()
        {
            // A null body is reported to onFailed as a save failure and never reaches DataManager.
            if (downloadData == null)
            {
                DebugWindow.Logging.Error("Data is nothing.");

                onFailed.Invoke(ERROR_SAVEFILE_FAILED);

                return;
            }

            try
            {
                // StoreCADData returns a path string, which is handed to onDataSaved.
                string path = DataManager.StoreCADData(downloadData);

                if (isDataAvailable)
                {
                    //データの格納処理完了時にCallback
                    onDataSaved.Invoke(path);
                }

                DebugWindow.Logging.Debug("Received Body Size : " + downloadData.Length.ToString());

            }
            catch (Exception ex)
            {
                // Any exception, from storing or from the onDataSaved callback itself, lands here
                // and is reported as a save failure.
                DebugWindow.Logging.Error("File Save failed.");
                DebugWindow.Logging.Error(ex.ToString());

                onFailed.Invoke(ERROR_SAVEFILE_FAILED);
            }
            finally
            {
                // Cleared on every outcome, so Update does not retry the same body on the
                // following frame.
                downloadData = null;
                isDataAvailable = false;
            }
        }

        /// <summary>
        /// Download Failed : Network Failed
        /// </summary>
        public void OnDownloadFailed(string status, string response)
        {
            // The status from WWWClient is appended in brackets; for example, status 404 yields
            // the failure message followed by [404].
            DebugWindow.Logging.Debug("Download has been failed.");

            // Callback
            onFailed.Invoke(ERROR_DOWNLOAD_FAILED + "[" + status + "]");
        }

        /// <summary>
        /// ダウンロードUIを閉じる
        /// </summary>
        public void Close()
        {
            // Close only drops the callbacks and hides the panel. It does not call
            // wwwClient.Cancel, so CancelDownload is the call that stops a running transfer.
            onDownloadStarted = null;
            onDownloadCanceled = null;
            onDownloadCompleted = null;
            onDataSaved = null;
            onFailed    = null;

            progressBar.gameObject.SetActive(false);
            displayValue.gameObject.SetActive(false);
            gameObject.SetActive(false);

            DebugWindow.Logging.Debug("Download UI has been closed.");
        }
    }
}
