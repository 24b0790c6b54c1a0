/*
 * WebClient that uses the system proxy. When a request fails with 407, it asks for proxy login on
 * the UI thread and keeps the entered credential in a static field shared by all instances.
 */
using System;
using System.Net;
using InsMan.Window;

namespace InsMan.Cmn
{
    /// <summary>
    /// システムのプロキシを使うWebClient。プロキシ認証(407)を求められたらログインを尋ね、以降の通信に使う。
    /// </summary>
    public class WebClientProxy : WebClient
    {
        private static NetworkCredential? proxyLogin;

        public WebClientProxy()
        {
            Proxy = WebRequest.GetSystemWebProxy();
            // The stored login is read only here, so a credential entered later takes effect only
            // in clients created after that.
            Proxy.Credentials = proxyLogin ?? CredentialCache.DefaultCredentials;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            // Both response paths, synchronous and asynchronous, run the same check and then
            // rethrow, so the failing call still fails for its caller.
            try { return base.GetWebResponse(request); }
            catch (WebException e) { AskProxyLogin(e); throw; }
        }

        protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
        {
            try { return base.GetWebResponse(request, result); }
            catch (WebException e) { AskProxyLogin(e); throw; }
        }

        // 認証に失敗した通信は失敗のまま返し、入力されたログインは次の通信から使う
        private static void AskProxyLogin(WebException e)
        {
            if ((e.Response as HttpWebResponse)?.StatusCode != HttpStatusCode.ProxyAuthenticationRequired) return;
            // Runs synchronously on the UI dispatcher. Without a current Application, no window is
            // shown and nothing changes.
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                var window = new ProxyLoginWindow
                {
                    Message = proxyLogin == null ? "プロキシサーバーの認証が必要です。" : "プロキシサーバーの認証に失敗しました。",
                    UserName = proxyLogin?.UserName ?? string.Empty
                };
                // Cancelling the window keeps the previous credential, or keeps none if there was
                // none.
                if (window.ShowDialog() == true) proxyLogin = new NetworkCredential(window.UserName, window.UserPass);
            });
        }
    }
}
