/*
 * Wraps UniRx HTTP requests behind callbacks. Open stores the callbacks for one request. Post
 * sends a JSON body and returns the response text. Get first asks for the content size, fails if
 * that exceeds the available memory, and only then downloads the body while forwarding progress.
 * Each request begins by disposing earlier subscriptions, and most end paths call Close, which
 * clears the callbacks, so Open is needed again before the next request. Failures report a string
 * code: the HTTP status, or one of the fixed timeout, memory, network or generic codes.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.QRCode;
using DebugWindow;
using UnityEngine;
using UniRx;

namespace Assets.Scripts.Platform.Network
{
    public class WWWClient
    {
        /// <summary>
        /// These codes share the string form of HTTP statuses; 408 is the HTTP request-timeout
        /// status, reused here for timeouts raised on the client.
        /// </summary>
        public static readonly string RESULT_TIMEOUT_ERROR = "408";
        public static readonly string RESULT_MEMORY_ERROR = "900";
        public static readonly string RESULT_NETWORK_ERROR = "998";
        public static readonly string RESULT_GENERIC_ERROR = "999";

        /// <summary>
        /// Applied to each stage separately, so one GET can wait up to 180 seconds for the size and
        /// another 180 for the body.
        /// </summary>
        public static readonly int HTTP_REQUEST_TIMEOUT = 180; //[sec]
        
        /// <summary>
        /// One handle per live subscription; AllDispose cancels all of them before a new request,
        /// so an old request's results stop arriving.
        /// </summary>
        private IDisposable jsonDisposable = null;
        private IDisposable headDisposable = null;
        private IDisposable contentDisposable = null;
        private IDisposable progressDisposable = null;

        private OnPostRespReceived onPostRespReceived = null;
        private OnProgressing onProgressing = null;
        private OnGetRespReceived onGetRespReceived = null;
        private OnFailed onFailed = null;

        /// <summary>
        /// Created once per client and reused by every GET; the download reports into it, and
        /// progressDisposable forwards its values.
        /// </summary>
        private ScheduledNotifier<float> progress = new ScheduledNotifier<float>();

        public delegate void OnProgressing(float prog);
        public delegate void OnGetRespReceived(byte[] body);
        public delegate void OnPostRespReceived(string body);
        public delegate void OnFailed(string result, string response);

        /// <summary>
        /// HttpClientオブジェクトを開く。
        /// </summary>
        /// <param name="onProgressing">進捗の更新を受けるコールバック（GET時に使用）。</param>
        /// <param name="onGetRespReceived">レスポンスを受けるコールバック（GET時に使用）。</param>
        /// <param name="onFailed">失敗時のコールバック。</param>
        public void Open(OnProgressing onProgressing, OnGetRespReceived onGetRespReceived, OnFailed onFailed)
        {
            // Stores the GET callbacks and onFailed; a POST callback from an earlier Open is left
            // as it was.
            this.onProgressing = onProgressing;
            this.onGetRespReceived = onGetRespReceived;
            this.onFailed = onFailed;

            Logging.Debug("WWWClient has been opened.");
        }

        /// <summary>
        /// HttpClientオブジェクトを開く。
        /// </summary>
        /// <param name="onPostRespReceived">レスポンスを受けるコールバック（POST時に使用）。</param>
        /// <param name="onFailed">失敗時のコールバック。</param>
        public void Open(OnPostRespReceived onPostRespReceived, OnFailed onFailed)
        {
            // Stores the POST callback and onFailed; any GET callbacks from an earlier Open are
            // left as they were.
            this.onPostRespReceived = onPostRespReceived;
            this.onFailed = onFailed;

            Logging.Debug("WWWClient has been opened.");
        }

        /// <summary>
        /// JSON文字列を送信し、レスポンスを受け取る。
        /// </summary>
        /// <param name="requestUrl">リクエスト先。</param>
        /// <param name="postHeader">ヘッダ情報。</param>
        /// <param name="postBody">JSON文字列。</param>
        public void Post(string requestUrl, Dictionary<string, string> postHeader, string postBody)
        {
            Logging.Debug("Start POST Method.");
            Logging.Debug("Request URL : " + requestUrl);

            // Stops any request still running before the shared handle fields are reused.
            AllDispose();

            Logging.Debug("Post Body : " + postBody);

            byte[] bytesToBeSent = System.Text.Encoding.ASCII.GetBytes(postBody);
            // A TimeoutException is not a WWWErrorException, so a timeout is not retried and goes
            // straight to the error handler. WWWErrorException is retried with a count of 2, each
            // retry logged. Each retry resubscribes through Timeout, so every attempt gets its own
            // 180 seconds.
            jsonDisposable = ObservableHttpRequest.Post(requestUrl, bytesToBeSent, postHeader)
                .Timeout(TimeSpan.FromSeconds((double)HTTP_REQUEST_TIMEOUT))
                .OnErrorRetry((WWWErrorException ex) =>
                        {
                            Logging.Error("WWWErrorException : " + ex.RawErrorMessage);
                            Logging.Error("Postメソッドを再度実行します");
                        }, 2)
                .Subscribe(
                    (string data) =>
                    {
                        Logging.Debug("POST Sequence : Data Received");
                        this.onPostRespReceived?.Invoke(data);
                    },
                    (System.Exception exception) =>
                    {
                        // Exact type comparison, so only a plain TimeoutException maps to 408; any
                        // other exception goes through GetResultCode.
                        if (exception.GetType() == typeof(TimeoutException))
                        {
                            Logging.Error("POST Sequence : Post Request Timeout.");
                            this.onFailed?.Invoke(RESULT_TIMEOUT_ERROR, null);
                        }
                        else
                        {
                            Logging.Error("POST Sequence : Post Request failed.");
                            // Only this POST path forwards the server's response text; every GET
                            // failure passes null.
                            this.onFailed?.Invoke(GetResultCode(exception), GetErrorResponse(exception));
                        }
                        Close();
                    },
                    () =>
                    {
                        Logging.Debug("POST Sequence : All Sequence succeeded.");

                        Close();
                    }
                );
        }

        /// <summary>
        /// ファイルをＵＲＬから取得して、ダウンロードする。
        /// </summary>
        /// <param name="requestUrl">ＵＲＬ。</param>
        /// <param name="postHeader">ヘッダ情報。</param>
        /// <param name="availableSize">アプリでメモリ確保できるサイズ。</param>
        public void Get(string requestUrl, Dictionary<string, string> postHeader, int availableSize)
        {
            Logging.Debug("Start GET Method.");

            AllDispose();
            // Forwards values from the shared notifier to the onProgressing stored at the time
            // each value arrives.
            progressDisposable = progress.Subscribe((float prog) => { onProgressing?.Invoke(prog); });
            Logging.Debug("GET Sequence : Start Get Download Data Size.");

            // Stage one fetches only the size; the download itself starts in this sequence's
            // completion handler.
            headDisposable = ObservableHttpRequest.GetSize(requestUrl)
                .Timeout(TimeSpan.FromSeconds((double)HTTP_REQUEST_TIMEOUT))
                .Subscribe(
                    (int size) =>
                    {
                        // A negative size means no size was reported; the memory check is skipped,
                        // and the download still runs on completion.
                        if (size < 0)
                        {
                            Logging.Debug("GET Sequence : Download Data Size did not notify.");
                            return;
                        }
                        Logging.Debug("GET Sequence : Download Data Size notified.");
                        Logging.Debug("Aavailable Memory Size = " + availableSize.ToString());
                        Logging.Debug("Download Data Size = " + size.ToString());

                        // Example: availableSize 10000000 and size 12000000 fail with 900. Close
                        // clears the callbacks, so the completion handler starts no download.
                        if (availableSize < size)
                        {
                            Logging.Error("Avairable Memory Size is not enough to download.");
                            this.onFailed?.Invoke(RESULT_MEMORY_ERROR, null);
                            Close();
                        }
                    },
                    (System.Exception exception) =>
                    {
                        // A failed size request ends the whole GET; the download never starts.
                        if (exception.GetType() == typeof(TimeoutException))
                        {
                            Logging.Error("GET Sequence: Getting Size Request Timeout.");
                            this.onFailed?.Invoke(RESULT_TIMEOUT_ERROR, null);
                        }
                        else
                        {
                            Logging.Error("GET Sequence : Getting Size failed.");
                            this.onFailed?.Invoke(GetResultCode(exception), null);
                        }
                        Close();
                    },
                    () =>
                    {
                        // Also skips the download when no GET-style Open has set this callback
                        // since the last Close.
                        if (this.onGetRespReceived == null) return;
                        Logging.Debug("GET Sequence : Start Content Download.");

                        // Stage two downloads with the given headers, feeds progress into the
                        // shared notifier and gets its own 180-second timeout.
                        contentDisposable = ObservableHttpRequest.Get(requestUrl, postHeader, progress)
                            .Timeout(TimeSpan.FromSeconds((double)HTTP_REQUEST_TIMEOUT))
                            .Subscribe(
                                (byte[] data) =>
                                {
                                    Logging.Debug("GET Sequence : Content Download completed.");
                                    // Reports 1.0 explicitly so listeners always see a finished
                                    // value.
                                    this.onProgressing?.Invoke(1.0f);
                                    this.onGetRespReceived?.Invoke(data);
                                },
                                (System.Exception exception) =>
                                {
                                    if (exception.GetType() == typeof(TimeoutException))
                                    {
                                        Logging.Error("GET Sequence: Contents Download Request Timeout.");
                                        this.onFailed?.Invoke(RESULT_TIMEOUT_ERROR, null);
                                    }
                                    else
                                    {
                                        Logging.Error("GET Sequence : Contents Download failed.");
                                        this.onFailed?.Invoke(GetResultCode(exception), null);
                                        Close();
                                    }
                                },
                                () =>
                                {
                                    Logging.Debug("GET Sequence : All Download Sequence succeeded.");
                                    Close();
                                }
                            );
                    }
                );
        }

        /// <summary>
        /// Maps an exception to a result code: a WWWErrorException with status 404 gives "404", one
        /// with status 0 gives "998", and any other exception gives "999".
        /// </summary>
        private string GetResultCode(Exception ex)
        {
            int status_code = 0;
            string result = null;

            if (ex is WWWErrorException)
            {
                status_code = (int)((WWWErrorException)ex).StatusCode;
                if (status_code != 0)
                {
                    result = status_code.ToString();
                }
                else
                {
                    result = RESULT_NETWORK_ERROR;
                }
                Logging.Error("Status Code : " + result);
                Logging.Error("Text : " + ((WWWErrorException)ex).Text);
            }
            else
            {
                result = RESULT_GENERIC_ERROR;
                Logging.Error(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Returns the response text of a WWWErrorException, or null for any other exception; only
        /// the POST error path uses it.
        /// </summary>
        private string GetErrorResponse(Exception ex)
        {
            if (ex is WWWErrorException)
            {
                return ((WWWErrorException)ex).Text;
            }
            return null;
        }

        /// <summary>
        /// Disposes each handle and then nulls it, so calling this twice, or before any request,
        /// has no further effect.
        /// </summary>
        private void AllDispose()
        {
            jsonDisposable?.Dispose();
            headDisposable?.Dispose();
            contentDisposable?.Dispose();
            progressDisposable?.Dispose();

            jsonDisposable = null;
            headDisposable = null;
            contentDisposable = null;
            progressDisposable = null;
        }

        private static string GetURL(string json)
        {
            var jsonProp = JsonUtility.FromJson<JsonProperty>(json);
            return jsonProp?.url;
        }

        /// <summary>
        /// ダウンロードをキャンセルする。
        /// </summary>
        public void Cancel()
        {
            // Disposes first so no handler runs afterwards, then clears the callbacks; Open must
            // be called again before the next request.
            AllDispose();
            Close();

            Logging.Debug("WWW Download has been canceled.");
        }

        /// <summary>
        /// Clears only the callbacks and leaves subscriptions alive; it runs from inside handlers,
        /// and any later handler in that sequence then finds null callbacks, which the
        /// null-conditional calls skip.
        /// </summary>
        private void Close()
        {
            onPostRespReceived = null;
            onProgressing = null;
            onGetRespReceived = null;
            onFailed = null;

            Logging.Debug("WWWClient has been closed.");
        }
    }
}
