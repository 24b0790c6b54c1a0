/*
 * Wraps the Windows features the installer needs: process and key-state checks, HKLM uninstall
 * entries, all-users shortcuts through WScript.Shell, sleep suppression, antivirus lookup through
 * WMI, drive and folder checks, folder ACLs and relative paths. It can also start a program at low
 * integrity by duplicating the current token. It also times download, extraction and copying per
 * MB into the shared baseInfo, and CalcDownloadTime, CalcExtrTime and CalcCopyTime multiply those
 * values by a size in MB. Most operations log through Log.InstallStep, and many turn exceptions
 * into false or a message string.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace InsMan.Cmn
{
    /// <summary>
    /// Windowsの機能(レジストリ、ショートカット、プロセス、ドライブ、キー状態)の操作
    /// </summary>
    public static class WinCtrl
    {
        /// <summary>
        /// Each product gets a subkey named after its product name under this HKLM path, which
        /// Windows reads for its list of installed programs.
        /// </summary>
        private const string UninstallRegPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        [DllImport("user32.dll")] private static extern short GetAsyncKeyState(int vKey);
        [DllImport("kernel32.dll")] private static extern uint SetThreadExecutionState(uint esFlags);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)] private static extern bool DeleteFile(string path);

        public static bool CheckRunning(string[] appNames)
        {
            // Names are process names as GetProcessesByName expects them. The result is true if
            // any name has a running process, and an empty array gives false.
            return appNames.Any(name => Process.GetProcessesByName(name).Length > 0);
        }

        /// <summary>
        /// Windowsのビルド番号。111:レジストリから読めない、222:数値でない
        /// </summary>
        public static int GetWindowsBuildVersion()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false))
                {
                    var build = key?.GetValue("CurrentBuildNumber") as string;
                    if (string.IsNullOrEmpty(build)) return 111;
                    // The build number is stored as a string value. Besides a missing value, any
                    // exception also yields 111 and is logged as a non-error step.
                    return int.TryParse(build, out int ver) ? ver : 222;
                }
            }
            catch (Exception e)
            {
                Log.InstallStep($"OSのバージョン取得失敗：{e.Message}", false);
                return 111;
            }
        }

        /// <summary>
        /// The high bit (0x8000) of GetAsyncKeyState is set while the key is down. The result is
        /// true if any of the given keys is down.
        /// </summary>
        private static bool IsKeyPressed(params int[] vKeys) => vKeys.Any(k => (GetAsyncKeyState(k) & 0x8000) != 0);
        public static bool IsCtrlKeyPressed() => IsKeyPressed(0x11);
        public static bool IsShiftKeyPressed() => IsKeyPressed(0x10);
        public static bool IsAltKeyPressed() => IsKeyPressed(0x12);
        /// <summary>
        /// Checks both the left and the right Windows key.
        /// </summary>
        public static bool IsWinKeyPressed() => IsKeyPressed(0x5B, 0x5C);

        #region アンインストール情報
        public static bool RegUninstallInfo(string exePath, string uninstallCommand, ProductShape shape)
        {
            var name = Config.GetProductName(shape);
            try
            {
                // CreateSubKey opens the key if it already exists, so running this again
                // overwrites the values. It needs write access to HKLM.
                using (var key = Registry.LocalMachine.CreateSubKey(UninstallRegPath + name))
                {
                    key.SetValue("DisplayName", name);
                    key.SetValue("DisplayIcon", exePath);
                    key.SetValue("DisplayVersion", Config.GetInstallerVer());
                    key.SetValue("Publisher", "Northwind Soft");
                    key.SetValue("UninstallString", uninstallCommand);
                    // NoModify and NoRepair set to the DWORD 1 remove the modify and repair
                    // options for the entry.
                    key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                    key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                }
                Log.InstallStep($"{name}のアンインストール情報を登録", false);
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep($"{name}のアンインストール情報の登録失敗：{e.Message}", true);
                return false;
            }
        }

        public static bool UnRegUninstallInfo(ProductShape shape)
        {
            var name = Config.GetProductName(shape);
            try
            {
                // The false argument makes a missing key not an error, so removing twice still
                // returns true.
                Registry.LocalMachine.DeleteSubKeyTree(UninstallRegPath + name, false);
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep($"{name}のアンインストール情報の削除失敗：{e.Message}", true);
                return false;
            }
        }
        #endregion

        #region ショートカット
        private static void CreateShortcut(string linkPath, string targetPath, string args, int icon)
        {
            // Late-bound COM through dynamic. Creating a shortcut object for a path and calling
            // Save writes the .lnk file, and any COM error is thrown to the caller.
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            dynamic link = shell.CreateShortcut(linkPath);
            link.TargetPath = targetPath;
            link.Arguments = args;
            link.WorkingDirectory = Path.GetDirectoryName(targetPath);
            // Icon location takes the form "path,index", for example "C:\App\a.exe,0".
            link.IconLocation = $"{targetPath},{icon}";
            link.Save();
        }

        /// <summary>
        /// Uses the all-users desktop, not the current user's desktop.
        /// </summary>
        private static string DesktopLink(string name) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), name + ".lnk");

        private static string StartMenuDir(string rootName) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), rootName);

        public static bool RegDesktopShortcut(string targetPath, string name, string args, int icon)
        {
            // There is no false return; a failure inside CreateShortcut comes out as an exception.
            CreateShortcut(DesktopLink(name), targetPath, args, icon);
            Log.InstallStep($"デスクトップに{name}のショートカットを作成", false);
            return true;
        }

        /// <summary>
        /// targetPathを指しているショートカットだけを削除する
        /// </summary>
        public static bool UnRegDesktopShortcut(string targetPath, string name)
        {
            var linkPath = DesktopLink(name);
            // A missing link counts as success.
            if (!System.IO.File.Exists(linkPath)) return true;
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            // Opening an existing .lnk loads its target. A case-insensitive mismatch returns false
            // and leaves a link that points elsewhere in place.
            if (string.Compare((string)shell.CreateShortcut(linkPath).TargetPath, targetPath, true) != 0) return false;
            return File.DeleteFile(linkPath);
        }

        public static bool RegStartMenu(string rootName, string name, string targetPath, string args)
        {
            var dir = StartMenuDir(rootName);
            // Creating a folder that already exists does nothing, so several items can share one
            // root folder.
            Directory.CreateDirectory(dir);
            CreateShortcut(Path.Combine(dir, name + ".lnk"), targetPath, args, 0);
            Log.InstallStep($"スタートメニューに{rootName}\\{name}を登録", false);
            return true;
        }

        /// <summary>
        /// 項目を削除し、空になったフォルダも削除する
        /// </summary>
        public static bool UnRegStartMenu(string rootName, string name)
        {
            var dir = StartMenuDir(rootName);
            var linkPath = Path.Combine(dir, name + ".lnk");
            // A link that exists but cannot be deleted returns false and leaves the folder as it
            // is.
            if (System.IO.File.Exists(linkPath) && !File.DeleteFile(linkPath)) return false;
            // The folder is removed only when nothing is left in it, so other items under the same
            // root survive.
            if (Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any()) Directory.Delete(dir);
            return true;
        }
        #endregion

        #region スリープ抑止
        /// <summary>
        /// ES_CONTINUOUS keeps the state until the next call that includes it; OFF passes only
        /// ES_CONTINUOUS, which clears the system-required flag again.
        /// </summary>
        public static void DeterWindowsSleepON() => SetThreadExecutionState(0x80000000 | 0x00000001); // ES_CONTINUOUS | ES_SYSTEM_REQUIRED
        public static void DeterWindowsSleepOFF() => SetThreadExecutionState(0x80000000);
        #endregion

        public static string ReadAntiVirusProduct()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(@"root\SecurityCenter2", "SELECT displayName FROM AntiVirusProduct"))
                {
                    // With no products registered the joined list is empty, so the text ends right
                    // after the colon. Any failure returns an error text instead of throwing.
                    var names = searcher.Get().Cast<ManagementObject>().Select(o => (string)o["displayName"]);
                    return "ウイルス対策ソフト：" + string.Join(", ", names);
                }
            }
            catch (Exception e)
            {
                return "ウイルス対策ソフトの取得失敗：" + e.Message;
            }
        }

        #region ドライブ・フォルダ
        /// <summary>
        /// インストールできる場所か(固定ドライブのみ)。できなければdriveLetterにドライブ名
        /// </summary>
        public static bool CanInstallPath(out string driveLetter, string path)
        {
            // For example, "D:\Apps" gives "D:\" and a UNC path gives "\\server\share", which is
            // rejected. A relative path has an empty root and is also rejected.
            driveLetter = GetRootDriveName(path);
            if (string.IsNullOrEmpty(driveLetter) || driveLetter.StartsWith(@"\\")) return false;
            var drive = new DriveInfo(driveLetter);
            // A drive that is not ready, or a removable, network or optical drive, is refused.
            return drive.IsReady && drive.DriveType == DriveType.Fixed;
        }

        public static string GetRootDriveName(string path)
        {
            // Path characters that Path.GetPathRoot rejects with ArgumentException give an empty
            // string instead of an exception.
            try { return Path.GetPathRoot(path) ?? string.Empty; }
            catch (ArgumentException) { return string.Empty; }
        }

        public static double GetDirectorySize(string dir)
        {
            if (!Directory.Exists(dir)) return 0;
            // Adds up the file lengths in all subfolders as a double; a missing folder gives 0.
            return new DirectoryInfo(dir).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => (double)f.Length);
        }

        /// <summary>
        /// driveにneedバイトの空きがあるか。足りなければshortageに不足バイト数
        /// </summary>
        public static bool CheckFreeSpace(out double shortage, double need, string drive)
        {
            // The shortage is negative when there is room to spare. With need = 500 and free = 800
            // it is -300, so the result is true.
            shortage = need - new DriveInfo(drive).AvailableFreeSpace;
            return shortage <= 0;
        }

        public static string FileSizeToString(double size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            int i = 0;
            // Divides by 1024 until the value is below 1024 or the unit is TB. For example, 1536
            // becomes 1.5 KB and 500 stays 500 B.
            for (; size >= 1024 && i < units.Length - 1; i++) size /= 1024;
            return $"{size:0.##} {units[i]}";
        }

        /// <summary>
        /// ダウンロードしたファイルの「インターネットから取得」の印(Zone.Identifierストリーム)を消す
        /// </summary>
        public static bool DeleteZoneID(string path) => DeleteFile(path + ":Zone.Identifier");

        /// <summary>
        /// フォルダをUsersグループがフルコントロールできるようにする(配下にも継承)
        /// </summary>
        public static bool SetAccessRule(string dir)
        {
            try
            {
                // The rule is added to the existing ACL. The container and object inheritance
                // flags make subfolders and files receive it too.
                var security = Directory.GetAccessControl(dir);
                security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                Directory.SetAccessControl(dir, security);
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep($"{dir}のアクセス権設定失敗：{e.Message}", true);
                return false;
            }
        }

        public static string GetRelativePath(string rootDir, string path)
        {
            // The trailing separator is needed because a Uri base without it treats the last
            // folder as a file. With "C:\App" and "C:\App\data\x.txt" the result is data\x.txt; a
            // path outside the root comes back with ..\ segments.
            var root = new Uri(rootDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            // UnescapeDataString undoes the Uri escaping, so %20 turns back into a space.
            return Uri.UnescapeDataString(root.MakeRelativeUri(new Uri(path)).ToString()).Replace('/', Path.DirectorySeparatorChar);
        }
        #endregion

        #region 低い整合性レベルでの起動
        /// <summary>
        /// These structs mirror the Win32 TOKEN_MANDATORY_LABEL, STARTUPINFO and
        /// PROCESS_INFORMATION layouts, so the field order and types must stay as they are.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)] private struct TokenMandatoryLabel { public IntPtr Sid; public uint Attributes; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct StartupInfo { public int cb; public string reserved, desktop, title; public int x, y, xSize, ySize, xChars, yChars, fill, flags; public short show, reserved2; public IntPtr reserved3, stdIn, stdOut, stdErr; }
        [StructLayout(LayoutKind.Sequential)] private struct ProcessInformation { public IntPtr process, thread; public int processId, threadId; }

        [DllImport("advapi32.dll", SetLastError = true)] private static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);
        [DllImport("advapi32.dll", SetLastError = true)] private static extern bool DuplicateTokenEx(IntPtr token, uint access, IntPtr attributes, int level, int type, out IntPtr newToken);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)] private static extern bool ConvertStringSidToSid(string sid, out IntPtr psid);
        [DllImport("advapi32.dll", SetLastError = true)] private static extern bool SetTokenInformation(IntPtr token, int infoClass, ref TokenMandatoryLabel info, int length);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string? app, StringBuilder cmd, IntPtr pa, IntPtr ta, bool inherit, uint flags, IntPtr env, string dir, ref StartupInfo si, out ProcessInformation pi);
        [DllImport("kernel32.dll")] private static extern bool CloseHandle(IntPtr handle);
        [DllImport("kernel32.dll")] private static extern IntPtr LocalFree(IntPtr mem);
        [DllImport("advapi32.dll")] private static extern int GetLengthSid(IntPtr sid);

        /// <summary>
        /// 自身のトークンを複製して整合性レベルを低(S-1-16-4096)にし、その権限でアプリを起動する
        /// </summary>
        public static bool CreateLowIntegrityProcess(string path)
        {
            IntPtr token = IntPtr.Zero, lowToken = IntPtr.Zero, sid = IntPtr.Zero;
            try
            {
                // TOKEN_DUPLICATE | TOKEN_QUERY | TOKEN_ASSIGN_PRIMARY | TOKEN_ADJUST_DEFAULT, SecurityImpersonation, TokenPrimary
                if (!OpenProcessToken(Process.GetCurrentProcess().Handle, 0x0002 | 0x0008 | 0x0001 | 0x0080, out token)) return false;
                // A desired access of 0 gives the new token the same access as the source token.
                if (!DuplicateTokenEx(token, 0, IntPtr.Zero, 2, 1, out lowToken)) return false;
                if (!ConvertStringSidToSid("S-1-16-4096", out sid)) return false;
                var label = new TokenMandatoryLabel { Sid = sid, Attributes = 0x20 }; // SE_GROUP_INTEGRITY
                // The length covers the label struct plus the SID it points to.
                if (!SetTokenInformation(lowToken, 25, ref label, Marshal.SizeOf(label) + GetLengthSid(sid))) return false; // TokenIntegrityLevel
                // cb must hold the struct size, or CreateProcessAsUser rejects the struct.
                var si = new StartupInfo { cb = Marshal.SizeOf(typeof(StartupInfo)) };
                // The command line is a StringBuilder because the wide-character API may write
                // into that buffer. The path is quoted so that spaces survive, and the working
                // folder is the folder of the program.
                if (!CreateProcessAsUser(lowToken, null, new StringBuilder($"\"{path}\""), IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, Path.GetDirectoryName(path), ref si, out var pi)) return false;
                // The handles are closed right away, so the method does not wait for the started
                // process.
                CloseHandle(pi.process);
                CloseHandle(pi.thread);
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep($"{path}の起動失敗：{e.Message}", false);
                return false;
            }
            finally
            {
                // Runs on every path, including the early false returns. The SID from
                // ConvertStringSidToSid is freed with LocalFree.
                if (sid != IntPtr.Zero) LocalFree(sid);
                if (lowToken != IntPtr.Zero) CloseHandle(lowToken);
                if (token != IntPtr.Zero) CloseHandle(token);
            }
        }
        #endregion

        #region インストール時間の予測
        /// <summary>
        /// 計測した1MBあたりの処理時間(ミリ秒)
        /// </summary>
        public static BenchmarkInfo baseInfo { get; } = new BenchmarkInfo();

        public static double CalcDownloadTime(double mbyte) => mbyte * baseInfo.download;
        public static double CalcExtrTime(double mbyte) => mbyte * baseInfo.extract;
        public static double CalcCopyTime(double mbyte) => mbyte * baseInfo.copy;

        /// <summary>
        /// ダウンロード(サーバーからの取得)、展開、コピーの1MBあたりの時間を測る。
        /// 展開とコピーはインストール先の作業フォルダで、コピーは引継ぎデータがあるときだけ測る。
        /// </summary>
        public static async Task<bool> BenchmarkDownloadTime(string installDir, OverwriteADPaths overwritePaths)
        {
            const double mb = 1024 * 1024;
            var workDir = Path.Combine(installDir, "~benchmark");
            // If the install folder did not exist before, the finally block deletes the whole
            // folder so that no empty folder is left behind; otherwise it deletes only the work
            // folder.
            bool createdInstallDir = !Directory.Exists(installDir);
            try
            {
                Directory.CreateDirectory(workDir);
                var watch = Stopwatch.StartNew();
                byte[] received;
                using (var wc = new WebClientProxy())
                {
                    received = await NetWork.Timeout(wc.DownloadDataTaskAsync(Config.ServerApi(WebAPI.ReleaseNotes)), NetWork.DefaultTimeout);
                }
                // Zero bytes returns false before the division, and the download figure keeps its
                // previous value.
                if (received.Length == 0) return false;
                // For example, 512 KB received in 100 ms is 0.5 MB, which gives 200 ms per MB. The
                // timing starts before the client is created.
                baseInfo.download = watch.ElapsedMilliseconds / (received.Length / mb);

                // A 4 MB random sample hardly compresses, so extracting it measures about 4 MB of
                // real work. Building the zip is not timed.
                var sample = new byte[4 * (int)mb];
                new Random().NextBytes(sample);
                var samplePath = Path.Combine(workDir, "sample.dat");
                System.IO.File.WriteAllBytes(samplePath, sample);
                var zipPath = Path.Combine(workDir, "sample.zip");
                using (var zip = new Ionic.Zip.ZipFile()) { zip.AddFile(samplePath, ""); zip.Save(zipPath); }
                watch.Restart();
                await Task.Run(() => { using (var zip = Ionic.Zip.ZipFile.Read(zipPath)) zip.ExtractAll(Path.Combine(workDir, "extract"), Ionic.Zip.ExtractExistingFileAction.OverwriteSilently); });
                baseInfo.extract = watch.ElapsedMilliseconds / (sample.Length / mb);

                // Reset to 0 first, so CalcCopyTime returns 0 when there is no data to carry over.
                baseInfo.copy = 0;
                if (overwritePaths != null && !overwritePaths.IsEmpty())
                {
                    watch.Restart();
                    await Task.Run(() => System.IO.File.Copy(samplePath, Path.Combine(workDir, "copy.dat"), true));
                    baseInfo.copy = watch.ElapsedMilliseconds / (sample.Length / mb);
                }
                return true;
            }
            catch (Exception e)
            {
                // Any failure, including a download timeout, is logged as a non-error step and the
                // figures measured so far are kept.
                Log.InstallStep($"環境の測定で例外：{e.Message}", false);
                return false;
            }
            finally
            {
                File.DeleteDirectory(createdInstallDir ? installDir : workDir);
            }
        }
        #endregion
    }
}
