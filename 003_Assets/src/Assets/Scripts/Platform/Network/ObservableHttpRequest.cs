/*
 * Wraps HTTP access in UniRx observables. Post and Get forward straight to ObservableWWW. GetSize
 * runs a coroutine that sends a HEAD request, logs every response header, reads Content-Length and
 * emits the remote size in whole megabytes, or -1 when that header is absent. It emits exactly one
 * value and then completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Platform.Network
{
    public static class ObservableHttpRequest
    {
        /// <summary>
        /// Bytes per megabyte as a float, so the division below keeps the fraction until the final
        /// cast.
        /// </summary>
        static readonly float MB = 1.0f * 1024 * 1024;

        /// <summary>
        /// Head リクエストによって、リモートファイルのサイズを取得する
        /// </summary>
        /// <param name="url">Head リクエストで使用するURL</param>
        /// <returns>リモートファイルのサイズ。取得出来なかったときは -1 を返す</returns>
        public static IObservable<int> GetSize(string url)
        {
            // FromCoroutine passes the observer into the coroutine; the request runs when the
            // observable is subscribed.
            return Observable.FromCoroutine<int>(observer => GetSizeFromHead(observer, url));
        }

        public static IObservable<string> Post(string url, byte[] postData, Dictionary<string, string> header)
        {
            return ObservableWWW.Post(url, postData, header);
        }

        public static IObservable<byte[]> Get(string url, Dictionary<string, string> header = null, IProgress<float> progress = null)
        {
            return ObservableWWW.GetAndGetBytes(url, header, progress);
        }

        static IEnumerator GetSizeFromHead(IObserver<int> observer, string url)
        {
            DebugWindow.Logging.Debug("GetSizeFromHead Start");

            using (UnityWebRequest request = UnityWebRequest.Head(url))
            {
                // The request's result status is not inspected; only whether Content-Length is
                // present decides which value is emitted.
                yield return request.SendWebRequest();

                Dictionary<string, string> headers = request.GetResponseHeaders();
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> t in headers)
                    {
                        DebugWindow.Logging.Debug(t.Key + " : " + t.Value);
                    }
                }

                // This call allows a missing header and returns null.
                string content_length = request.GetResponseHeader("Content-Length");
                if (content_length == null)
                {
                    DebugWindow.Logging.Debug("Content-Length is not contained in the response header.");
                    observer.OnNext(-1); // サイズを取得できなかったとき
                }
                else
                {
                    DebugWindow.Logging.Debug("Content-Length : " + content_length);
                    // Example: "5242880" / 1048576 = 5.0 gives 5, and "1572864" gives 1.5, which
                    // the cast truncates to 1; anything under 1 MB emits 0.
                    var remote_bytes = float.Parse(content_length);
                    float remote_mb = remote_bytes / MB;
                    observer.OnNext((int)remote_mb);
                }

                // Completes after the single OnNext on both branches.
                observer.OnCompleted();

                DebugWindow.Logging.Debug("GetSizeFromHead End");
            }
        }
    }
}
