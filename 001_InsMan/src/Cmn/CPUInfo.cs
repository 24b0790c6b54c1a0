/*
 * Installs, updates and removes the Informations tool under a folder in CommonApplicationData, and
 * keeps user contact data in an XML file under a separate folder. StandaloneInstall first compares
 * the version in Informations.xml from the DATA folder next to the running assembly with the
 * installed copy. It then ends any running Informations processes, unzips and copies the packaged
 * files, writes the App Paths and Run registry entries, uninstall info and a Start menu entry, and
 * launches the tool. Install instead asks a server for updater info and skips when the installed
 * module matches and Config.IsNewVer does not report the server version as newer than the saved
 * one. Otherwise it downloads the updater, extracts Ionic.Zip.dll from resources, records the
 * version in a JSON file and starts the updater with /s. Many failures are logged through
 * Log.InstallStep and turned into a false return instead of being thrown.
 */
using Microsoft.Win32;
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Diagnostics;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Net;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Reflection;

namespace InsMan.Cmn
{
    public static class CPUInfo
    {
        /// <summary>
        /// Used both as the folder name for the user data file and as the Start menu group in
        /// RegStartMenu and UnRegStartMenu, so changing it leaves existing data and menu entries
        /// behind.
        /// </summary>
        static string MenuRootName { get; set; } = "サンプル商会";
        static string MenuName { get; set; } = "CPUインフォメーション V4";
        /// <summary>
        /// Name given to the copy of the running installer in the install folder, so the uninstall
        /// command built by RegUninstallStandaloneCpuInfo points into that folder rather than
        /// wherever the installer was run from.
        /// </summary>
        static string CPUInfoStandaloneInstallerName { get; set; } = "cpuinfo_installer.exe";

        #region CPU情報
        // 都道府県コードなどCPU情報用の定数など
        static readonly string UpdaterModuleName = "Informations.Updater.exe";
        #endregion
        #region ローカルインストール
        /// <summary>
        /// Subfolder beside the running assembly that holds Informations.zip, Informations.xml and
        /// the updater files, read by CheckVer and ExtractAndCopyData.
        /// </summary>
        static string LocalInstallData { get; set; } = "DATA";
        #endregion

        #region 利用者登録情報
        /// <summary>
        /// Creates the folder before returning the path so that LoadUserData and SaveUserData can
        /// open the file directly. File here is the project's own helper, not System.IO.File, which
        /// is why the standard class is spelled out in full elsewhere.
        /// </summary>
        static string UserDataFilePath()
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), MenuRootName);
            File.CreateDir(dir);
            return Path.Combine(dir, "CPUUserData.dat");
        }

        /// <summary>
        /// Record stored in CPUUserData.dat by XmlSerializer, which needs the public parameterless
        /// constructor and public get/set properties, so any new field must follow the same shape
        /// to round-trip.
        /// </summary>
        public class UserInformation
        {
            /// <summary>
            /// New records start false and Save resets it to false whenever the contact fields
            /// change; nothing in this class sets it to true.
            /// </summary>
            public bool IsRegistered { get; set; }
            /// <summary>
            /// Assigned once in CreateNewUserData; Save keeps the loaded value, so the identity
            /// survives edits as long as the file stays readable.
            /// </summary>
            public Guid Guid { get; set; }
            //
            // 利用者情報
            //
            public string UserName { get; set; }        // 利用者名
            public string UserKanaName { get; set; }    // 利用者カナ名
            public string EMail { get; set; }           // 利用者電子メール
            public string PhoneNo { get; set; }         // 利用者電話番号
            public string FaxNo { get; set; }           // 利用者FAX番号
            public string PostCode { get; set; }        // 利用者郵便番号
            public string PrefectureCode { get; set; }  // 利用者都道府県コード
            public string Address { get; set; }     // 利用者市区町村
            public string SubAddress { get; set; }      // 利用者番地
            //
            // 所属情報
            //
            public string CompanyName { get; set; }     // 会社名
            public string CompanyKanaName { get; set; } // 会社カナ名
            public string Belonging { get; set; }       // 部署名など
            public string ShopName { get; set; }        // 支店名
        }

        // 都道府県情報[3]
        public static bool Load(out string prefectureCode, out string address, 
            out string phoneNo, out string companyName, out string defaultUserName)
        {
            // Outputs are set to empty first, so callers get empty strings rather than null when
            // the file is missing or fails to parse. After a successful load, values are copied as
            // stored and can be null if the XML lacked those elements.
            prefectureCode = string.Empty;
            address = string.Empty;
            phoneNo = string.Empty;
            companyName = string.Empty;
            defaultUserName = string.Empty;

            UserInformation userData;
            if (!LoadUserData(out userData))
            {
                // 初期状態を返す
                return false;
            }

            prefectureCode = userData.PrefectureCode;
            address = userData.Address;
            phoneNo = userData.PhoneNo;
            companyName = userData.CompanyName;
            defaultUserName = userData.UserName;

            return true;
        }

        /// <summary>
        /// Loading first keeps the Guid, UserName and all other stored fields; only the four
        /// passed-in fields are overwritten. If the file is missing or corrupt, LoadUserData
        /// returns false and a fresh record with a new Guid replaces it.
        /// </summary>
        public static bool Save(string prefectureCode, string address,
            string phoneNo, string companyName, string defaultUserName)
        {
            UserInformation userData;

            if (LoadUserData(out userData))    // ローカルに住所が登録されていたらそこだけ修正
            {
                userData.PrefectureCode = prefectureCode;
                userData.Address = address;
                userData.PhoneNo = phoneNo;
                userData.CompanyName = companyName;
                userData.IsRegistered = false;
            }
            else    // 登録されていなかったら新規登録
            {
                userData = CreateNewUserData(prefectureCode, address, phoneNo, companyName);
            }

            // ローカルに保存
            if (string.IsNullOrEmpty(userData.UserName))
            {
                // A name already on file wins: a stored "A" with default "B" keeps "A", while a
                // stored null or empty name takes "B".
                userData.UserName = defaultUserName;
            }
            SaveUserData(userData);

            return false;
        }

        /// <summary>
        /// Only these fields are set; UserName is filled afterwards by Save, and every other string
        /// stays null.
        /// </summary>
        static UserInformation CreateNewUserData(string prefectureCode, string address,
            string phoneNo, string companyName)
        {
            // 新規のＧＵＩＤで、利用者情報を生成
            return new UserInformation()
            {
                IsRegistered = false,
                Guid = Guid.NewGuid(),
                PrefectureCode = prefectureCode,
                Address = address,
                PhoneNo = phoneNo,
                CompanyName = companyName
            };
        }

        /// <summary>
        /// XmlSerializer maps the root element to the class name by default, so Informations.xml is
        /// read as a root &lt;response&gt; element with a &lt;version&gt; child; renaming the class
        /// or property changes what XML it expects.
        /// </summary>
        public class response
        {
            public string version { get; set; }
        };

        /// <summary>
        /// Returns false when the file is missing, fails to deserialize or has an empty version.
        /// CheckVer gives each false a different meaning depending on which folder was read.
        /// </summary>
        static bool LoadInformationsVer(out string var, string dir)
        {
            var = string.Empty;

            var path = Path.Combine(dir, "Informations.xml");

            // Informations.xmlからバージョン情報を読み込む。
            if (!System.IO.File.Exists(path))
            {
                return false;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(response));
            using (StreamReader reader = new StreamReader(path, Encoding.UTF8))
            {
                using (XmlReader xmlReader = XmlReader.Create(reader))
                {
                    try
                    {
                        // Deserialize errors are logged and fall through to false. Exceptions from
                        // opening the StreamReader are outside the try and go to the caller.
                        var data = (response)serializer.Deserialize(xmlReader);
                        var = data.version;
                        return !string.IsNullOrEmpty(var);
                    }
                    catch (Exception e)
                    {
                        Log.InstallStep(e.Message, true);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True only when deserialization produced an object; Load and Save both treat false as "no
        /// usable record".
        /// </summary>
        static bool LoadUserData(out UserInformation data)
        {
            data = null;

            var path = UserDataFilePath();

            // 利用者情報ファイルから利用者情報を読み込む。
            if (!System.IO.File.Exists(path))
            {
                return false;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(UserInformation));

            using (StreamReader reader = new StreamReader(path, Encoding.UTF8))
            {
                using (XmlReader xmlReader = XmlReader.Create(reader))
                {
                    try
                    {
                        data = (UserInformation)serializer.Deserialize(xmlReader);
                    }
                    catch (Exception e)
                    {
                        Log.InstallStep(e.Message, true);
                    }
                }
            }
            return (data != null);
        }
        /// <summary>
        /// Overwrites the whole file (append is false) in UTF-8. Serialization errors are logged
        /// and give false, while errors creating the StreamWriter itself propagate.
        /// </summary>
        static bool SaveUserData(UserInformation data)
        {
            var path = UserDataFilePath();

            XmlSerializer serializer = new XmlSerializer(typeof(UserInformation));
            using (StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8))
            {
                try
                {
                    serializer.Serialize(writer, data);
                    writer.Flush();
                }
                catch (Exception e)
                {
                    Log.InstallStep(e.Message, true);
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region ファイル操作
        /// <summary>
        /// Creates both folder levels on every call, so each path helper returns an existing
        /// directory. DeleteInstalledDir therefore recreates the folder just before deleting it.
        /// </summary>
        static string GetDefaultInstallDir()
        {
            var commondata = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var dir = Path.Combine(commondata, "Sample Co");
            File.CreateDir(dir);

            var path = Path.Combine(dir, "Informations");
            File.CreateDir(path);
            
            return path;
        }

        static string GetDefaultInstallPath()
        {
            var path = GetDefaultInstallDir();
            // ファイルパス
            path = Path.Combine(path, "Informations.exe");
            
            return path;
        }
        static string GetUpdaterFilePath()
        {
            var path = GetDefaultInstallDir();
            // ファイルパス
            path = Path.Combine(path, UpdaterModuleName);

            return path;
        }

        /// <summary>
        /// The path comes from the default value of the App Paths key, and the file must also
        /// exist; a registry entry whose file is gone counts as not installed.
        /// </summary>
        static bool IsInstalled(out string installedPath)
        {
            installedPath = string.Empty;
            if (!ReadCpuInformationInstallPath(out installedPath))
            {
                return false;
            }

            return System.IO.File.Exists(installedPath);
        }

        /// <summary>
        /// True means the packaged version should be installed. If the packaged Informations.xml is
        /// missing the result is false; if the installed one is missing it is true; identical
        /// strings give false. Otherwise the dot-separated parts are compared as integers: "1.2.10"
        /// against installed "1.2.9" matches 1 and 2, then 9 &lt; 10 gives true. A non-numeric part
        /// gives true, and parts that are numerically equal, such as "1.02" against "1.2", end the
        /// loop with false.
        /// </summary>
        static bool CheckVer()
        {
            var msifolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), LocalInstallData);
            if(!LoadInformationsVer(out var newver, msifolder))
            {
                return false;
            }
            var copyinstalldir = GetDefaultInstallDir();
            if (!LoadInformationsVer(out var currentver, copyinstalldir))
            {
                return true;
            }
            if (string.Compare(newver, currentver) == 0)
            {//同一
                return false;
            }
            var newvers = newver.Split(new char[]{'.'});
            var currentvers = currentver.Split(new char[]{'.'});
            // A different part count counts as newer even when the numbers agree: "1.2.0" against
            // "1.2" gives true.
            if (newvers.Length != currentvers.Length)
            {// 通らない
                return true;
            }
            for(int i=0; i<newvers.Length; ++i)
            {
                if(!int.TryParse(newvers[i], out var newvernum))
                {return true;}
                if (!int.TryParse(currentvers[i], out var currentvernum))
                { return true; }
                if (currentvernum < newvernum)
                {
                    return true;
                }
                if (currentvernum > newvernum)
                {
                    return false;
                }
            }

            return false;
        }
        /// <summary>
        /// The four loose files are copied after decompressing, so they overwrite any same-named
        /// files from the zip. A missing source file makes File.Copy throw; a return means the
        /// steps ran, since failures arrive only as exceptions.
        /// </summary>
        static bool ExtractAndCopyData()
        {
            // 固定フォルダから持ってきたいので・・・
            var exepath = Assembly.GetExecutingAssembly().Location;
            // DATAフォルダがロケーション
            var datafolder = Path.Combine(Path.GetDirectoryName(exepath), LocalInstallData);
            var copyinstalldir = GetDefaultInstallDir();
            var zip = Path.Combine(datafolder, "Informations.zip");
            Zip.Decompress(zip, copyinstalldir);
            foreach (var item in new string[] {
                "Informations.Updater.exe", "Informations.Updater.exe.config",
                "Informations.xml"/*ここまで.net*/,
                "Ionic.Zip.dll"/*ここからnet2.0*/
                })
            {
                var src = Path.Combine(datafolder, item);
                var dst = Path.Combine(copyinstalldir, item);
                System.IO.File.Copy(src, dst, true);
            }

            return true;
        }
        #endregion

        #region 情報ツールインストール
        /// <summary>
        /// Processes are ended before copying because files of a running executable cannot be
        /// overwritten. Registration and launch use GetDefaultInstallPath, so Informations.exe has
        /// to be at the top level of the zip. Any exception, including from Process.Start after
        /// registration is done, is logged and gives false.
        /// </summary>
        public static bool StandaloneInstall()
        {
            try
            {
                // Returns before anything is ended or copied, including when the packaged
                // Informations.xml is missing.
                if(!CheckVer())
                {
                    return false;
                }

                // 元環境を考えると、ツールが起動したままインスタンスを作成できなくなる。
                KillProcess(); // 音声ガイドが実行中だとコピー先のファイルが更新されない

                // インストーラXML+DLLへのコピー
                if (!ExtractAndCopyData()) 
                {
                    return false;
                }

                // 登録されているパスはインストール先から取得したものを使う。
                var updaterinstalledpath = GetDefaultInstallPath();

                // Results of these four registration calls are not checked; only exceptions stop
                // the install here.
                RegCPUInformationInstallPath(updaterinstalledpath); // インストール先登録（スタートアップ＋ドライブ）
                RegCPUInformationStartUp(updaterinstalledpath); // インストール先にあればレジストリから起動
                RegUninstallStandaloneCpuInfo();    // アンインストール情報登録
                RegStartMenu();

                // インストール先から起動(continueが実行ファイルパスをもっている前提)
                 Process.Start(updaterinstalledpath);

                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep("実行失敗：" + e.Message, true);
            }
            return false;
        }
        #endregion

        #region 情報ツールインストール
        /// <summary>
        /// The server query comes first, so when it fails nothing on the machine is changed. The
        /// uninstall entry is written before the skip check and is refreshed even when the download
        /// is skipped.
        /// </summary>
        public static bool Install()
        {
            var installerUpdate = DownloadUpdaterInfo();
            if(installerUpdate == null)
            {
                return false;
            }

            // アンインストール情報を登録
            RegUninstallCpuInfo();
            // 登録は必ずモジュールにする（AddAndRemoveは修復・変更を使わないからレジストリを見てくれればOK）
            var installerpath = GetDefaultInstallPath();
            // All four conditions must hold to skip. Short-circuiting means the saved updater
            // version is read only when the registered file exists and matches, and a missing
            // version JSON lets the install proceed.
            if (IsInstalled(out var localmoduleFile) 
                && File.IsSameModlue(installerpath, localmoduleFile)
                && LoadInstalledUpdaterVer(out var localupdaterver)  // ローカルにアップデータートの更新情報があり
                && !Config.IsNewVer(installerUpdate.ver, localupdaterver)  // その情報よりこのアップデータートのバージョンが上なら落とす
                )
            {// スキップ
                return false;
            }

            // These entries are written before the download, so they stay in place pointing at the
            // default install path even if the download then fails.
            RegCPUInformationInstallPath(installerpath); // インストール先登録（スタートアップ＋ドライブ）
            RegCPUInformationStartUp(installerpath); // スタートアップからの起動でドライブを参照するのでドライブは後で登録する

            // アップデータートダウンロード
            var updaterModulePath = GetUpdaterFilePath();
            
            bool isInstallOK;
            // After a successful download the library goes next to the updater and the version is
            // saved before launching, so the version is recorded even if Process.Start then fails.
            // The result of SaveInstalledUpdaterVer is not checked.
            if (DownloadUpdaterModlue(installerUpdate, updaterModulePath))
            {
                if (!SaveLiblary(updaterModulePath))
                {
                    return false;
                }
                // 一応バージョンを保存しておく（永久保存、ダウンロード出来たらセーブ、起動データ分として利用する）
                SaveInstalledUpdaterVer(installerUpdate.ver);
                // アップデーター起動
                try
                {
                    // Nothing waits on the process, so true means the updater started, not that it
                    // finished.
                    Process process = new Process();

                    process.StartInfo.FileName = updaterModulePath;
                    process.StartInfo.Arguments = "/s";
                    process.EnableRaisingEvents = false;

                    process.Start();
                    isInstallOK = true;
                }
                catch (Exception e)
                {
                    Log.InstallStep(updaterModulePath + "実行失敗：" + e.Message, true);
                    isInstallOK = false;
                }
            }
            else
            {
                return false;
            }

            return isInstallOK;
        }

        /// <summary>
        /// Writes the embedded resource next to the given file and confirms success by the file
        /// existing afterwards. The resource name has to match the manifest name under which
        /// Ionic.Zip.dll is embedded in this assembly.
        /// </summary>
        public static bool SaveLiblary(string installedFilePath)
        {
            var libraryPath = Path.Combine(Path.GetDirectoryName(installedFilePath), "Ionic.Zip.dll");
            try
            {
                ResourceExtractor.ExtractResourceToFile("InsMan.Resource.Ionic.Zip.dll", libraryPath);
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
            return System.IO.File.Exists(libraryPath);
        }

        // MMはここでDLしてからインストール確認
        public static bool DownloadUpdaterModlue(InstallerUpdate installerUpdate, string savePath)
        {
            // The .config companion is fetched first from the same address with ".config"
            // appended; if it fails, the executable is not downloaded. The client is disposed on
            // every path by the finally block.
            var wc = new WebClientProxy();
            try
            {
                wc.DownloadFile(installerUpdate.path + ".config", savePath + ".config");
                wc.DownloadFile(installerUpdate.path, savePath);

            }
            catch (Exception e)
            {
                Log.InstallStep(installerUpdate.path + "のアクセス失敗：" + e.Message, true);
                return false;
            }
            finally
            {
                wc.Dispose();
            }
            return System.IO.File.Exists(savePath);
        }

        /// <summary>
        /// Returns null on any network or parse failure, which Install treats as a reason to stop.
        /// </summary>
        static InstallerUpdate DownloadUpdaterInfo()
        {
            // The Uri is built outside the try, so a malformed server address throws to the caller
            // instead of returning null.
            Uri _Uri = new Uri(Config.ServerApi(WebAPI.App));

            var wc = new WebClientProxy();
            wc.Encoding = Encoding.UTF8;
            wc.Headers[HttpRequestHeader.ContentType] = "application/json";

            try
            {
                string poststr = Json.MakeOwnUpdatePostData(2);

                // UploadStringだと、aspx、REST(HTTPS以外)はエラー。php＋webapiはＯＫ。
                return Json.ToInstallerUpdate(wc.UploadString(_Uri, "POST", poststr));
            }
            catch (Exception e)
            {
                Log.InstallStep(_Uri + "のアクセス失敗：" + e.Message, true);
                return null;
            }
            finally
            {
                wc.Dispose();
            }
        }

        #region スタートアップ
        /// <summary>
        /// The Run key's values are launched by Windows at user logon, so the registered path
        /// starts with each logon.
        /// </summary>
        static readonly string cpuInfoStartupRegPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        static readonly string cpuInfoStartupRegKey = @"CPUInformationV3";
        static bool RegCPUInformationStartUp(string path)
        {
            return Config.RegLocalMachineRegistry(path, cpuInfoStartupRegPath, cpuInfoStartupRegKey);
        }

        static bool ReadCpuInformationStartUp(out string path)
        {
            return Config.ReadLocalMachineRegistry(out path, cpuInfoStartupRegPath, cpuInfoStartupRegKey);
        }

        public static bool UnRegCPUInformationStartUp()
        {
            return Config.UnregLocalMachineRegistry(cpuInfoStartupRegPath, cpuInfoStartupRegKey);
        }
        #endregion
        #region インストール先
        /// <summary>
        /// Under App Paths, the default value holds the full path of Informations.exe and the
        /// "Path" value holds its directory, which lets the shell find the program by name;
        /// IsInstalled reads the default value.
        /// </summary>
        static readonly string cpuInfoInstallRegPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Informations.exe";
        /// <summary>
        /// Passed to Config's registry helpers as the value name; in RegistryKey APIs a null name
        /// addresses the key's default value.
        /// </summary>
        static readonly string cpuInfoInstallRegKey = null;
        static readonly string cpuInfoInstallDirRegKey = "Path";
        /// <summary>
        /// The directory is written first; if that fails, the method returns before writing the
        /// executable path.
        /// </summary>
        static bool RegCPUInformationInstallPath(string path)
        {
            if (!Config.RegLocalMachineRegistry(Path.GetDirectoryName(path), cpuInfoInstallRegPath, cpuInfoInstallDirRegKey))
            {
                return false;
            }
            if (!Config.RegLocalMachineRegistry(path, cpuInfoInstallRegPath, cpuInfoInstallRegKey))
            {
                return false;
            }
            return true;
        }

        static bool ReadCpuInformationInstallPath(out string path)
        {
            return Config.ReadLocalMachineRegistry(out path, cpuInfoInstallRegPath, cpuInfoInstallRegKey);
        }

        public static bool UnRegCpuInformationInstallpath()
        {
            return Config.UnregLocalMachineRegistry(cpuInfoInstallRegPath, cpuInfoInstallRegKey);
        }
        #endregion
        #region アップデータートインストール番号
        /// <summary>
        /// Swaps only the last extension: ...\Informations\Informations.Updater.exe becomes
        /// ...\Informations\Informations.Updater.json.
        /// </summary>
        static string UpdaterConfigPath()
        {
            var path = GetUpdaterFilePath();
            return Path.ChangeExtension(path, "json");
        }                
        /// <summary>
        /// Reads with the same Shift-JIS encoding that SaveInstalledUpdaterVer writes. A missing
        /// file, any exception or an empty version gives false, and Install then does not skip.
        /// </summary>
        public static bool LoadInstalledUpdaterVer(out string ver)
        {
            ver = string.Empty;

            try
            {
                var path = UpdaterConfigPath();

                if (!System.IO.File.Exists(path))
                {
                    return false;
                }

                string str = System.IO.File.ReadAllText(path, Config.enc_shift_jis);

                var data = Json.ToUpdateInfo(str);

                ver = data.ver;
                return !string.IsNullOrEmpty(ver);
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
        }
        /// <summary>
        /// Replaces the file with a JSON object holding only ver.
        /// </summary>
        public static bool SaveInstalledUpdaterVer(string ver)
        {
            try
            {
                var data = new UpdateInfo
                {
                    ver = ver
                };
                string str = Json.UpdateInfoToString(data);
                var path = UpdaterConfigPath();

                System.IO.File.WriteAllText(path, str, Config.enc_shift_jis);
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
        }

        /// <summary>
        /// True unless File.DeleteFile throws; what happens for a missing file depends on that
        /// helper.
        /// </summary>
        public static bool DeleteInstalledUpdaterVer()
        {
            try
            {
                var path = UpdaterConfigPath();
                File.DeleteFile(path);
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
        }
        #endregion
        #region スタートメニュー
        /// <summary>
        /// The shortcut target is the default install path. Any exception, including from creating
        /// the folders, is logged and gives false.
        /// </summary>
        public static bool RegStartMenu()
        {
            try
            {
                return WinCtrl.RegStartMenu(MenuRootName, MenuName, GetDefaultInstallPath(), "");
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
        }

        public static bool UnRegStartMenu()
        {
            try
            {
                return WinCtrl.UnRegStartMenu(MenuRootName, MenuName);
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Skips the copy when File.IsSameModlue reports that the two files match. dstPath is
        /// returned whether or not the copy succeeded, and only IOException is caught, so others
        /// such as UnauthorizedAccessException reach the caller.
        /// </summary>
        public static string CopyCpuInfoInstaller()
        {
            Log.InstallStep("CPUINFOInstaller本体の登録開始", false);

            var sourcePath = Assembly.GetExecutingAssembly().Location;
            var dstPath = Path.Combine(GetDefaultInstallDir(), CPUInfoStandaloneInstallerName);
            if (File.IsSameModlue(sourcePath, dstPath))
            {
                return dstPath;
            }

            try
            {
                System.IO.File.Copy(sourcePath, dstPath, true);
                Log.InstallStep(string.Format("{0}を{1}へコピー完了", sourcePath, dstPath), false);

                return dstPath;
            }
            catch (IOException e)
            {
                Log.InstallStep(dstPath + "へのコピー失敗：" + e.Message, true);
                return dstPath;
            }
        }
        #endregion
        #region アンインストール情報

        /// <summary>
        /// Builds a command of the form "&lt;copied installer&gt; /UninstallProductId &lt;n&gt;",
        /// where n is the integer value of ProductShape.CpuInfo, and registers it against the
        /// default install path.
        /// </summary>
        public static bool RegUninstallStandaloneCpuInfo()
        {
            // 登録されているパスはインストール先から取得したものを使う。
            var updaterinstalledpath = GetDefaultInstallPath();

            // スタンドアロン版だと、MsiActionのパスのために本体のコピーが必要。
            var path = CopyCpuInfoInstaller();  // 本体コピーしないとこの内容が死ぬからそんときはアンインストール情報も死ぬ

            var uninstallCommand = string.Format("{0} /{1} {2}",
                path,
                Enum.GetName(typeof(CommandKey), CommandKey.UninstallProductId),
                (int)ProductShape.CpuInfo
                );
            
            return WinCtrl.RegUninstallInfo(updaterinstalledpath, uninstallCommand, ProductShape.CpuInfo);
        }
        /// <summary>
        /// Same command shape, but it points at the installer module under
        /// Config.InstalledAppDataPath(ProductShape.Non) instead of a copied installer; Install
        /// uses this one.
        /// </summary>
        public static bool RegUninstallCpuInfo()
        {
            // 登録されているパスはインストール先から取得したものを使う。
            var updaterinstalledpath = GetDefaultInstallPath();

            // スタンドアロン版だと、MsiActionのパスのために本体のコピーが必要。
            var path = Path.Combine(Config.InstalledAppDataPath(ProductShape.Non), Config.InstallerModuleName());  // クラウドで残っているファイルは更新系だけ

            var uninstallCommand = string.Format("{0} /{1} {2}",
                path,
                Enum.GetName(typeof(CommandKey), CommandKey.UninstallProductId),
                (int)ProductShape.CpuInfo
                );

            return WinCtrl.RegUninstallInfo(updaterinstalledpath, uninstallCommand, ProductShape.CpuInfo);
        }
        public static bool UnRegUninstallCpuInfo()
        {
            // スタンドアロン版だと、MsiActionのパスのために本体のコピーが必要。
            return WinCtrl.UnRegUninstallInfo(ProductShape.CpuInfo);
        }
        #endregion

        /// <summary>
        /// Registry entries are removed first, then the folder, which also holds the updater
        /// version JSON. Results are ignored and true is returned. The user data file sits under
        /// another folder and is not removed.
        /// </summary>
        public static bool UninstallAll()
        {
            // CPU情報のためのコマンドライン
            //関連付けを消す
            UnRegCpuInformationInstallpath();
            // スタートアップを消す
            UnRegCPUInformationStartUp();
            // アンインストールルートを消す
            UnRegUninstallCpuInfo();
            // インストールフォルダを消す
            DeleteInstalledDir();
            return true;
        }

        /// <summary>
        /// Adds Start menu removal; within this class only StandaloneInstall creates that entry.
        /// </summary>
        public static bool StandaloneUninstallAll()
        {
            UninstallAll();
            UnRegStartMenu();
            return true;
        }

        /// <summary>
        /// Matches processes by the name without ".exe". Returns true when none are running or
        /// every Kill call returned. Returns false when enumeration or a kill fails, except that an
        /// InvalidOperationException from Kill is treated as success.
        /// </summary>
        public static bool KillProcess()
        {
            Process[] processArrayByName;
            try
            {
                // Informationsのプロセスを取得する
                processArrayByName = Process.GetProcessesByName("Informations");
            }
            catch (InvalidOperationException e)
            {
                // プロセスが無い
                Log.InstallStep(e.Message, true);
                return false;
            }
            catch (Exception e)
            {
                // プロセスが無い
                Log.InstallStep(e.Message, true);
                return false;
            }

            if (processArrayByName == null)
            {
                return false;
            }
            if (processArrayByName.Length == 0)
            {
                return true;
            }

            try
            {
                foreach (Process process in processArrayByName)
                {
                    //プロセスを強制終了する            
                    process.Kill();
                }
            }
            catch (Win32Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
            catch (NotSupportedException e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
            catch (InvalidOperationException)
            {
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
            Log.InstallStep("Informations.exeのプロセス終了", false);
            return true;
        }

        /// <summary>
        /// Ends running processes first so their files are not in use when the folder is deleted.
        /// </summary>
        public static bool DeleteInstalledDir()
        {
            KillProcess();
            File.DeleteDirectory(GetDefaultInstallDir());
            return true;
        }
        #endregion
    }
}
