/*
 * Process-wide switch; when set, Log skips all posts to the server.
 */
namespace InsMan.Cmn
{
    public static class Offline
    {
        /// <summary>
        /// オフラインモード(サーバーと通信しないインストール)
        /// </summary>
        public static bool OfflineMode { get; set; }
    }
}
