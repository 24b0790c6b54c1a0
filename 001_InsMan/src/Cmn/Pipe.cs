/*
 * Receives the products to update from the update-check module over a local named pipe as JSON.
 * The list is always non-null, and it stays empty when the result is false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace InsMan.Cmn
{
    /// <summary>
    /// 更新チェックモジュールとの名前付きパイプ
    /// </summary>
    public static class Pipe
    {
        private const string UpdateInfoPipeName = "InsMan.UpdateInfo";
        private const int ConnectTimeout = 5000;

        /// <summary>
        /// 起動中の更新チェックモジュールから、更新する製品の一覧(JSON)を受け取る
        /// </summary>
        public static bool ReceiveUpdateInfo(out List<InstallProduct> updateInfoList)
        {
            updateInfoList = new List<InstallProduct>();
            try
            {
                using (var pipe = new NamedPipeClientStream(".", UpdateInfoPipeName, PipeDirection.In))
                {
                    // Waits at most 5000 ms for the server pipe. A timeout throws, which is caught
                    // below and logged as an error step.
                    pipe.Connect(ConnectTimeout);
                    using (var reader = new StreamReader(pipe, Encoding.UTF8))
                    {
                        // ReadToEnd blocks until the sending side closes the pipe. JSON that
                        // parses to null returns false with an empty list.
                        var list = Json.ToInstallProductList(reader.ReadToEnd());
                        if (list == null) return false;
                        updateInfoList = list;
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Log.InstallStep($"更新情報の受信失敗：{e.Message}", true);
                return false;
            }
        }
    }
}
