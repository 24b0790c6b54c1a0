using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.XR;

namespace Assets.Scripts.VRMode
{
    /// <summary>
    /// XR ランタイムの表示制御に関する共通ライブラリ
    /// </summary>
    public static class XRLib
    {
        /// <summary>
        /// Returns a fresh list of every display subsystem. It is empty when no XR loader is
        /// active.
        /// </summary>
        public static List<XRDisplaySubsystem> GetDisplays()
        {
            var displaySubsystems = new List<XRDisplaySubsystem>();
            // Fills the given list with the matching subsystems currently present.
            SubsystemManager.GetSubsystems(displaySubsystems);
            return displaySubsystems;
        }

        #region XRランタイムの起動相当機能

        /// <summary>
        /// XR ランタイムを起動する
        /// </summary>
        public static void StartXR()
        {
            SetXRRunning(true);
        }

        /// <summary>
        /// XR ランタイムを停止する
        /// </summary>
        public static void StopXR()
        {
            SetXRRunning(false);
        }

        /// <summary>
        /// XR ランタイムの XR 表示を制御
        /// </summary>
        ///
        /// <param name="running"> XR 起動／停止フラグ </param>
        ///
        private static void SetXRRunning(bool running)
        {
            foreach (var d in GetDisplays())
            {
                // Only displays not already in the requested state are started or stopped.
                if (d.running != running)
                {
                    if (running) d.Start();
                    else d.Stop();
                }
            }
        }

        #endregion

        #region XRランタイムの状態取得

        /// <summary>
        /// XR ランタイムが起動しているか
        /// </summary>
        ///
        /// <returns>
        /// XR の表示が起動中の場合は true、
        /// 停止している場合は false
        /// </returns>
        ///
        public static bool GetXRRunning()
        {
            // True if at least one display runs. With no displays this is false.
            return GetDisplays().Any(i => i.running);
        }

        #endregion
    }
}
