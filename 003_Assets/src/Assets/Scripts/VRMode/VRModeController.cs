using System;

namespace Assets.Scripts.VRMode
{
    /// <summary>
    /// VR モードの切り替え
    /// </summary>
    public static class VRModeController
    {
        /// <summary>
        /// VR モード切替前のイベント（切替後が VR モードなら true）
        /// </summary>
        public static event Action<bool> VRModeChanging;
    }
}
