using System;
using System.IO;
using System.Linq;
using InsMan.Cmn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InsMan.Tests
{
    /// <summary>
    /// Every test runs against its own registry (Mono keeps HKLM in MONO_REGISTRY_PATH, read at first use)
    /// and its own folders; log posts are off (offline mode), the log files stay local. All of it is removed when the run ends.
    /// </summary>
    public abstract class Sandbox : IDisposable
    {
        static readonly string Root = Path.Combine(Path.GetTempPath(), "insman-tests-" + Guid.NewGuid().ToString("N"));
        // The installer's data and log folders (under CommonApplicationData), removed after the run when it made them.
        static readonly string[] NewDataDirs = new[] { "Northwind Soft", "CPU Inc" }
            .Select(d => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), d)).Where(d => !Directory.Exists(d)).ToArray();

        static Sandbox()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            EventHandler clean = (s, e) =>
            {
                if (Directory.Exists(Root)) Directory.Delete(Root, true);
                foreach (var d in NewDataDirs.Where(Directory.Exists)) Directory.Delete(d, true);
            };
            AppDomain.CurrentDomain.DomainUnload += clean;
            AppDomain.CurrentDomain.ProcessExit += clean;
        }

        protected readonly string Dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));

        protected Sandbox()
        {
            Offline.OfflineMode = true;
            Config.DebugMode = false;
            Directory.CreateDirectory(Dir);
        }

        public void Dispose()
        {
            Config.UnregInstallTargetDir(ProductShape.smartviewer);
            WinCtrl.UnRegUninstallInfo(ProductShape.smartviewer);
        }
    }
}
