using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Tests.Shared
{
    /// <summary>
    /// Drives the file-access helper's dialog under Xvfb with xdotool as a user would; compiled into both test projects.
    /// No window manager runs there, so the dialog gets the X focus from here. Mono's file dialog has its File name box
    /// selected when it shows, so once the focus took, keys go to that box. Every wait is bounded by time and waits
    /// for the effect itself: the window shown, the focus taken, the window gone. <paramref name="idle"/> runs while a wait polls.
    /// </summary>
    static class HelperDialog
    {
        /// <summary>The id of the visible window titled <paramref name="title"/>; null when none shows in time.</summary>
        public static string Find(string title, double seconds = 60, Action idle = null)
        {
            string window = null;
            // xdotool search --name does not match Japanese titles: each window's name is compared here.
            Until(() => (window = Visible().FirstOrDefault(id => Xdotool("getwindowname " + id).Trim() == title)) != null, seconds, idle);
            return window;
        }

        /// <summary>Types a path over the File name box and confirms; true when the dialog closed.</summary>
        public static bool EnterFileName(string window, string path, Action idle = null) =>
            Drive(window, idle, "key ctrl+a", "type --delay 20 \"" + path + "\"", "key Return");

        /// <summary>Escape to the dialog; true when it closed.</summary>
        public static bool Cancel(string window, Action idle = null) => Drive(window, idle, "key Escape");

        // The keys go only after the focus took; where the window stays, they are sent once more.
        static bool Drive(string window, Action idle, params string[] keys)
        {
            for (var attempt = 0; attempt < 2; attempt++)
            {
                if (!Visible().Contains(window)) return true;
                Xdotool("windowfocus --sync " + window);
                foreach (var key in keys) Xdotool(key);
                if (Until(() => !Visible().Contains(window), 30, idle)) return true;
            }
            return false;
        }

        static bool Until(Func<bool> done, double seconds, Action idle)
        {
            for (var sw = Stopwatch.StartNew(); ; Thread.Sleep(100))
            {
                if (done()) return true;
                if (sw.Elapsed.TotalSeconds >= seconds) return false;
                idle?.Invoke();
            }
        }

        static string[] Visible() => Xdotool("search --onlyvisible --name \".+\"").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

        // One xdotool call, ended after a minute if it hangs (a focus that never takes).
        static string Xdotool(string args)
        {
            using (var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                var output = p.StandardOutput.ReadToEndAsync();
                p.StandardError.ReadToEndAsync();
                if (!p.WaitForExit(60000)) { p.Kill(); return ""; }
                return output.Result;
            }
        }
    }
}
