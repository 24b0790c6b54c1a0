/*
 * Runs the installer's jobs against a sandbox folder (Dir) and the registry, in the order the app
 * calls them: recording an install, choosing a mode from what was recorded, parsing the uninstall
 * command line, extracting the payload and undoing an install. Two helpers carry most tests.
 * RecordInstall writes the target directory, the uninstall entry, the installer data and the
 * installed product list. Mode reads the directory back and compares the main program's recorded
 * version with the installer's own. Repeated RecordInstall calls within one test change what Mode
 * then reports, which the first test relies on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using InsMan.Cmn;
using Ionic.Zip;
using Microsoft.Win32;
using Xunit;

namespace InsMan.Tests
{
    /// <summary>
    /// The installer's jobs, through the methods App.xaml.cs and CpuProductList call, in their order.
    /// </summary>
    public class JobTests : Sandbox
    {
        const ProductShape Viewer = ProductShape.smartviewer;
        /// <summary>
        /// Key under which the recorded install leaves its uninstall entry, named after the
        /// product; one test reads UninstallString from it and a later one expects the key gone.
        /// </summary>
        static readonly string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + Config.GetProductName(Viewer);
        static readonly string ViewerExe = Config.GetProductName(Viewer) + ".exe";

        // The product CpuProductList.buttonStart_ClickAsync installs.
        InstallProduct Product(string ver) => new InstallProduct
        {
            installTargetDir = Dir, ProductIdShape = Viewer, DataIdShape = DataShape.AsSmartViewer_Program, text = "プログラム",
            dataList = new List<Data> { new Data { dataPath = new List<DataPath> { new DataPath { localPath = "InsMan.Data.SmartViewerData.zip" } }, installVer = ver } },
        };

        // App.IsInstalledSmartViewer followed by App.Install's choice.
        static string Mode()
        {
            Config.ReadInstallTargetDir(out var dir, Viewer);
            Config.LoadInstalledProductInfo(out var list, dir, Viewer, true);
            // The version is taken from the first data entry of the product whose DataIdShape is
            // the main program's; no such product or an empty dataList gives null, so the mode is
            // new.
            var ver = list.Find(p => p.DataIdShape == Config.GetMainProgramDataShape(Viewer))?.dataList.FirstOrDefault()?.installVer;
            if (string.IsNullOrEmpty(ver)) return "new";
            var installer = Config.GetInstallerVer();
            // Equal versions give repair, an installer newer than the installed version gives
            // update, and anything else (the installed version is newer) gives refuse; with the
            // installer between them, 0.9.0 yields update and 99.0.0 yields refuse.
            return Config.IsSameVer(ver, installer) ? "repair" : Config.IsNewVer(installer, ver) ? "update" : "refuse";
        }

        // InstallPage.RegInstallProductInfo for a new install.
        void RecordInstall(string ver)
        {
            Config.RegInstallTargetDir(Dir, Viewer);
            Install.RegInstallInfoToWindows(Dir, Product(ver), InstallMode.Non);
            Config.SaveInstallerData(Dir, Viewer, new InstallerData { NetType = NetConnectionType.Online, Option = OptionInstall.Non });
            // The product list is saved for the directory registered first, which is where Mode
            // looks; the first test needs each new call's version to be the one Mode reads next.
            Config.SaveInstalledProductInfo(new List<InstallProduct> { Product(ver) }, Viewer);
        }

        [Fact]
        public void InstalledVersionDecidesNewUpdateRepairOrRefuse()
        {
            // Nothing has been recorded yet, so no version is found and the mode is new.
            Assert.Equal("new", Mode());
            RecordInstall(Config.GetInstallerVer());
            Assert.Equal("repair", Mode());
            RecordInstall("0.9.0");
            Assert.Equal("update", Mode());
            RecordInstall("99.0.0");
            Assert.Equal("refuse", Mode());
        }

        [Fact]
        public void CommandLineSelectsUninstallOrInstall()
        {
            RecordInstall(Config.GetInstallerVer());
            string command;
            using (var key = Registry.LocalMachine.OpenSubKey(UninstallKey)) command = (string)key.GetValue("UninstallString");
            // Everything before the first space-slash, the executable path, is dropped, so only
            // the switch tokens reach ParseCommandLine, as they would in the process arguments.
            var args = command.Substring(command.IndexOf(" /", StringComparison.Ordinal)).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // App.Application_Startup's parse and App.GetUninstallInfo's test.
            var uninstall = Config.ParseCommandLine(Enum.GetNames(typeof(CommandKey)), args);
            // The uninstall entry must carry the product's numeric id, equal to the viewer's enum
            // value.
            Assert.True(int.TryParse(uninstall[nameof(CommandKey.UninstallProductId)], out var id));
            Assert.Equal((int)Viewer, id);
            var install = Config.ParseCommandLine(Enum.GetNames(typeof(CommandKey)), new string[0]);
            // With no arguments the entry holds no integer, which is how an install run is told
            // apart from an uninstall.
            Assert.False(int.TryParse(install[nameof(CommandKey.UninstallProductId)], out _));
        }

        [Fact]
        public void PayloadIsExtractedWithoutItsRootFolder()
        {
            // Result blocks until the extraction task ends; the test requires it to report true.
            Assert.True(Install.ExtractTaskAsync(Product(Config.GetInstallerVer()), Dir).Result);

            using (var zip = ZipFile.Read(typeof(Install).Assembly.GetManifestResourceStream("InsMan.Data.SmartViewerData.zip")))
            {
                // The first entry's path starts with the zip's root folder; every file must land
                // under Dir with that folder and its slash removed, so root/WinFileAccess.exe ends
                // up as Dir/WinFileAccess.exe.
                var root = zip.Entries.First().FileName.Split('/')[0];
                Assert.False(Directory.Exists(Path.Combine(Dir, root)));
                Assert.True(System.IO.File.Exists(Path.Combine(Dir, "WinFileAccess.exe")));
                foreach (var entry in zip.Entries.Where(e => !e.IsDirectory))
                    Assert.True(System.IO.File.Exists(Path.Combine(Dir, entry.FileName.Substring(root.Length + 1))), entry.FileName);
            }
        }

        [Fact]
        public void UninstallRemovesWhatTheInstallRecorded()
        {
            RecordInstall(Config.GetInstallerVer());
            // App Paths is not written by RecordInstall, so it is registered here to give the
            // uninstall steps an entry to remove.
            Config.RegAppPaths(ViewerExe, Path.Combine(Dir, ViewerExe));
            var ini = Path.Combine(Dir, "c_installer.ini");
            Assert.True(System.IO.File.Exists(ini));
            Assert.Equal("repair", Mode());

            // App.Uninstall, less the shell steps (shortcuts, start menu) and the per-user key.
            Config.ReadInstallTargetDir(out var installDir, Viewer);
            // installDir is read before UnregInstallTargetDir erases the record it comes from,
            // because the product-info and installer-data deletions still need the folder.
            WinCtrl.UnRegUninstallInfo(Viewer);
            Config.UnregInstallTargetDir(Viewer);
            Config.DeleteInstalledProductInfo(installDir, new InstallProduct { ProductIdShape = Viewer });
            Config.DeleteInstallerData(installDir, Viewer);
            Config.UnRegAppPaths(ViewerExe);

            Assert.Null(Registry.LocalMachine.OpenSubKey(UninstallKey));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + ViewerExe));
            // ReadInstallTargetDir returns false once the directory record is gone.
            Assert.False(Config.ReadInstallTargetDir(out _, Viewer));
            Config.LoadInstalledProductInfo(out var left, Dir, Viewer, true);
            Assert.Empty(left);
            // The ini that appeared after RecordInstall must be removed as well.
            Assert.False(System.IO.File.Exists(ini));
            // With nothing recorded, Mode goes back to new.
            Assert.Equal("new", Mode());
        }

        [Fact]
        public void DebugSwitchIsReadAndLiftsTheSpaceCheck()
        {
            // Config.CheckDebugMode(commandLine) turns debug mode on when this entry is not null.
            Assert.NotNull(Config.ParseCommandLine(Enum.GetNames(typeof(CommandKey)), new[] { "/d" })[nameof(CommandKey.d)]);
            Assert.Null(Config.ParseCommandLine(Enum.GetNames(typeof(CommandKey)), new string[0])[nameof(CommandKey.d)]);

            var huge = Product(Config.GetInstallerVer());
            // A size of 1e12 is far beyond the free space of the test machine, so only debug mode
            // can let the check pass.
            huge.dataList[0].dataPath[0].fileSize = 1e12;
            Config.DebugMode = true;
            // An empty message means no shortage was reported; debug mode must suppress the report
            // even for this size.
            Assert.Equal("", Install.CheckInstallFreeSpace(new List<InstallProduct> { huge }, InstallMode.New).ToString());
        }
    }
}
