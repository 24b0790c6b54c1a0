/*
 * Logs a free-storage value and returns it, fixed at 1024 MB on every call, without querying the
 * device.
 */
using UnityEngine;

namespace Assets.Scripts.Platform.Storage
{
    public static class StorageCondition
    {
        /// <summary>
        /// 利用可能なストレージの空き容量を取得する
        /// </summary>
        /// <returns>利用可能なストレージの空き容量（1024[MB] = 1[GB]）</returns>
        public static int AvailableStorageCapacity()
        {
            int ret = 1024;

            DebugWindow.Logging.Debug("Available Storage Capacity = " + ret + "[MB]");
            return ret;
        }
    }
}
