/*
 * Runs a WPF installer and uninstaller for a single viewer product. Application_Startup parses the
 * command line. It refuses to start while the product is running or while another installer
 * instance holds the named mutex, and otherwise hands control to AppStart. AppStart sets the theme
 * and checks the Windows build. It then runs Uninstall when the command line carries a parsable
 * product id, or Install, which steps through notes, agreement and product-list pages and
 * registers shortcuts once files are in place. Every path ends in an explicit Shutdown, because
 * ShutdownMode is switched to OnExplicitShutdown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json;
using InsMan.InsPage;
using MahApps.Metro;
using InsMan.Cmn;
using System.Linq;
using Ionic.Zip;

namespace InsMan
{
    public partial class App : Application
    {
        /// <summary>
        /// Per-user registry key that DeleteCurrentUserRegKey removes both on uninstall and at the
        /// end of a successful install.
        /// </summary>
        private const string REG_KEY_PATH = @"SOFTWARE\CPU Inc.\A's Smart Viewer";
        /// <summary>
        /// Named system mutex shared by every installer instance. Application_Startup takes it
        /// without waiting, so a second instance fails at once instead of blocking.
        /// </summary>
        static private Mutex mutex = new Mutex(false, "701213c5-8262-4ac5-abcc-1186627c1022");

        /// <summary>
        /// Start-menu folder name. Install registers and Uninstall removes the program and tool
        /// entries using these names, so they must stay equal on both paths or entries are left
        /// behind.
        /// </summary>
        static string MenuRootName { set; get; } = $"A's Smart Viewer";
        /// <summary>
        /// Executable name joined to the install directory for the desktop shortcut, the start-menu
        /// entry and the App Paths registration.
        /// </summary>
        static string programFileName { set; get; } = "A's Smart Viewer.exe";
        static string licenseToolName { set; get; } = $"ライセンス管理ツール";
        static string AtLoutToolName { set; get; } = $"WEBﾗｲｾﾝｽ自動ﾛｸﾞｱｳﾄ設定ﾂｰﾙ";


        /// <summary>
        /// The debug flag set from the command line here decides whether the running-product check
        /// and, later, the 64-bit check are bypassed.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Fixes the product and online mode in the shared Config and Offline state before any
            // later step reads them.
            Config.AloneInstallProduct = ProductShape.smartviewer;

            Offline.OfflineMode = false; //オフラインモード

            //描画モードの指定
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;

            //プロセスに渡されたコマンドラインのパース
            var commandLine = Config.ParseCommandLine(Enum.GetNames(typeof(CommandKey)), e.Args);

            //コマンドから -debug パラメータが付いていた場合はデバッグモード=true
            Config.CheckDebugMode(commandLine);

            //A's Smart Viewerが使用しているとき
            string[] appNames = { "A's Smart Viewer" };
            // In debug mode the check for an already running viewer is skipped entirely.
            if (!Config.DebugMode && WinCtrl.CheckRunning(appNames))
            {
                InsMan.Cmn.MessageBox.Show("A's Smart Viewerが起動中です。\r\n終了してから再度起動してください。");
                Shutdown();
                return;
            }
            bool hasHandle = false;
            try
            {
                // WaitOne(0) polls without blocking. True means this process now owns the mutex
                // and must release it in finally.
                hasHandle = mutex.WaitOne(0, false);
                if (hasHandle == false)
                {
                    //Mutexを得られなかった場合、プロセスを終了する
                    InsMan.Cmn.MessageBox.Show($"インストーラー({Config.InstallerModuleName()})がすでに起動されているか、終了処理中です。\r\nしばらく待ってからもう一度実行してください。\r\n\r\nインストーラー({Config.InstallerModuleName()})を同時に起動することはできません。");
                    // Shutdown only requests the exit. The return below still runs, and finally
                    // releases nothing because hasHandle is false.
                    Shutdown();
                }
                else
                {
                    // AppStart runs the whole install or uninstall flow before returning. The
                    // mutex therefore stays held for that entire time and is released only
                    // afterwards in finally.
                    AppStart(commandLine);
                }
                return;
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex means an earlier instance exited while owning it. Ownership
                // still passes to this thread, so the flag is set to release it and startup
                // continues normally.
                hasHandle = true;
                AppStart(commandLine);
                return;
            }
            finally
            {
                if (hasHandle)
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        //テーマカラーの初期化
        private void InitThemeColor()
        {
            // Keeps the currently detected base theme (Item1) and replaces only the accent colour.
            Tuple<AppTheme, Accent> tupple = ThemeManager.DetectAppStyle(Current);
            ThemeManager.ChangeAppStyle(Current,
                                        ThemeManager.GetAccent("Crimson"),
                                        tupple.Item1);
        }

        //インストーラー本体開始
        private void AppStart(Dictionary<string, string> commandLine)
        {
            InitThemeColor();

            // In this mode closing windows never ends the process, so every exit path below must
            // call Shutdown itself.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            int osVer = WinCtrl.GetWindowsBuildVersion();
            // Holding Ctrl at startup forces the value 333, which routes into the
            // CannotGetOSVersion page instead of the build-number check.
            if (WinCtrl.IsCtrlKeyPressed())
            {
                Log.InstallStep("OSのバージョンチェックを行いませんでした。", false);
                osVer = 333;
            }
            // The values 111, 222 and 333 all show the CannotGetOSVersion page. Any other value is
            // compared as a build number.
            switch (osVer)
            {
                case 111:
                case 222:
                case 333: //Ctrlキーを押下、起動
                    {
                        CannotGetOSVersion page = new CannotGetOSVersion();
                        InsMan.Cmn.Install.ShowPage(page, 480, 600);
                        // Only a result of exactly 1 falls through to the uninstall or install
                        // decision.
                        if (page.CannotGetOSVersionRes != 1) //「否」または強制クローズなら終了
                        {
                            Shutdown();
                            return;
                        }
                        //『はい』なら続ける
                    }
                    break;
                default:
                    {
                        // Builds up to and including 19045 see the end-of-support page and then
                        // exit, whatever that page returns. Higher builds fall through.
                        if (osVer <= 19045)
                        {
                            EndSupportOSWindow page = new EndSupportOSWindow();
                            InsMan.Cmn.Install.ShowPage(page, 480, 600);
                            Shutdown();
                            return;
                        }
                        break;
                    }
            }

            //アンインストール処理かどうか判定
            int uninstallId;
            // An uninstall request skips the 64-bit check and goes straight into Uninstall.
            if (GetUninstallInfo(out uninstallId, commandLine))
            {
                Uninstall();
                InsMan.Cmn.MessageBox.Show("アンインストールが完了しました。");
            }
            else
            {
                // The 64-bit requirement is enforced only for installs, and not in debug mode.
                if (!Config.DebugMode && !Environment.Is64BitOperatingSystem)
                {
                    InsMan.Cmn.MessageBox.Show("ご利用の環境では、インストールできません。A's Smart Viewerは64bitOSでのみ動作します。");
                    Shutdown();
                    return;
                }
                Install();
            }
            // Reached after a finished uninstall and after any Install result, whether true or
            // false.
            Shutdown();
        }

        //アンインストール要求の解析
        private bool GetUninstallInfo(out int productId, Dictionary<string, string> commandLine)
        {
            // productId stays 0 unless the value under the UninstallProductId key parses as an
            // int. For example, "5" gives productId 5 and true, while "" or "abc" give false and a
            // normal install.
            productId = 0;

            //製品IDが存在しているかチェック
            if (int.TryParse(commandLine[Enum.GetName(typeof(CommandKey), CommandKey.UninstallProductId)!], out int uninstallId))
            {
                productId = uninstallId;

                return true;
            }

            return false; // 通常起動
        }

        //製品のアンインストール
        public static bool Uninstall()
        {
            // Initialises logging with the uninstall log type before any InstallStep call below.
            Log.InitUserInfo(LogType.Uninstall);
            string installerVer = Config.GetInstallerVer();

            Log.InstallStep($"{Config.GetProductName(ProductShape.smartviewer)}のアンインストールの開始：インストーラー本体のバージョン：{installerVer}", false);

            //アンインストール前にインストールフォルダの値を取得しておく
            Config.ReadInstallTargetDir(out string installDir, ProductShape.smartviewer);

            //標準方式：アンインストール情報の削除
            WinCtrl.UnRegUninstallInfo(ProductShape.smartviewer); // レジストリ

            //インストールパス情報の削除
            Config.UnregInstallTargetDir(ProductShape.smartviewer); // レジストリ

            //メタ情報の削除
            InstallProduct installProduct = new InstallProduct
            {
                ProductIdShape = ProductShape.smartviewer
            };
            // Uses the installDir read at the start, ahead of UnregInstallTargetDir, so these
            // deletions and the desktop shortcut path still know the folder.
            Config.DeleteInstalledProductInfo(installDir, installProduct);

            Config.DeleteInstallerData(installDir, ProductShape.smartviewer);

            string productName = Config.GetProductName(ProductShape.smartviewer);

            //デスクトップのショートカット登録解除
            WinCtrl.UnRegDesktopShortcut(Path.Combine(installDir, programFileName), productName); // デスクトップ

            //スタートメニュー登録解除
            WinCtrl.UnRegStartMenu(MenuRootName, productName); // スタートメニュー
            // The same three start-menu names registered in Install's OnEndInstall handler are
            // removed here, followed by the App Paths entry.
            WinCtrl.UnRegStartMenu(MenuRootName, licenseToolName); // スタートメニュー
            WinCtrl.UnRegStartMenu(MenuRootName, AtLoutToolName); // スタートメニュー

            Config.UnRegAppPaths(programFileName); // レジストリ
            // Removes the leftover per-user key as well. A missing key is simply ignored by
            // DeleteCurrentUserRegKey.
            DeleteCurrentUserRegKey(REG_KEY_PATH);

            Log.InstallStep($"{Config.GetProductName(ProductShape.smartviewer)}のアンインストールの完了", false);
            // Always returns true; the steps above report nothing back through this value.
            return true;
        }

        //A's Smart ViewerがすでにセットアップされているかどうかとA's Smart Viewerのバージョン確認
        static private bool IsInstalledSmartViewer(out string? installver)
        {
            // Set to null first, so every false return before the version is read leaves it null.
            installver = null;

            Config.ReadInstallTargetDir(out string installDir, ProductShape.smartviewer);

            Config.LoadInstalledProductInfo(out var InstalledProducts, installDir, ProductShape.smartviewer, true);
            DataShape MainProgramDataShape = Config.GetMainProgramDataShape(ProductShape.smartviewer);
            // Looks up the entry for the main program's data shape in the saved product metadata.
            // No matching entry, no data item or an empty version string all count as not
            // installed.
            var target = InstalledProducts.Find(load => load.DataIdShape == MainProgramDataShape);
            if (target == null) return false;

            var firstData = target.dataList.FirstOrDefault();
            if (firstData == null) return false;

            // Only the first Data item's version is taken as the installed version.
            installver = firstData.installVer;

            if (string.IsNullOrEmpty(installver)) return false;

            return true;
        }

        static public bool Install()
        {
            Log.InstallStep($"A's Smart Viewer インストーラーの開始", false);
            Config.CheckDebugMode(); //デバッグモードの切替

            //A's Smart Viewerがすでにインストールされているかどうか
            string installedVer = string.Empty;
            // Mode starts as New with an empty installedVer, and the comparisons below may switch
            // it. For example, installed 1.00.000 with installer 1.00.000 gives Repair. Installed
            // 1.00.000 with installer 1.01.000 gives Update when IsNewVer reports the installer as
            // newer.
            InstallMode mode = InstallMode.New;

            if (IsInstalledSmartViewer(out var ver))
            {
                string installerVer = Config.GetInstallerVer();
                if (Config.IsSameVer(ver, installerVer))
                {   //インストーラーVerと同一なら、修復・再インストール
                    installedVer = ver;
                    mode = InstallMode.Repair;
                    Log.InstallStep("同Verがインストール済みなため修復モード開始", false);
                }
                else if (Config.IsNewVer(installerVer, ver))
                {   //インストーラーVerが新しければ、アップデート
                    installedVer = ver;
                    mode = InstallMode.Update;
                    Log.InstallStep("旧Verがインストール済みなためアップデートモード開始", false);
                }
                else
                {   //インストーラーVerが古ければ、インストールしない。

                    // When the installed version is newer and debug mode is on, the flow continues
                    // as a New install with installedVer left empty.
                    if (!Config.DebugMode)
                    {   //デバッグ中でなければ、インストーラーを終了する。
                        Log.InstallStep("より新しいバージョンの製品がインストール済みなため終了", false);
                        System.Windows.MessageBox.Show("より新しいバージョンの製品がインストールされています。");
                        return false;
                    }
                }
            }

            //起動前の注意

            if (!InsMan.Cmn.Install.ShowPage(new StartNotes(), 480, 600)) return false;

            // A false result from the StartNotes page has already ended Install with false. The
            // Agreement and product-list pages follow the same pattern.
            Config.CheckDebugMode(); //デバッグモードの切替

            //使用許諾

            if (!InsMan.Cmn.Install.ShowPage(new Agreement(), 480, 600)) return false;

            Config.CheckDebugMode(); //デバッグモードの切替

            // インストール一覧
            CpuProductList cpuProductList = new CpuProductList()
            {
                InstalledVer = installedVer,
                Mode = mode
            };
            // The handler receives an install directory when CpuProductList raises OnEndInstall.
            // Each registration has its own try/catch, so one failure is only logged and does not
            // stop the remaining shortcuts, the App Paths entry or the key cleanup.
            cpuProductList.OnEndInstall += async (installdir) =>
            {
                //デスクトップにショートカット登録
                string programPath = Path.Combine(installdir, programFileName);
                // Both tool paths point into the data plugins folder inside the install directory.
                // They are only built here, not checked for existence.
                string licenseTool = Path.Combine(installdir, "A's Smart Viewer_Data", "Plugins", "x86_64", "WebLicenseMan.exe");
                string atLOutTool = Path.Combine(installdir, "A's Smart Viewer_Data", "Plugins", "x86_64", "AtLoutToolSV.exe");

                string productName = Config.GetProductName(ProductShape.smartviewer);

                try
                {
                    WinCtrl.RegDesktopShortcut(programPath, productName, "", 0); // デスクトップ
                }
                catch (Exception ex)
                {
                    Log.InstallStep("デスクトップショートカット作成で例外: " + ex.Message, true);
                }

                //スタートメニューに登録
                try
                {
                    WinCtrl.RegStartMenu(MenuRootName, productName, programPath, ""); // スタートメニュー
                }
                catch (Exception ex)
                {
                    Log.InstallStep("スタートメニュー(本体)作成で例外: " + ex.Message, true);
                }

                //スタートメニューに登録
                try
                {
                    WinCtrl.RegStartMenu(MenuRootName, licenseToolName, licenseTool, ""); // スタートメニュー
                }
                catch (Exception ex)
                {
                    Log.InstallStep("スタートメニュー(ライセンスツール)作成で例外: " + ex.Message, true);
                }

                //スタートメニューに登録
                try
                {
                    WinCtrl.RegStartMenu(MenuRootName, AtLoutToolName, atLOutTool, ""); // スタートメニュー
                }
                catch (Exception ex)
                {
                    Log.InstallStep("スタートメニュー(自動ログアウトツール)作成で例外: " + ex.Message, true);
                }

                try
                {
                    Config.RegAppPaths(programFileName, programPath); // レジストリ
                }
                catch (Exception ex)
                {
                    Log.InstallStep("AppPaths登録で例外: " + ex.Message, true);
                }

                try
                {
                    //旧バージョンの残留レジストリを削除する
                    DeleteCurrentUserRegKey(REG_KEY_PATH);
                }
                catch (Exception ex)
                {
                    Log.InstallStep("レジストリキー削除で例外: " + ex.Message, true);
                }
                return;
            };
            // The handler is attached before this page is shown, so it is already in place
            // whenever the page raises the event.
            if (!InsMan.Cmn.Install.ShowPage(cpuProductList, 480, 600)) return false;

            Log.WaitPostEnd();

            // Reached only after all three pages returned true and WaitPostEnd has come back.
            return true;
        }

        /// <summary>
        /// Opens the key read-only just to test whether it exists, and returns at once without
        /// logging if it does not. DeleteSubKey throws when the key still has subkeys; that
        /// exception is logged and swallowed.
        /// </summary>
        static private void DeleteCurrentUserRegKey(string keyPath)
        {
            var key = Registry.CurrentUser.OpenSubKey(keyPath, false);
            if (key == null) return;
            try
            {
                Registry.CurrentUser.DeleteSubKey(keyPath);
            }
            catch (Exception ex)
            {
                Log.InstallStep(ex.Message, true);
                return;
            }
            finally
            {
                Registry.CurrentUser.Close();//レジストリを閉じる
            }
            return;
        }
    }
}
