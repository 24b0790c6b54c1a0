// Stands in for UniRx's ObservableWWW and WWWErrorException: real HTTP through WebClient, results passed on the main thread by a coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace UniRx
{
    public static class ObservableWWW
    {
        public static IObservable<string> Post(string url, byte[] postData, Dictionary<string, string> headers)
            => Request(headers, null, wc => wc.UploadDataTaskAsync(url, "POST", postData)).Select(b => Encoding.UTF8.GetString(b));

        public static IObservable<byte[]> GetAndGetBytes(string url, Dictionary<string, string> headers = null, IProgress<float> progress = null)
            => Request(headers, progress, wc => wc.DownloadDataTaskAsync(url));

        static IObservable<byte[]> Request(Dictionary<string, string> headers, IProgress<float> progress, Func<WebClient, Task<byte[]>> send) => System.Reactive.Linq.Observable.Create<byte[]>(o =>
        {
            var wc = new WebClient();
            if (headers != null) foreach (var h in headers) wc.Headers[h.Key] = h.Value;
            var done = 0f;
            wc.DownloadProgressChanged += (s, e) => { if (e.TotalBytesToReceive > 0) done = (float)e.BytesReceived / e.TotalBytesToReceive; };
            var task = Task.Run(() => send(wc));
            var cancelled = false;
            IEnumerator Wait()
            {
                var reported = -1f;
                while (!task.IsCompleted && !cancelled)
                {
                    if (progress != null && done != reported) progress.Report(reported = done);
                    yield return null;
                }
                if (cancelled) yield break;
                if (task.IsFaulted) o.OnError(WWWErrorException.From(task.Exception.GetBaseException()));
                else { o.OnNext(task.Result); o.OnCompleted(); }
            }
            MainThreadDispatcher.Run(Wait());
            return () => { cancelled = true; wc.CancelAsync(); wc.Dispose(); };
        });
    }

    // An HTTP error status (StatusCode and the body in Text) or, with StatusCode 0, a failed connection.
    public class WWWErrorException : Exception
    {
        /// <summary>
        /// UniRx's exception also carries HasResponse, ResponseHeaders and the WWW; this stub has
        /// none of them.
        /// </summary>
        public string RawErrorMessage { get; }
        public HttpStatusCode StatusCode { get; }
        public string Text { get; }
        WWWErrorException(string raw, HttpStatusCode status, string text, Exception inner) : base(raw, inner) { RawErrorMessage = raw; StatusCode = status; Text = text; }

        internal static Exception From(Exception e)
        {
            if (!(e is WebException we)) return e;
            if (!(we.Response is HttpWebResponse r)) return new WWWErrorException(we.Message, 0, null, we);
            using (r) using (var reader = new StreamReader(r.GetResponseStream())) return new WWWErrorException(we.Message, r.StatusCode, reader.ReadToEnd(), we);
        }
    }
}
