/*
 * Keeps at most one help window alive by holding the instantiated prefab in a static field, so
 * IsWindowShow is just whether that reference is set. ShowWindow creates the window and HideWindow
 * destroys it, while SetWindowVisible picks between them. The static constructor routes the
 * window's own OnShow(false) signal back into HideWindow.
 */
using UnityEngine;

namespace Assets.Scripts.Help
{
    /// <summary>
    /// ヘルプマネージャー
    /// </summary>
    public static class HelpManager
    {

        /// <summary>
        /// HelpWindowのインスタンス
        /// </summary>
        private static GameObject instance;

        /// <summary>
        /// HelpWindowが表示中かどうか
        /// </summary>
        public static bool IsWindowShow
        {
            get { return instance != null; }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        static HelpManager()
        {
            // Runs once, before any static member is first used. A false from HelpWindow.OnShow
            // clears the reference as well, so the next ShowWindow creates a fresh window.
            HelpWindow.OnShow += (bool val) =>
            {
                if (!val)
                {
                    HideWindow();
                }
            };
        }

        /// <summary>
        /// ヘルプの表示状態を設定
        /// </summary>
        /// <param name="val">ヘルプの表示状態</param>
        public static void SetWindowVisible(bool val)
        {
            if (val)
            {
                ShowWindow();
            }
            else
            {
                HideWindow();
            }
        }

        /// <summary>
        /// ヘルプの表示
        /// </summary>
        public static void ShowWindow()
        {
            if (instance != null) return;
            instance = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Help"));
        }

        /// <summary>
        /// ヘルプの非表示
        /// </summary>
        public static void HideWindow()
        {
            GameObject.Destroy(instance);
            instance = null;
        }
    }
}
