/*
 * Opens the VR start window from the VR button. On any close but Cancel it starts XR and reports
 * whether XR runs to VRModeChanging listeners and to Main. The treasure hunt choice also runs
 * VRTreasureHunt, but only when XR runs.
 */
using System;
using Assets.Scripts.TreasureHunt.VR;
using UnityEngine;

namespace Assets.Scripts.VRMode
{
    /// <summary>
    /// VR モードの切り替え（VR ボタンで起動ウィンドウを開き、選ばれたモードで XR を起動する）
    /// </summary>
    public class VRModeController : MonoBehaviour
    {
        /// <summary>
        /// VR モード切替時のイベント（切替後が VR モードなら true）
        /// </summary>
        public static event Action<bool> VRModeChanging;

        private static GameObject prefab;

        public void OnVRButtonClick()
        {
            if (prefab == null)
            {
                // Loaded once and kept in a static field shared by every instance.
                prefab = Resources.Load<GameObject>("Prefabs/VRModeActivateWindow");
            }
            Instantiate(prefab).GetComponent<VRModeActivateWindow>().Initialize(OnWindowClosed);
        }

        private void OnWindowClosed(VRModeActivateWindow.ReturnCode code)
        {
            // キャンセルはウィンドウを閉じるだけ
            if (code == VRModeActivateWindow.ReturnCode.Cancel) return;

            XRLib.StartXR();
            // Listeners get the actual XR state, so false when XR did not start.
            var running = XRLib.GetXRRunning();
            VRModeChanging?.Invoke(running);
            Main.Instance.OnVRActivateResult(running);

            if (running && code == VRModeActivateWindow.ReturnCode.RunTreasureHuntMode)
            {
                VRTreasureHunt.Instance.Run();
            }
        }
    }
}
