/*
 * Holds the application-wide tool display mode in a single instance and announces changes through
 * a static event. CreateInstance must run once before Instance is used. SetToolShowMode hides the
 * config window and then raises OnSetToolShowMode with the new and old modes.
 */
using System;
using Assets.Scripts.Config;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.Core
{
    public static class ToolShowModeExtensions
    {
        /// <summary>
        /// Only InvisibleThumbnailOnly counts as an immediately hiding mode.
        /// </summary>
        public static bool IsImmediatelyHideMode(this ToolShowMode mode)
            => mode == ToolShowMode.InvisibleThumbnailOnly;
    }

    public sealed class ToolShowModeManager
    {
        public static ToolShowModeManager Instance { get; private set; }
        public static void CreateInstance()
        {
            // A second call throws.
            if (Instance != null) {
                throw new InvalidOperationException();
            }
            Instance = new ToolShowModeManager();
        }

        public ToolShowMode Mode { get; private set; }

        private ToolShowModeManager() { }

        public static event Action<ToolShowMode, ToolShowMode> OnSetToolShowMode;

        public void SetToolShowMode(ToolShowMode val)
        {
            // Setting the current mode again does nothing, and no event fires.
            if (Mode == val) return;

            SingletonMonoBehaviour<ConfigWindow>.Instance.SetWindowVisible(false);
            var old = Mode;
            Mode = val;
            OnSetToolShowMode?.Invoke(val, old);
        }
        public void ReverseToolShowMode()
        {
            // Any mode other than Show switches to Show, and Show switches to Hide.
            SetToolShowMode(Mode != ToolShowMode.Show ? ToolShowMode.Show : ToolShowMode.Hide);
        }
    }
}
