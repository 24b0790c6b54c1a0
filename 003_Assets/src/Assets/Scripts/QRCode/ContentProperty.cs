/*
 * Fetches a JSON description of downloadable content from a server by posting a token, then hands
 * the parsed result back through callbacks the caller supplies. A caller starts with Get or
 * GetFromDeepLink. Either one stores the four callbacks and the confirmDownload flag on the
 * instance, posts through the WWWClient and fires onPostStarted. The client then reaches
 * onPostRespReceived, which fills json and invokes onDataReceived, or OnPostdFailed, which turns
 * the failure into a message for onFailed. The server URL and the POST headers are static, so
 * every instance shares whichever values were loaded last.
 */
using Assets.Scripts.Platform.Network;
using Assets.Scripts.Preference;
using DebugWindow;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.QRCode
{
    public class ContentProperty
    {
        public delegate void OnDataReceived(bool confirmDownload);
        public delegate void OnFailed(string status, string response);
        public delegate void OnPostCanceled();
        public delegate void OnPostStarted();

        /// <summary>
        /// Shared by all instances, and overwritten by each constructor and by every Get or
        /// GetFromDeepLink call before it posts.
        /// </summary>
        private static string requestUrl;

        /// <summary>
        /// Built in the constructor from the preferences asset's API key with a JSON content type,
        /// so each new instance replaces it for all instances.
        /// </summary>
        private static Dictionary<string, string> postHeader;
        private static readonly Dictionary<string, string> getHeader = new Dictionary<string, string>() { { "content-type", "text/plain" } };

        private WWWClient wwwClient;

        private string token = string.Empty;

        /// <summary>
        /// Parsed server response, which is null until a response arrives and again after Clear.
        /// </summary>
        public JsonProperty json { get; private set; }

        private OnPostStarted onPostStarted;
        private OnPostCanceled onPostCanceled;
        private OnDataReceived onDataReceived;
        private OnFailed onFailed;

        // ダウンロード情報の取得（開始）ボタンが押されたかどうかの確認フラグ
        private bool confirmDownload = true;

        // エラーメッセージ
        private static readonly string ERROR_GET_PROPERTY_FAILED = "情報を取得できませんでした。";
        private static readonly string ERROR_INVALID_JSON_FAILED = "QRコード読込に失敗しました。";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ContentProperty()
        {
            wwwClient = new WWWClient();

            // ApplicationPreferencesの値を読み出して保持する
            ApplicationPreferences asset = Resources.Load(ApplicationPreferences.GetPreferenceResourcePath()) as ApplicationPreferences;
            ContentProperty.requestUrl = asset.ServerUrl;
            postHeader = new Dictionary<string, string>() { { "x-api-key", asset.ApiKey }, { "content-type", "application/json" } };
        }

        /// <summary>
        /// JSONを取得する
        /// </summary>
        public void Get(OnPostStarted onstated, OnPostCanceled oncanceled, OnDataReceived onreceived, OnFailed onfailed, string token,bool confirmDownload)
        {
            // The callbacks are replaced on every call, so only the handlers passed most recently
            // receive results.
            this.onPostStarted = onstated;
            this.onPostCanceled = oncanceled;
            this.onDataReceived = onreceived;
            this.onFailed = onfailed;

            this.token = token;
            // Stored so that onPostRespReceived can pass it to onDataReceived unchanged; it does
            // not alter the request body.
            this.confirmDownload = confirmDownload;

            // Registers this instance's success and failure handlers with the client before
            // posting, so the reply is routed back here.
            wwwClient.Open(onPostRespReceived, OnPostdFailed);

            var jsonData = JsonUtility.ToJson(new JsonRequest(token));
            // ApplicationPreferencesの値を読み出して保持する
            requestUrl = (Resources.Load(ApplicationPreferences.GetPreferenceResourcePath()) as ApplicationPreferences).ServerUrl;
            // Posts the token JSON with the x-api-key header; onPostStarted fires only after Post
            // has been issued.
            wwwClient.Post(requestUrl, postHeader, jsonData);

            onPostStarted();
            Logging.Debug("Download UI has been opend.");
        }

        /// <summary>
        /// SNSからのDeepLinkでJSONを取得する
        /// </summary>
        public void GetFromDeepLink(OnPostStarted onstated, OnPostCanceled oncanceled, OnDataReceived onreceived, OnFailed onfailed, string token, bool confirmDownload)
        {
            this.onPostStarted = onstated;
            this.onPostCanceled = oncanceled;
            this.onDataReceived = onreceived;
            this.onFailed = onfailed;

            this.token = token;
            this.confirmDownload = confirmDownload;

            wwwClient.Open(onPostRespReceived, OnPostdFailed);

            // Same flow as Get, except that the body is a JsonRequestForSns and the URL comes from
            // ServerUrl_sns.
            var jsonData = JsonUtility.ToJson(new JsonRequestForSns(token));
            // ApplicationPreferencesの値を読み出して保持する
            requestUrl = (Resources.Load(ApplicationPreferences.GetPreferenceResourcePath()) as ApplicationPreferences).ServerUrl_sns;
            wwwClient.Post(requestUrl, postHeader, jsonData);

            onPostStarted();
            Logging.Debug("Download UI has been opend.");
        }

        /// <summary>
        /// HTTP Post リクエストのキャンセル
        /// </summary>
        public void CancelDownload()
        {
            // Needs a prior Get or GetFromDeepLink call, because onPostCanceled stays null until
            // one of them runs and invoking it would throw a NullReferenceException.
            wwwClient.Cancel();
            onPostCanceled();
            Logging.Debug("Download has been canceled.");
        }

        /// <summary>
        /// HTTP Post リクエスト受信時の処理
        /// </summary>
        /// <param name="data"></param>
        public void onPostRespReceived(string data)
        {
            // JsonUtility fills a new JsonProperty from the body, and fields missing from the JSON
            // keep their defaults.
            this.json = JsonUtility.FromJson<JsonProperty>(data);
            onDataReceived(confirmDownload);
        }

        /// <summary>
        /// HTTP Post リクエスト失敗処理
        /// </summary>
        public void OnPostdFailed(string status, string response)
        {
            Logging.Debug("Post request has been failed.");
            string errorMessage = string.Empty;
            // The message is chosen in three ways. A missing response body gives the generic
            // message with the status appended, so status "500" yields 情報を取得できませんでした。[500]. A body
            // with no message field falls back to the same text. A body that fails to parse gives
            // the QR read-failure message.
            if (response == null)
            {
                errorMessage = ERROR_GET_PROPERTY_FAILED + "[" + status + "]";
            }
            else
            {
                try
                {
                    errorMessage = JsonUtility.FromJson<JsonProperty>(response).message;
                    if (errorMessage == null)
                    {
                        errorMessage = ERROR_GET_PROPERTY_FAILED + "[" + status + "]";
                    }
                } catch (Exception)
                {
                    Logging.Error("Cannot deserialize.");
                    errorMessage = ERROR_INVALID_JSON_FAILED;
                }
            }
            // onFailed receives the original status plus the chosen message, never the raw
            // response body.
            onFailed.Invoke(status, errorMessage);
        }

        /// <summary>
        /// JSON情報をクリアする
        /// </summary>
        public void Clear()
        {
            // Drops only the parsed data; the callbacks, the token and the shared URL and headers
            // stay as they were.
            this.json = null;
        }
    }
}
