/*
 * Holds the installer's shared configuration and the lookup tables that map each ProductShape,
 * DataShape and WebLiProductShape to registry paths, folders, file names, display names and server
 * endpoints, and it reads and writes the state kept between runs. That state sits in several
 * stores: HKLM registry values (install folders and one per-machine GUID), an encrypted shift_jis
 * ObjLoad.dat per product listing installed data versions, a c_installer.ini per product holding
 * network and option type, a JSON update file beside the executable, and further encrypted data
 * files. Every ObjLoad.dat starts with the machine GUID from RegOrReadUserUniquekey, and loaders
 * reject files whose key differs. Version strings go through GetVer and IsNewVer, which also drive
 * the sorting and filtering of Data lists. The mode flags at the top are process-wide and are
 * switched on by held keys or a command-line switch.
 */
using System.Text;
using Microsoft.Win32;
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using System.Threading.Tasks;

using MahApps.Metro;


namespace InsMan.Cmn
{
    public static class Config
    {
        #region DLLImport
        /// <summary>
        /// Win32 INI reader used by LoadIniString; it copies the value into the StringBuilder,
        /// limited to nSize characters, and returns the count copied.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        public static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);

        /// <summary>
        /// Win32 INI writer used by SaveIniString; a zero return means the write failed, and the
        /// file and section are created when absent.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        public static extern uint WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);
        #endregion

        public static object Mhp_Tx_Sankyo { get; private set; }

        #region 起動モード

        /// <summary>
        /// ロギングフラグ
        /// </summary>
        public static bool DebugMode { get; set; } = false;

        /// <summary>
        /// サポートモードフラグ
        /// </summary>
        public static bool SupportMode { get; set; } = false;

        /// <summary>
        /// A'sのユーザーデータのバックアップを実施するか確認する
        /// </summary>
        public static bool AsUserDataBkup { get; set; } = true;

        /// <summary>
        /// アンインストーラー起動に失敗し、対処方法コメント表示を行った場合
        /// </summary>
        public static bool AccessRuleErrorFlg { get; set; } = false;

        /// <summary>
        /// 起動コマンドラインからロギング／サポートモードフラグを立てる
        /// </summary>
        /// <param name="commandLine"></param>
        public static void CheckDebugMode(Dictionary<string, string> commandLine)
        {
            // The key-press check runs first, so holding the keys at startup also applies the
            // orange accent; the command-line switch handled below sets the same flags but leaves
            // the theme as it is.
            CheckDebugMode();

            // Once the keys have turned debug mode on, the command line is not consulted at all.
            if(DebugMode)
                return;

            // ロギングモードのスイッチがあるかどうかチェック
            if(commandLine[CommandKey.d.ToString()] == null)
                return;

            // ここで初めてロギングモードにする
            DebugMode = true;
            // Debug mode always brings support mode with it, the same as on the key-press path.
            SupportMode = true;
        }
        /// <summary>
        /// control + win キーが押下された場合、ロギングモードにする。
        /// </summary>
        public static void CheckDebugMode()
        {
            // The early return keeps the theme change from being applied again on later calls in
            // the same process.
            if(DebugMode)
                return;

            // Either Ctrl and Win held together, or Alt on its own, switches debug mode on.
            if((WinCtrl.IsCtrlKeyPressed() && WinCtrl.IsWinKeyPressed()) || WinCtrl.IsAltKeyPressed()) {
                Log.InstallStep($"デバッグモードの開始");

                DebugMode = true;
                SupportMode = true;

                // DetectAppStyle returns the current theme and accent; Item1 is the theme, so only
                // the accent is replaced with orange while light or dark stays unchanged.
                var themeTuple = ThemeManager.DetectAppStyle(System.Windows.Application.Current);
                ThemeManager.ChangeAppStyle(System.Windows.Application.Current, ThemeManager.GetAccent("Orange"), themeTuple.Item1);
            }
        }
        /// <summary>
        /// shift + control キーが押下された場合、機能制限を解除する
        /// </summary>
        public static void CheckSupportMode()
        {
            // Debug mode also sets SupportMode, so after debug mode this returns at once and the
            // blue accent never replaces the orange one.
            if(SupportMode)
                return;

            // Requires Shift and Ctrl together; unlike CheckDebugMode this leaves DebugMode false,
            // so only the support features and the blue accent change.
            if(WinCtrl.IsShiftKeyPressed() && WinCtrl.IsCtrlKeyPressed()) {
                Log.InstallStep("サポートモードの開始");

                SupportMode = true;

                var themeTuple = ThemeManager.DetectAppStyle(System.Windows.Application.Current);
                ThemeManager.ChangeAppStyle(System.Windows.Application.Current, ThemeManager.GetAccent("Blue"), themeTuple.Item1);
            }
        }
        #endregion
        #region アプリケーション単独インストール

        /// <summary>
        /// 単独インストールする場合
        /// </summary>
        public static ProductShape AloneInstallProduct { get; set; } = ProductShape.Non;

        #endregion
        #region 設置情報

        /// <summary>
        /// 体制
        /// </summary>
        public static EnterpriseShape Enterprise { get; set; } = EnterpriseShape.CPU;
        #endregion
        #region 文字コード

        /// <summary>
        /// Every text file this class reads or writes (ObjLoad.dat, the update JSON, the local data
        /// files) uses this encoding, so any other reader or writer of those files must use it too.
        /// </summary>
        public static readonly Encoding enc_shift_jis = Encoding.GetEncoding("shift_jis");

        /// <summary>
        /// 保守期限のキー
        /// </summary>
        private static readonly string MaintenanceLimitKey = "保守期限";

        #endregion
        #region インストール先登録キー

        /// <summary>
        /// インストール先のレジストリキー名
        /// </summary>
        private static readonly string InstallTargetRegKey = "Install";

        /// <summary>
        /// インストーラーのレジストリパス
        /// </summary>
        private static readonly string InstallerRegKey = @"SOFTWARE\Northwind Soft\INSTALLER";

        /// <summary>
        /// パス情報を含んだレジストリキー名
        /// </summary>
        private static readonly string pathVal = "Path";

        /// <summary>
        /// A's設置先
        /// </summary>
        private static readonly string ad1InstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\CG2000.EXE";

        /// <summary>
        /// PMagic設置先
        /// </summary>
        private static readonly string pmagicInstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\PMAGIC_P.EXE";

        /// <summary>
        /// 旧フレスティ設置先
        /// </summary>
        private static readonly string oldFlestyInstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\FLESTY.EXE";

        /// <summary>
        /// 旧マイホームパレット設置先
        /// </summary>
        private static readonly string oldMyhomepaletteInstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\MARCH.EXE";

        /// <summary>
        /// ixneren success　設置先
        /// </summary>
        private static readonly string madricsuccessInstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\madricsuccess.exe";

        /// <summary>
        /// ユーザー識別用キー
        /// </summary>
        private static readonly string userUniqueKeyName = "info";

        #endregion
        #region 設置情報保存ファイル名
        /// <summary>
        /// Resolved against the application base directory by both SaveLocalPaths and
        /// LoadLocalPaths, so the file always sits beside the running executable.
        /// </summary>
        public static readonly string localPathsFileName = "c_localPaths.config";
        #endregion
        #region 設置情報保存ファイル名: c_installer.ini

        /// <summary>
        /// Section and key names inside c_installer.ini, shared by SaveInstallerData and
        /// LoadInstallerData so that writing and reading use the same names.
        /// </summary>
        private static readonly string InstallSec = "InstallType";
        private static readonly string NetworkKey = "Network";
        private static readonly string OptionTypeKey = "Option";
        #endregion

        #region AppPaths

        /// <summary>
        /// レジストリ：AppPaths情報のルートディレクトリ
        /// </summary>
        private static readonly string AppPathsRootDir = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";

        #endregion
        #region デザイナーのアクティベーションタイプ（体験版起動タイプ）

        /// <summary>
        /// レジストリキー:アクティベーションタイプ
        /// </summary>
        private static readonly string ActivationTypeRegKey = "ActivationType";

        /// <summary>
        /// デザイナーレジストリパス
        /// </summary>
        private static readonly string DesignerRegPath = @"SOFTWARE\ノースウィンド\DESIGNER";

        #endregion
        #region インストール情報ファイル: ObjLoad.dat

        /// <summary>
        /// Common signature of RemoveProductVerInfo and AppendOrUpdateProductVerInfo, letting
        /// ModifyInstalledProductInfo run either one between loading and saving ObjLoad.dat; the
        /// list is passed by ref so an implementation can replace a null list with a new one.
        /// </summary>
        private delegate bool ModifyProductAction(ref List<InstallProduct> installList, InstallProduct data);

        /// <summary>
        /// インストールアプリケーションのサブディレクトリ名
        /// </summary>
        public static string InstallAppDirName(ProductShape shape)
        {
            // Sub-folder under a product's install root that holds ObjLoad.dat and
            // c_installer.ini. Shapes without one return an empty string, which Path.Combine skips
            // as a segment, so for them those files sit directly in the install root.
            switch(shape) {
                case ProductShape.Designer:
                    return "Program";
                case ProductShape.As:
                case ProductShape.Nenpinavi:
                    return "EXES";
                case ProductShape.Reform:
                case ProductShape.MyHomePalette:
                    return "March";
                case ProductShape.Flesty:
                case ProductShape.AsCloud:
                case ProductShape.IxnerenDrive:
                case ProductShape.madricsuccess:
                case ProductShape.Non:
                case ProductShape.CpuInfo:
                default:
                    return string.Empty;
            }
        }

        public static string InstallAppCodeFilePath(ProductShape shape)
        {
            // Relative path only; callers join it to the install root. ProductShape.Designer gives
            // Program\ObjLoad.dat, while a shape without sub-folder, such as Flesty, gives just
            // ObjLoad.dat.
            return Path.Combine(InstallAppDirName(shape), "ObjLoad.dat");
        }

        public static string OfflineInstallConfigName()
        {
            // The enterprise shape is checked alone, so SHN keeps its own data file name
            // regardless of any other mode.
            if(Enterprise == EnterpriseShape.SHN)
                return "c_installer_SHN.dat";

            return "c_installer_offline.dat";
        }

        public static bool DeleteInstallAppCodeFile(ProductShape shape)
        {
            // Each guard returns false before anything is deleted: no install folder in the
            // registry, the folder no longer exists, or no path could be built.
            if(!ReadInstallTargetDir(out var installRootDir, shape))
                return false;

            if(!Directory.Exists(installRootDir))
                return false;

            var codeFilePath = InstallAppCodeFilePath(shape);
            if(string.IsNullOrEmpty(codeFilePath))
                return false;

            var path = Path.Combine(installRootDir, codeFilePath);
            if(string.IsNullOrEmpty(path))
                return false;

            // The return value only says that a target path was found; the outcome reported by the
            // File helper's delete is not passed on.
            File.DeleteFile(path);
            return true;
        }

        public static void DeleteInstallertionModuleFile(ProductShape shape)
        {
            // Removes this product's folder under the common application data installer folder;
            // for ProductShape.Non that is the installer folder itself.
            File.DeleteDirectory(InstalledAppDataPath(shape));
        }

        public static void DeleteInstallerModeluFile()
        {
            // The file name comes from InstallerModuleName, which depends on AloneInstallProduct,
            // Enterprise, offline and trial mode, so those must match the settings in force when
            // the copy was placed or a different name is targeted.
            File.DeleteDirectory(Path.Combine(InstalledAppDataPath(ProductShape.Non), InstallerModuleName()));
        }

        public static bool StringToProductVerInfo(ref List<InstallProduct> verInfoList, string text)
        {
            // One record per line in the form dataId|installVer|release|licenseId|text, split on
            // the platform newline. Lines with fewer than five fields or a non-numeric first field
            // are skipped; extra fields are ignored. Example: "12|3.1.0|R|5|Main" adds dataId 12
            // with one Data of version 3.1.0 and licenseId 5. A non-numeric fourth field makes
            // int.Parse throw FormatException.
            foreach(var line in text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None)) {
                var items = line.Split('|');
                if(items.Count() >= 5 && int.TryParse(items[0], out var dataId)) {
                    var product = new InstallProduct() {
                        dataId = dataId,
                        dataList = new List<Data>() { new Data() { installVer = items[1], release = items[2] } },
                        licenseId = int.Parse(items[3]),
                        text = items[4],
                    };
                    verInfoList.Add(product);
                }
            }
            // Returns true even when no line produced a record.
            return true;
        }

        private static bool RemoveProductVerInfo(ref List<InstallProduct> verInfoList, InstallProduct product)
        {
            if(verInfoList == null)
                return false;

            // Matching is by product, not by dataId: every record whose DataIdShape maps back to
            // the same ProductShape is removed, so one call clears the program, texture and parts
            // records of that product together.
            var productShape = product.ProductIdShape;
            var removeCount = verInfoList.RemoveAll(info => GetProductShape(info.DataIdShape) == productShape);
            // False when nothing matched, which makes ModifyInstalledProductInfo skip the save
            // entirely.
            return 0 < removeCount;
        }

        private static bool AppendOrUpdateProductVerInfo(ref List<InstallProduct> verInfoList, InstallProduct product)
        {
            // Creates the list when the loaded file had none; this is why the list arrives by ref.
            if(verInfoList == null)
                verInfoList = new List<InstallProduct>();

            // Records are keyed by dataId. An existing record is rewritten with only the last Data
            // of the incoming product, so its stored history collapses to that single version.
            var existProduct = verInfoList.Find(info => info.dataId == product.dataId);
            if(existProduct == null) {
                verInfoList.Add(product);
            }
            else {
                existProduct.dataList.Clear();
                var lastData = product.dataList.LastOrDefault();
                existProduct.dataList.Add(lastData);
                existProduct.text = product.text;
                // A zero or negative incoming licenseId leaves the stored id untouched, so an
                // update carrying no licence does not erase a known one.
                if(0 < product.licenseId)
                    existProduct.licenseId = product.licenseId;
            }
            return true;
        }

        private static bool AppendOrUpdateProductVerInfo(ref List<InstallProduct> verInfoList, List<InstallProduct> productList)
        {
            if(productList == null)
                return false;

            // Products are merged in list order; when two share a dataId, the later one's last
            // Data and text win.
            foreach(var product in productList) {
                AppendOrUpdateProductVerInfo(ref verInfoList, product);
            }
            return true;
        }

        public static bool LoadInstalledProductInfo(out List<InstallProduct> data, string path, ProductShape productShape, bool encrypt = true)
        {
            // data is a new empty list before any check, so callers receive a non-null list even
            // on failure.
            data = new List<InstallProduct>();

            // Reads or creates the machine GUID. A file written on another machine, or before the
            // GUID value was removed and recreated, fails the comparison below and is handled as
            // if absent.
            RegOrReadUserUniquekey(out var uniqueKey);

            var configPath = Path.Combine(path, InstallAppCodeFilePath(productShape));
            if(!System.IO.File.Exists(configPath))
                return false;

            // LoadInstalledData also returns false for an empty file, an exception while reading,
            // decrypting or parsing, or an empty key line.
            if(!LoadInstalledData(out var objloadData, configPath, true))
                return false;

            // Case-insensitive comparison of the stored key with the machine GUID.
            if(string.Compare(uniqueKey, objloadData.uniqueKey, true) != 0)
                return false;

            data = objloadData.verInfoList;
            return true;
        }

        public static DataShape GetMainDataShape(InstallProduct data)
        {
            // When DataIdShape yields Non, the product's main program shape is used in its place.
            var dataShape = data.DataIdShape;
            if(dataShape == DataShape.Non)
                return GetMainProgramDataShape(data.ProductIdShape);

            return dataShape;
        }

        private static bool LoadInstalledData(out ObjLoadData objloadData, string configPath, bool encrypt = true)
        {
            objloadData = null;

            if(!System.IO.File.Exists(configPath))
                return false;

            try {
                // Layout: shift_jis text, optionally encrypted as a whole; after decryption the
                // first line is the key and later lines are the maintenance line and records.
                var text = System.IO.File.ReadAllText(configPath, enc_shift_jis);
                if(string.IsNullOrEmpty(text))
                    return false;

                if(encrypt)
                    text = Crypt.DeCrypt(text);

                objloadData = StringToObjLoadData(text);
                if(objloadData == null)
                    return false;

                // A file without a key on its first line is rejected, since every reader compares
                // or reuses that key.
                return !string.IsNullOrEmpty(objloadData.uniqueKey);
            }
            catch(Exception e) {
                // Errors are logged with the path and turned into false; no exception leaves this
                // method.
                Log.InstallStep(configPath + "読込失敗：" + e.Message, true);
                return false;
            }
        }

        private static bool SaveInstalledData(ObjLoadData objloadData, string configPath, bool encrypt = true)
        {
            if(objloadData == null)
                return false;

            // Refuses to write without a key, keeping the rule that every ObjLoad.dat begins with
            // one.
            if(string.IsNullOrEmpty(objloadData.uniqueKey))
                return false;

            try {
                var text = ObjLoadDataToString(objloadData);
                if(string.IsNullOrEmpty(text))
                    return false;

                if(encrypt)
                    text = Crypt.EnCrypt(text);

                // The folder is prepared first because File.WriteAllText needs an existing
                // directory.
                File.CreateDir(Path.GetDirectoryName(configPath));
                // The whole file is replaced on every save; nothing is appended.
                System.IO.File.WriteAllText(configPath, text, enc_shift_jis);
                return true;
            }
            catch(Exception e) {
                Log.InstallStep(configPath + "書込失敗：" + e.Message, true);
                return false;
            }
        }

        private static string ObjLoadDataToString(ObjLoadData objloadData)
        {
            if(objloadData == null)
                return string.Empty;

            var builder = new StringBuilder();
            // The key is always the first line, matching StringToObjLoadData, which takes lines[0]
            // as the key.
            builder.AppendLine(objloadData.uniqueKey);

            if(objloadData.maintenanceLimit.HasValue) {
                var limit = objloadData.maintenanceLimit.Value;
                // Optional line MaintenanceLimitKey|date. In the custom format "/" is the
                // culture's date separator, and reading uses DateTime.TryParse with the current
                // culture, so both sides depend on the same culture settings.
                builder.AppendFormat("{0}|{1}{2}", MaintenanceLimitKey, limit.ToString("yyyy/MM/dd"), Environment.NewLine);
            }

            if(objloadData.verInfoList != null) {
                foreach(var info in objloadData.verInfoList) {
                    // Only the last Data of each record is written, so after a reload every record
                    // holds exactly one Data.
                    var lastData = info.dataList.LastOrDefault();
                    builder.AppendFormat("{0}|{1}|{2}|{3}|{4}{5}", info.dataId, lastData.installVer, lastData.release, info.licenseId, info.text, Environment.NewLine);
                }
            }

            return builder.ToString();
        }

        private static ObjLoadData StringToObjLoadData(string text)
        {
            // Lines are split on the platform newline. An empty text gives one empty line, so the
            // key is empty and LoadInstalledData rejects the result.
            var lines = text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            if(lines.Length == 0)
                return null;

            var uniqueKey = lines[0];
            var verInfoList = new List<InstallProduct>();
            DateTime? maintenanceLimit = null;

            // The loop also visits the key line; it has no '|', so it matches neither branch
            // below.
            foreach(var line in lines) {
                var items = line.Split('|');
                // Exactly five fields are required here, so a line with six or more is skipped,
                // while StringToProductVerInfo accepts it.
                if(items.Count() == 5) {
                    if(int.TryParse(items[0], out var dataId)) {
                        var product = new InstallProduct() {
                            dataId = dataId,
                            dataList = new List<Data>() { new Data() { installVer = items[1], release = items[2] } },
                            licenseId = int.Parse(items[3]),
                            text = items[4],
                        };
                        verInfoList.Add(product);
                    }
                }
                else if(items.Count() == 2 && string.Compare(items[0], MaintenanceLimitKey) == 0 && DateTime.TryParse(items[1], out var limit)) {
                    maintenanceLimit = limit;
                }
            }

            return new ObjLoadData() {
                uniqueKey = uniqueKey,
                verInfoList = verInfoList,
                maintenanceLimit = maintenanceLimit,
            };
        }

        public static bool SaveMaintenanceLimit(DateTime limit, string path, ProductShape productShape)
        {
            var configPath = Path.Combine(path, InstallAppCodeFilePath(productShape));

            // A missing or unreadable file is started over with just the machine GUID, so the
            // saved file then holds only the key and the limit.
            if(!LoadInstalledData(out var objloadData, configPath, true)) {
                RegOrReadUserUniquekey(out var uniqueKey);
                objloadData = new ObjLoadData() { uniqueKey = uniqueKey };
            }

            objloadData.maintenanceLimit = limit;
            return SaveInstalledData(objloadData, configPath, true);
        }

        public static bool LoadMaintenanceLimit(out DateTime limit, string path, ProductShape productShape)
        {
            // MinValue comes back with false when there is no readable file or no maintenance
            // line.
            limit = DateTime.MinValue;

            // Unlike LoadInstalledProductInfo, the stored key is not compared with the machine
            // GUID here.
            var configPath = Path.Combine(path, InstallAppCodeFilePath(productShape));
            if(!LoadInstalledData(out var objloadData, configPath, true))
                return false;

            if(!objloadData.maintenanceLimit.HasValue)
                return false;

            limit = objloadData.maintenanceLimit.Value;
            return true;
        }

        private static bool ModifyInstalledProductInfo(ModifyProductAction modify, InstallProduct data, string path)
        {
            // The file is chosen by the product of the passed entry, so every edit for one product
            // goes to that product's single ObjLoad.dat under path.
            var configPath = Path.Combine(path, InstallAppCodeFilePath(data.ProductIdShape));

            // The key of an existing file is kept as loaded; only a newly started file gets the
            // machine GUID.
            if(!LoadInstalledData(out var objloadData, configPath, true)) {
                RegOrReadUserUniquekey(out var uniqueKey);
                objloadData = new ObjLoadData() { uniqueKey = uniqueKey };
            }

            // When the action reports no change, nothing is written and false is returned.
            if(!modify(ref objloadData.verInfoList, data))
                return false;

            return SaveInstalledData(objloadData, configPath, true);
        }

        public static bool DeleteInstalledProductInfo(string path, InstallProduct data)
        {
            Log.InstallStep($"{path}から{data.text}のインストール情報の削除(ObjLoad.dat)開始");

            // Removes every record of data's product (see RemoveProductVerInfo for the match rule)
            // and rewrites the file; the outcome is logged either way.
            if(ModifyInstalledProductInfo(new ModifyProductAction(RemoveProductVerInfo), data, path)) {
                Log.InstallStep($"{path}から{data.text}のインストール情報の削除(ObjLoad.dat)成功");
                return true;
            }

            Log.InstallStep($"{path}から{data.text}のインストール情報の削除(ObjLoad.dat)失敗");
            return false;
        }

        public static bool SaveInstalledProductInfo(List<InstallProduct> dataList, ProductShape productShape)
        {
            // Only entries of the given product take part; FindAll returns an empty list rather
            // than null.
            var productList = dataList.FindAll(d => d.ProductIdShape == productShape);
            if(productList == null)
                return false;

            var firstProduct = productList.FirstOrDefault();
            if(firstProduct == null)
                return false;

            // All entries are written into the file under the first matching entry's
            // installTargetDir.
            var configPath = Path.Combine(firstProduct.installTargetDir, InstallAppCodeFilePath(productShape));

            // Unlike the other writers, the loaded key is then overwritten with the machine GUID,
            // so a file written under another key is adopted rather than rejected.
            if(!LoadInstalledData(out var objloadData, configPath, true))
                objloadData = new ObjLoadData();

            RegOrReadUserUniquekey(out objloadData.uniqueKey);
            AppendOrUpdateProductVerInfo(ref objloadData.verInfoList, productList);
            // True is returned once matching entries exist, whatever SaveInstalledData reports.
            SaveInstalledData(objloadData, configPath, true);

            Log.InstallStep($"{configPath}へのインストール情報を保存完了");
            return true;
        }

        public static LiInfo GetLiInfo(ProductShape shape, List<LiInfo> LiList)
        {
            LiInfo liInfo = null;
            // The loop never stops early, so with several matches the last one wins; null when
            // none match.
            LiList.ForEach(info => {
                if(info.ProductId == GetWebLiProductShape(shape))
                    liInfo = info;
            });
            return liInfo;
        }

        public static void UpdateInstalledLicenseInfo(ProductShape productShape, List<LiInfo> liInfoList)
        {
            if(!ReadInstallTargetDir(out var installRootDir, productShape))
                return;

            var configPath = Path.Combine(installRootDir, InstallAppCodeFilePath(productShape));
            if(!System.IO.File.Exists(configPath))
                return;

            if(!LoadInstalledData(out var objloadData, configPath, true))
                return;

            // Every record in the file receives the licence id of the matching LiInfo; with
            // several matches the last one's id remains.
            liInfoList.ForEach(info => {
                if(info.ProductId == GetWebLiProductShape(productShape)) {
                    objloadData.verInfoList.ForEach(obj => {
                        obj.licenseId = info.LicenseId;
                    });
                }
            });

            SaveInstalledData(objloadData, configPath, true);
        }

        public static void SaveInstalledProductInfo(List<InstallProduct> dataList)
        {
            Log.InstallStep("ObjLoad.datへインストール情報を保存開始");

            // Visits every ProductShape value; shapes without entries in dataList return false
            // early, so only products present in the list are written.
            foreach(ProductShape shape in Enum.GetValues(typeof(ProductShape))) {
                SaveInstalledProductInfo(dataList, shape);
            }
        }

        #endregion
        #region プロダクト情報

        public static string ProductName(DataShape shape)
        {
            // DataShape to ProductShape to display name; shapes that map to Non give an empty
            // name.
            return GetProductName(GetProductShape(shape));
        }

        public static bool IsTrialShape(WebLiProductShape webLiShape)
        {
            // These two trial shapes fall to the default case in GetProductShape and map to
            // ProductShape.Non there.
            if(webLiShape == WebLiProductShape.IXNERENAs体験版 || webLiShape == WebLiProductShape.建もの燃費ナビ体験版)
                return true;

            return false;
        }

        public static ProductShape GetProductShape(WebLiProductShape webLiShape)
        {
            // Mostly the reverse of GetWebLiProductShape, except that ProductShape.AsCloud is
            // never produced: the shared cloud licence shape maps back to IxnerenDrive.
            switch(webLiShape) {
                case WebLiProductShape.IXNERENAs:
                    return ProductShape.As;
                case WebLiProductShape.建もの燃費ナビ:
                    return ProductShape.Nenpinavi;
                case WebLiProductShape.みつもりフレスティ:
                    return ProductShape.Flesty;
                case WebLiProductShape.Asデザイナー:
                    return ProductShape.Designer;
                case WebLiProductShape.ReformSimulation:
                    return ProductShape.Reform;
                case WebLiProductShape.マイホームパレット:
                    return ProductShape.MyHomePalette;
                case WebLiProductShape.AsVR:
                    return ProductShape.AsVR;
                case WebLiProductShape.物件管理クラウド:
                    return ProductShape.IxnerenDrive;
                case WebLiProductShape.madricsuccess:
                    return ProductShape.madricsuccess;
                case WebLiProductShape.Non:
                default:
                    return ProductShape.Non;
            }
        }

        public static WebLiProductShape GetWebLiProductShape(ProductShape shape)
        {
            // AsCloud and IxnerenDrive share one licence shape, so licence lookups such as
            // GetLiInfo treat them as one product.
            switch(shape) {
                case ProductShape.As:
                    return WebLiProductShape.IXNERENAs;
                case ProductShape.Nenpinavi:
                    return WebLiProductShape.建もの燃費ナビ;
                case ProductShape.Flesty:
                    return WebLiProductShape.みつもりフレスティ;
                case ProductShape.Designer:
                    return WebLiProductShape.Asデザイナー;
                case ProductShape.Reform:
                    return WebLiProductShape.ReformSimulation;
                case ProductShape.MyHomePalette:
                    return WebLiProductShape.マイホームパレット;
                case ProductShape.AsVR:
                    return WebLiProductShape.AsVR;
                case ProductShape.AsCloud:
                case ProductShape.IxnerenDrive:
                    return WebLiProductShape.物件管理クラウド;
                case ProductShape.madricsuccess:
                    return WebLiProductShape.madricsuccess;
                case ProductShape.Non:
                case ProductShape.CpuInfo:
                default:
                    return WebLiProductShape.Non;
            }
        }

        public static string StartupAppFilePath(string rootDir, ProductShape shape)
        {
            // Used only for the Designer case, which gets an extra x64 segment on 64-bit Windows,
            // for example root\Program\x64\PMAGIC_P.exe.
            var x64Dir = Environment.Is64BitOperatingSystem ? @"\x64" : "";

            // Executable started after installation. As and Nenpinavi share one file, as do Reform
            // and MyHomePalette; AsVR, VRayServer and smartviewer are not listed and give an empty
            // string like Non.
            switch(shape) {
                case ProductShape.As:
                    return Path.Combine(rootDir, "A's.exe");
                case ProductShape.Nenpinavi:
                    return Path.Combine(rootDir, "A's.exe");
                case ProductShape.Flesty:
                    return Path.Combine(rootDir, "Flesty.exe");
                case ProductShape.Designer:
                    return Path.Combine(rootDir, "Program" + x64Dir, "PMAGIC_P.exe");
                case ProductShape.Reform:
                    return Path.Combine(rootDir, "March", "CmnMenu.exe");
                case ProductShape.MyHomePalette:
                    return Path.Combine(rootDir, "March", "CmnMenu.exe");
                case ProductShape.AsCloud:
                    return Path.Combine(rootDir, "as-cloud.exe");
                case ProductShape.IxnerenDrive:
                    return Path.Combine(rootDir, "IxnerenDrive.exe");
                case ProductShape.madricsuccess:
                    return Path.Combine(rootDir, "EXES", "madricsuccess.exe");
                case ProductShape.Non:
                case ProductShape.CpuInfo:
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Display names shown to the user; Non and unlisted shapes give an empty string.
        /// </summary>
        public static string GetProductName(ProductShape shape)
        {
            switch(shape) {
                case ProductShape.As:
                    return "A's (エース)";
                case ProductShape.Nenpinavi:
                    return "建もの燃費ナビ powered by A’s";
                case ProductShape.Flesty:
                    return "みつもりフレスティ";
                case ProductShape.Designer:
                    return "A's デザイナー";
                case ProductShape.Reform:
                    return "リフォームシミュレーション";
                case ProductShape.MyHomePalette:
                    return "マイホームパレット";
                case ProductShape.CpuInfo:
                    return "Northwindインフォメーション";
                case ProductShape.AsVR:
                    return "A's VR Player";
                case ProductShape.VRayServer:
                    return "V-Ray Server";
                case ProductShape.AsCloud:
                    return "物件管理クラウド";
                case ProductShape.IxnerenDrive:
                    return "Ixneren Drive";
                case ProductShape.madricsuccess:
                    return "ixneren success";
                case ProductShape.smartviewer:
                    return "A's Smart Viewer";
                case ProductShape.Non:
                default:
                    return "";
            }
        }

        #endregion
        #region レジストリ

        private static string InstallRegPath(ProductShape shape)
        {
            // HKLM key under which each product stores its install folder in the
            // InstallTargetRegKey value. Non returns the shared root key, which also holds the
            // machine GUID; CpuInfo returns an empty string.
            switch(shape) {
                case ProductShape.As:
                    return @"SOFTWARE\Northwind Soft\ixneren A's";
                case ProductShape.Nenpinavi:
                    return @"SOFTWARE\Northwind Soft\建もの燃費ナビ";
                case ProductShape.Flesty:
                    return @"SOFTWARE\Northwind Soft\みつもりフレスティ";
                case ProductShape.Designer:
                    return @"SOFTWARE\Northwind Soft\DESIGNER";
                case ProductShape.Reform:
                    return @"SOFTWARE\Northwind Soft\リフォームシミュレーション";
                case ProductShape.MyHomePalette:
                    return @"SOFTWARE\Northwind Soft\マイホームパレット";
                case ProductShape.AsVR:
                    return @"SOFTWARE\Northwind Soft\A's VR Player";
                case ProductShape.VRayServer:
                    return @"SOFTWARE\Northwind Soft\V-Ray Server";
                case ProductShape.AsCloud:
                    return @"SOFTWARE\Northwind Soft\物件管理クラウド";
                case ProductShape.IxnerenDrive:
                    return @"SOFTWARE\Northwind Soft\IxnerenDrive";
                case ProductShape.madricsuccess:
                    return @"SOFTWARE\Northwind Soft\ixneren success";
                case ProductShape.smartviewer:
                    return @"SOFTWARE\Northwind Soft\A's Smart Viewer";
                case ProductShape.CpuInfo:
                    return string.Empty;
                case ProductShape.Non:
                default:
                    return @"SOFTWARE\Northwind Soft";
            }
        }

        public static bool RegLocalMachineRegistry(string val, string regPath, string regKey)
        {
            // Skips the write when the same value is already stored, so unchanged values need no
            // write access and produce no log lines.
            if(ReadLocalMachineRegistry(out var currentVal, regPath, regKey) && currentVal == val)
                return true;

            Log.InstallStep($"レジストリ：{regPath}に{regKey} {val}を登録開始");
            try {
                // CreateSubKey opens or creates the whole key path for writing; from a 32-bit
                // process on 64-bit Windows this goes to the 32-bit registry view.
                var key = Registry.LocalMachine.CreateSubKey(regPath);
                if(key == null)
                    return false;

                key.SetValue(regKey, val);
                key.Close();
            }
            catch(Exception e) when(e is ArgumentNullException || e is ObjectDisposedException || e is System.Security.SecurityException || e is UnauthorizedAccessException) {
                Log.InstallStep($"レジストリ：{regPath}に{regKey} {val}を登録失敗：{e.Message}", true);
                return false;
            }

            Log.InstallStep($"レジストリ：{regPath}に{regKey} {val}を登録成功");
            return true;
        }

        public static bool ReadLocalMachineRegistry(out string val, string regPath, string regKey)
        {
            val = string.Empty;
            try {
                // Read-only open; a missing key gives false rather than an exception.
                var key = Registry.LocalMachine.OpenSubKey(regPath, false);
                if(key == null)
                    return false;

                // A non-string value such as a DWORD makes this cast throw InvalidCastException,
                // which the filter below does not catch.
                var value = (string)key.GetValue(regKey);
                key.Close();

                // A missing or empty value counts as not found, so callers cannot tell an empty
                // value from an absent one.
                if(string.IsNullOrEmpty(value))
                    return false;

                val = value;
            }
            catch(Exception e) when(e is ArgumentNullException || e is ObjectDisposedException || e is System.Security.SecurityException) {
                return false;
            }
            return true;
        }

        public static bool UnregLocalMachineRegistry(string regPath, string regKey = null)
        {
            // Without a value name the whole key is deleted; DeleteSubKey throws
            // InvalidOperationException when the key still has subkeys and ArgumentException when
            // it does not exist, and both are reported as false.
            if(string.IsNullOrEmpty(regKey)) {
                Log.InstallStep($"レジストリ：{regPath}の登録解除開始");
                try {
                    Registry.LocalMachine.DeleteSubKey(regPath);
                    Log.InstallStep($"レジストリ：{regPath}の登録解除成功");
                    return true;
                }
                catch(Exception e) when(e is ArgumentException || e is InvalidOperationException) {
                    Log.InstallStep($"レジストリ：{regPath}の登録解除失敗：{e.Message}", true);
                    return false;
                }
            }

            Log.InstallStep($"レジストリ：{regPath}の{regKey}の登録解除開始");
            try {
                var key = Registry.LocalMachine.OpenSubKey(regPath, true);
                if(key == null)
                    return false;

                // throwOnMissingValue is false, so a value that is already gone still counts as
                // success.
                key.DeleteValue(regKey, false);
                key.Close();
                Log.InstallStep($"レジストリ：{regPath}の{regKey}の登録解除成功");
                return true;
            }
            catch(Exception e) when(e is ArgumentException || e is ObjectDisposedException || e is System.Security.SecurityException) {
                Log.InstallStep($"レジストリ：{regPath}の{regKey}の登録解除失敗：{e.Message}", true);
                return false;
            }
        }

        public static bool RegInstallerDir(string path)
        {
            // The installer's own folder is stored under InstallerRegKey in the same value name
            // the products use.
            return RegLocalMachineRegistry(path, InstallerRegKey, InstallTargetRegKey);
        }

        public static bool ReadInstallerDir(out string path)
        {
            return ReadLocalMachineRegistry(out path, InstallerRegKey, InstallTargetRegKey);
        }

        public static bool UnregInstallerDir()
        {
            // Deletes the whole installer key; this fails while the key has subkeys.
            return UnregLocalMachineRegistry(InstallerRegKey);
        }

        public static bool UnregInstallTargetDir(ProductShape shape)
        {
            // Deletes the product's whole key; for ProductShape.Non that is the root key that also
            // holds the machine GUID.
            return UnregLocalMachineRegistry(InstallRegPath(shape));
        }

        public static bool RegInstallTargetDir(string path, ProductShape shape)
        {
            var regPath = InstallRegPath(shape);
            return RegLocalMachineRegistry(path, regPath, InstallTargetRegKey);
        }

        public static bool ReadInstallTargetDir(out string path, ProductShape shape)
        {
            var regPath = InstallRegPath(shape);
            return ReadLocalMachineRegistry(out path, regPath, InstallTargetRegKey);
        }

        public static string ReadAD1InstallPath()
        {
            // Each Read*Path method here returns the Path value of one App Paths entry, or an
            // empty string when the entry or value is missing.
            if(!ReadLocalMachineRegistry(out var path, ad1InstallKey, pathVal))
                return string.Empty;

            return path;
        }

        public static string ReadPMAGICInstallPath()
        {
            if(!ReadLocalMachineRegistry(out var path, pmagicInstallKey, pathVal))
                return string.Empty;

            return path;
        }

        public static string ReadOldFlestyInstallPath()
        {
            if(!ReadLocalMachineRegistry(out var path, oldFlestyInstallKey, pathVal))
                return string.Empty;

            return path;
        }

        public static string ReadOldMyhomepalettePath()
        {
            if(!ReadLocalMachineRegistry(out var path, oldMyhomepaletteInstallKey, pathVal))
                return string.Empty;

            return path;
        }

        public static string ReadmadricsuccessInstallPath()
        {
            if(!ReadLocalMachineRegistry(out var path, madricsuccessInstallKey, pathVal))
                return string.Empty;

            return path;
        }

        #endregion
        #region インストール済み判定

        public static bool IsInstalledPMAGIC()
        {
            var path = ReadPMAGICInstallPath();

            // A registered executable counts only while the current Designer is not installed by
            // this installer and the executable really exists in the registered folder.
            if(Install.IsInstalled(ProductShape.Designer))
                return false;

            if(string.IsNullOrEmpty(path))
                return false;

            return IsPMAGICInstallDir(path);
        }

        public static bool IsInstalledAD1()
        {
            var path = ReadAD1InstallPath();
            if(string.IsNullOrEmpty(path))
                return false;

            return IsAd1InstallDir(path);
        }

        public static bool IsInstalledOldFlesty()
        {
            var path = ReadOldFlestyInstallPath();
            if(string.IsNullOrEmpty(path))
                return false;

            if(Install.IsInstalled(ProductShape.Flesty))
                return false;

            return IsOldFlestyInstallDir(path);
        }

        public static bool IsInstalledOldMyhomePalett()
        {
            var path = ReadOldMyhomepalettePath();
            if(string.IsNullOrEmpty(path))
                return false;

            // Either current product that uses the same sub-folder blocks the old-version report.
            if(Install.IsInstalled(ProductShape.Reform) || Install.IsInstalled(ProductShape.MyHomePalette))
                return false;

            return IsOldMyhomePaletteInstallDir(path);
        }

        public static bool IsInstalledmadricsuccess()
        {
            var path = ReadmadricsuccessInstallPath();
            if(string.IsNullOrEmpty(path))
                return false;

            if(Install.IsInstalled(ProductShape.madricsuccess))
                return false;

            return IsmadricsuccessInstallDir(path);
        }

        public static bool IsInstalledBukkenKanriCloud()
        {
            // Counts as installed whenever the product key holds an install folder value; the
            // folder itself is not checked.
            return ReadInstallTargetDir(out var path, ProductShape.AsCloud);
        }

        public static bool IsInstalledIxnerenDrive()
        {
            var regPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\IxnerenDrive.exe";
            // Only the App Paths registration is checked, not the presence of the executable.
            return ReadLocalMachineRegistry(out var path, regPath, "Path");
        }

        private static IxnerenDriveSupportedInfo GetIxnerenDriveSupportedAsVersion(string ixnerenDriveVersion)
        {
            // ServerApi may return an address from the local Installer.config override, so the
            // target can differ from machine to machine.
            var uri = new Uri(ServerApi(WebAPI.AsCloudSupportedInfo));

            // The client is disposed after the request; every failure is logged and turned into
            // null.
            using(var client = new WebClientProxy { Encoding = Encoding.UTF8 }) {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                try {
                    var postdata = Json.MakeIxnerenDrivePostSupportedAsVersionData(ixnerenDriveVersion);
                    // POST with a JSON body built from the installed file version; the reply is
                    // parsed by Json.ToIxnerenDriveSupportedInfo.
                    return Json.ToIxnerenDriveSupportedInfo(client.UploadString(uri, "POST", postdata));
                }
                catch(Exception e) {
                    Log.InstallStep(uri + "のアクセス失敗：" + e.Message, true);
                    return null;
                }
            }
        }

        public static bool IsDispUpdateIxnerenDriveVer(string updateVersionText)
        {
            var regPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\IxnerenDrive.exe";
            // The Path value of the App Paths entry gives the folder that should hold the
            // executable.
            if(!ReadLocalMachineRegistry(out var installDir, regPath, "Path"))
                return false;

            var exePath = Path.Combine(installDir, "IxnerenDrive.exe");
            if(!System.IO.File.Exists(exePath))
                return false;

            var supportedInfo = GetIxnerenDriveSupportedAsVersion(FileVersionInfo.GetVersionInfo(exePath).FileVersion);
            if(supportedInfo == null)
                return false;

            // Only the major part of the update version is used; for example "5.2.1" gives 5, and
            // with a supported major of 4 the result is true.
            GetVer(out var updateMajor, out _, out _, updateVersionText);

            if(!int.TryParse(supportedInfo.body.supported_as_major, out var supportedMajor))
                return false;

            // An update is flagged only when its major version exceeds the major version the
            // server reports as supported for the installed IxnerenDrive. Any server or parse
            // failure yields false.
            return supportedMajor < updateMajor;
        }

        #endregion
        #region INIファイル

        private static bool LoadIniString(out string val, string sec, string key, string filePath)
        {
            val = string.Empty;

            // For a missing file the Win32 call would just return the default; the check reports
            // false without calling it.
            if(!System.IO.File.Exists(filePath))
                return false;

            try {
                // A 1024-character buffer: longer values are cut off, since
                // GetPrivateProfileString copies at most nSize minus one characters plus the
                // terminator.
                var builder = new StringBuilder(1024);
                // The empty default means a missing section or key gives an empty value, which is
                // reported as false.
                GetPrivateProfileString(sec, key, string.Empty, builder, Convert.ToUInt32(builder.Capacity), filePath);
                val = builder.ToString();
                return !string.IsNullOrEmpty(val);
            }
            catch(Exception e) {
                Log.InstallStep(e.Message);
                return false;
            }
        }

        private static bool SaveIniString(string val, string sec, string key, string filePath)
        {
            try {
                // A zero return from the Win32 call is failure; any exception is logged and also
                // gives false.
                return WritePrivateProfileString(sec, key, val, filePath) != 0;
            }
            catch(Exception e) {
                Log.InstallStep(e.Message);
                return false;
            }
        }

        public static string LoadBukkenKanriDataPath()
        {
            var installDir = ReadAD1InstallPath();
            if(string.IsNullOrEmpty(installDir))
                return string.Empty;

            // Reads [UserDataPath] DataPath from an INI below the registered CG2000 folder; empty
            // string when the registration, the file or the value is missing.
            var iniPath = Path.Combine(installDir, "CGBK", "Sys", "CGBKPathList.ini");
            if(!LoadIniString(out var dataPath, "UserDataPath", "DataPath", iniPath))
                return string.Empty;

            return dataPath;
        }

        #endregion
        #region インストール先判定

        public static bool IsFlestyInstallDir(string installDir)
        {
            // InstallAppDirName is empty for Flesty, so the executable is looked up directly in
            // installDir.
            var subDir = InstallAppDirName(ProductShape.Flesty);
            return System.IO.File.Exists(Path.Combine(installDir, subDir, "Flesty.exe"));
        }

        public static bool IsOldFlestyInstallDir(string installDir)
        {
            var subDir = InstallAppDirName(ProductShape.Flesty);
            var exePath = Path.Combine(installDir, subDir, "Flesty.exe");
            if(!System.IO.File.Exists(exePath))
                return false;

            return string.Compare(FileVersionInfo.GetVersionInfo(exePath).LegalCopyright, "Copyright c 1996") == 0;
        }

        public static bool IsmadricsuccessInstallDir(string installDir)
        {
            var subDir = InstallAppDirName(ProductShape.madricsuccess);
            // The sub-folder is empty for this shape, so the file checked is
            // installDir\EXES\madricsuccess.exe.
            return System.IO.File.Exists(Path.Combine(installDir, subDir, "EXES", "madricsuccess.exe"));
        }

        public static bool IsOldMyhomePaletteInstallDir(string installDir)
        {
            var subDir = InstallAppDirName(ProductShape.MyHomePalette);
            // Old layout: March\March.exe present and March\CmnInfo.ini absent; a folder with that
            // ini does not count as old.
            if(!System.IO.File.Exists(Path.Combine(installDir, subDir, "March.exe")))
                return false;

            return !System.IO.File.Exists(Path.Combine(installDir, subDir, "CmnInfo.ini"));
        }

        public static bool IsPMAGICInstallDir(string installDir)
        {
            return System.IO.File.Exists(Path.Combine(installDir, "PMAGIC_P.exe"));
        }

        public static bool IsAd1InstallDir(string installDer)
        {
            return System.IO.File.Exists(Path.Combine(installDer, "CG2000.EXE"));
        }

        public static string LoadBukkenSkipDataPath()
        {
            var installDir = ReadAD1InstallPath();
            if(string.IsNullOrEmpty(installDir))
                return string.Empty;

            return Path.Combine(installDir, "DATA");
        }

        public static int GetADPlanDataCount(string path)
        {
            try {
                // Counts top-level folders matching *.CG; any error, such as a missing path, is
                // logged and counted as zero.
                return Directory.EnumerateDirectories(path, "*.CG", SearchOption.TopDirectoryOnly).Count();
            }
            catch(Exception e) {
                Log.InstallStep(path + "物件数検索警告：" + e.Message);
                return 0;
            }
        }

        #endregion
        #region ユーザー識別キー

        public static bool RegOrReadUserUniquekey(out string uniqueKey)
        {
            uniqueKey = string.Empty;

            var regPath = InstallRegPath(ProductShape.Non);
            // Reading first keeps one GUID per machine; a new one is made only when the value is
            // missing or empty and is then stored under HKLM.
            ReadLocalMachineRegistry(out uniqueKey, regPath, userUniqueKeyName);

            if(string.IsNullOrEmpty(uniqueKey)) {
                uniqueKey = Guid.NewGuid().ToString();
                // The write result is not checked; if it fails, the new GUID lives only for this
                // run, the next call makes another, and files written under this one no longer
                // match.
                RegLocalMachineRegistry(uniqueKey, regPath, userUniqueKeyName);
                Log.InstallStep($"レジストリ：{InstallRegPath(ProductShape.Non)}に{userUniqueKeyName}が無いので{uniqueKey}を新規登録して取得");
            }
            else {
                Log.InstallStep($"レジストリ：{InstallRegPath(ProductShape.Non)}の{userUniqueKeyName}の{uniqueKey}を取得");
            }
            // Always true; uniqueKey is never empty on return.
            return true;
        }

        public static bool UnRegUserUniqueKey()
        {
            // Removes only the GUID value; the next RegOrReadUserUniquekey creates a new one,
            // after which existing ObjLoad.dat files fail the key check.
            return UnregLocalMachineRegistry(InstallRegPath(ProductShape.Non), userUniqueKeyName);
        }

        #endregion
        #region バージョン

        public static void GetVer(out int major, out int revision, out int build, string ver)
        {
            major = 0;
            revision = 0;
            build = 0;

            // Only the first three dot-separated parts are read and a part that does not parse
            // stays 0. Example: "3.12.x.7" gives major 3, revision 12, build 0; "7" with no dot
            // gives major 7.
            if(ver.Contains('.')) {
                var items = ver.Split('.');
                for(int i = 0; i < items.Count(); i++) {
                    var item = items[i];
                    switch(i) {
                        case 0:
                            int.TryParse(item, out major);
                            break;
                        case 1:
                            int.TryParse(item, out revision);
                            break;
                        case 2:
                            int.TryParse(item, out build);
                            break;
                    }
                }
                return;
            }

            int.TryParse(ver, out major);
        }

        public static bool IsSameVer(string checkVer, string baseVer)
        {
            if(string.Compare(checkVer, baseVer) == 0)
                return true;

            GetVer(out var checkMajor, out var checkRevision, out var checkBuild, checkVer);
            GetVer(out var baseMajor, out var baseRevision, out var baseBuild, baseVer);

            if(checkMajor != baseMajor)
                return false;

            if(checkRevision != baseRevision)
                return false;

            return checkBuild == baseBuild;
        }

        public static bool IsErrorVer(string ver)
        {
            if(string.IsNullOrEmpty(ver))
                return true;

            GetVer(out var major, out var revision, out var build, ver);
            // A version whose first three parts are all zero or unparsable counts as an error, for
            // example "0.0.0" or "abc".
            return major <= 0 && revision <= 0 && build <= 0;
        }

        public static bool IsNewVer(string checkVer, string baseVer)
        {
            // An empty version is never newer, while any non-empty version is newer than an empty
            // base.
            if(string.IsNullOrEmpty(checkVer))
                return false;

            if(string.IsNullOrEmpty(baseVer))
                return true;

            GetVer(out var checkMajor, out var checkRevision, out var checkBuild, checkVer);
            GetVer(out var baseMajor, out var baseRevision, out var baseBuild, baseVer);

            // Major, revision and build are compared in turn and equal versions give false.
            // Example: "2.0.1" against "1.9.9" stops at major 2 > 1 and returns true.
            if(checkMajor < baseMajor)
                return false;
            if(checkMajor > baseMajor)
                return true;

            if(checkRevision < baseRevision)
                return false;
            if(checkRevision > baseRevision)
                return true;

            if(checkBuild < baseBuild)
                return false;
            if(checkBuild > baseBuild)
                return true;

            return false;
        }

        /// <summary>
        /// System.Version needs at least two parts, and any parse failure gives false. True when
        /// targetVersion's major is below baseVersion's, for example base "5.0" and target "4.9".
        /// </summary>
        public static bool IsMajorVersionLower(string baseVersion, string targetVersion)
        {
            try {
                var baseVer = new Version(baseVersion);
                var targetVer = new Version(targetVersion);
                return targetVer.Major < baseVer.Major;
            }
            catch {
                return false;
            }
        }

        public static string GetInstallerVer()
        {
            // File version of the running assembly, embedded in the stand-alone module names
            // below.
            var attribute = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyFileVersionAttribute));
            return attribute.Version;
        }

        #endregion
        #region インストーラーモジュール

        public static string InstallerModuleName()
        {
            // Checked in order, so a stand-alone product install wins over SHN, offline and trial
            // modes, SHN wins over offline, and offline wins over trial.
            if(AloneInstallProduct == ProductShape.AsVR)
                return $"c_installer_VR{GetInstallerVer()}.exe";

            if(AloneInstallProduct == ProductShape.VRayServer)
                return $"c_installer_VRayServer{GetInstallerVer()}.exe";

            if(AloneInstallProduct == ProductShape.AsCloud)
                return $"c_installer_AsCloud{GetInstallerVer()}.exe";

            if(AloneInstallProduct == ProductShape.IxnerenDrive)
                return $"c_mdrive_installer{GetInstallerVer()}.exe";

            if(AloneInstallProduct == ProductShape.smartviewer)
                return $"c_installer_SmartViewer{GetInstallerVer()}.exe";

            if(Enterprise == EnterpriseShape.SHN)
                return "c_installer_SHN.exe";

            if(Offline.OfflineMode)
                return "c_installer_offline.exe";

            if(Trial.TrialMode)
                return Trial.TrialModuleName;

            return "c_installer.exe";
        }

        #endregion
        #region アップデート情報

        private static string UpdateConfigPath()
        {
            // Same folder and base name as the running assembly, with a .json extension.
            return Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, "json");
        }

        public static void RemoveNextCheckDayInfo()
        {
            // Deleting the JSON file drops nextCheckDay and netType together; the next
            // LoadUpdateInfo with an install root rebuilds netType from c_installer.ini.
            File.DeleteFile(UpdateConfigPath());
        }

        public static bool CreateDefaultUpdateInfo(ref UpdateInfo info, string installRootDir, ProductShape shape)
        {
            // No defaults are filled without an install root or for Non and CpuInfo, and the
            // caller then gets false even if the JSON file was read.
            if(string.IsNullOrEmpty(installRootDir))
                return false;

            if(shape == ProductShape.Non)
                return false;

            if(shape == ProductShape.CpuInfo)
                return false;

            var changed = false;
            if(info == null) {
                info = new UpdateInfo();
                changed = true;
            }

            if(!info.netType.HasValue) {
                // netType is filled from the product's c_installer.ini only while it is missing;
                // after that the value saved in the JSON file is used.
                info.netType = IsOfflineInstalled(installRootDir, shape) ? NetConnectionType.Offline : NetConnectionType.Online;
                changed = true;
            }

            // Writes back only when something was created or filled in.
            if(changed)
                SaveUpdateInfo(info);

            return true;
        }

        public static bool LoadUpdateInfo(out UpdateInfo info, string installRootDir = "", ProductShape productShape = ProductShape.Non)
        {
            try {
                info = null;

                var path = UpdateConfigPath();
                if(System.IO.File.Exists(path)) {
                    var text = System.IO.File.ReadAllText(path, enc_shift_jis);
                    info = Json.ToUpdateInfo(text);
                }

                // With the default arguments, as in SaveNextCheckDay, this returns false while
                // info still holds what the file contained, possibly null.
                return CreateDefaultUpdateInfo(ref info, installRootDir, productShape);
            }
            catch(Exception e) {
                info = null;
                Log.InstallStep(UpdateConfigPath() + "の読込失敗：" + e.Message, true);
                return false;
            }
        }

        public static bool SaveUpdateInfo(UpdateInfo info)
        {
            try {
                var text = Json.UpdateInfoToString(info);
                // Overwrites the JSON file beside the executable, so that folder must be writable.
                System.IO.File.WriteAllText(UpdateConfigPath(), text, enc_shift_jis);
                return true;
            }
            catch(Exception e) {
                Log.InstallStep(UpdateConfigPath() + "の書込失敗：" + e.Message, true);
                return false;
            }
        }

        public static bool SaveNextCheckDay(DateTime day)
        {
            // The result is ignored because with default arguments LoadUpdateInfo returns false
            // even after a good read; info is used whenever it is not null.
            LoadUpdateInfo(out var info);

            if(info == null) {
                info = new UpdateInfo() { nextCheckDay = day };
            }
            else {
                info.nextCheckDay = day;
            }

            return SaveUpdateInfo(info);
        }

        #endregion
        #region パス

        public static string InstalledAppDataPath(ProductShape shape = ProductShape.Non)
        {
            // The two base folders are created on every call; the product folders returned below
            // are only named, not created.
            var companyDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Northwind Soft");
            File.CreateDir(companyDir);

            var installerDir = Path.Combine(companyDir, "Installer");
            File.CreateDir(installerDir);

            switch(shape) {
                case ProductShape.As:
                    return Path.Combine(installerDir, "A's");
                case ProductShape.Nenpinavi:
                    return Path.Combine(installerDir, "NenpiNavi");
                case ProductShape.Flesty:
                    return Path.Combine(installerDir, "Flesty");
                case ProductShape.Designer:
                    return Path.Combine(installerDir, "Designer");
                case ProductShape.Reform:
                    return Path.Combine(installerDir, "Reform");
                case ProductShape.MyHomePalette:
                    return Path.Combine(installerDir, "MyHomePalette");
                case ProductShape.AsVR:
                    return Path.Combine(installerDir, "A'sVRPlayer");
                case ProductShape.VRayServer:
                    return Path.Combine(installerDir, "VRayServer");
                case ProductShape.AsCloud:
                // AsCloud and IxnerenDrive share one folder, so deleting the module files for one
                // removes the other's as well.
                case ProductShape.IxnerenDrive:
                    return Path.Combine(installerDir, "A'sCloud");
                case ProductShape.madricsuccess:
                    return Path.Combine(installerDir, "madricsuccess");
                case ProductShape.CpuInfo:
                    return string.Empty;
                case ProductShape.Non:
                default:
                    return installerDir;
            }
        }

        public static string ProductImageFileName(ProductShape shape)
        {
            switch(shape) {
                case ProductShape.As:
                    return "asLogo.png";
                case ProductShape.Nenpinavi:
                    return "nenpiLogo.png";
                case ProductShape.Flesty:
                    return "FLogo.png";
                case ProductShape.Designer:
                    return "adLogo.png";
                case ProductShape.Reform:
                    return "rLogo.png";
                case ProductShape.MyHomePalette:
                    return "mLogo.png";
                case ProductShape.CpuInfo:
                    return string.Empty;
                case ProductShape.AsCloud:
                case ProductShape.IxnerenDrive:
                    return "ascloud.png";
                case ProductShape.madricsuccess:
                    return "madricsuccessLogo.png";
                case ProductShape.Non:
                default:
                    return "cpu_logo.png";
            }
        }

        public static string GetSubDirPath(string rootDir, ProductShape shape)
        {
            // Default install folder under rootDir; As, Nenpinavi, Reform and MyHomePalette all
            // share one folder.
            switch(shape) {
                case ProductShape.As:
                    return Path.Combine(rootDir, "A's");
                case ProductShape.Nenpinavi:
                    return Path.Combine(rootDir, "A's");
                case ProductShape.Flesty:
                    return Path.Combine(rootDir, "Flesty");
                case ProductShape.Designer:
                    return Path.Combine(rootDir, "Designer");
                case ProductShape.Reform:
                case ProductShape.MyHomePalette:
                    return Path.Combine(rootDir, "A's");
                case ProductShape.AsVR:
                    return Path.Combine(rootDir, "A'sVRPlayer");
                case ProductShape.VRayServer:
                    return Path.Combine(rootDir, "VRayServer");
                case ProductShape.AsCloud:
                    return Path.Combine(rootDir, "A'sCloud");
                case ProductShape.IxnerenDrive:
                    return Path.Combine(rootDir, "IxnerenDrive");
                case ProductShape.madricsuccess:
                    return Path.Combine(rootDir, "madricsuccess");
                case ProductShape.smartviewer:
                    return Path.Combine(rootDir, "A'sSmartViewer");
                case ProductShape.CpuInfo:
                    return string.Empty;
                case ProductShape.Non:
                default:
                    return rootDir;
            }
        }

        public static string GetDefaultInstallPath(ProductShape shape, string rootDir = "", bool createDir = false)
        {
            if(string.IsNullOrEmpty(rootDir))
                rootDir = WinCtrl.GetRootDriveName(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));

            var companyDir = Path.Combine(rootDir, "Northwind");
            // Folders are created only when createDir is true; otherwise the path is just
            // computed.
            if(createDir)
                File.CreateDir(companyDir);

            var subDir = GetSubDirPath(companyDir, shape);
            if(createDir)
                File.CreateDir(subDir);

            return subDir;
        }

        #endregion
        #region データ種別

        public static bool IsProgramData(DataShape dataShape)
        {
            // True only for the shape that is its product's main program. AsCloud_Program maps
            // back through IxnerenDrive.
            return GetMainProgramDataShape(GetProductShape(dataShape)) == dataShape;
        }

        public static DataShape GetMainProgramDataShape(ProductShape productShape)
        {
            // DataShape of the product's program itself, used to find the program record among the
            // ObjLoad.dat entries.
            switch(productShape) {
                case ProductShape.As:
                    return DataShape.As_Program;
                case ProductShape.Nenpinavi:
                    return DataShape.Nenpinavi_Program;
                case ProductShape.Flesty:
                    return DataShape.Flesty_Program;
                case ProductShape.Designer:
                    return DataShape.Designer_Program;
                case ProductShape.Reform:
                    return DataShape.Reform_Program;
                case ProductShape.MyHomePalette:
                    return DataShape.MyHomePalette_Program;
                case ProductShape.AsVR:
                    return DataShape.AsVr_Program;
                case ProductShape.VRayServer:
                    return DataShape.Vray_Server_Program;
                case ProductShape.AsCloud:
                case ProductShape.IxnerenDrive:
                    return DataShape.AsCloud_Program;
                case ProductShape.madricsuccess:
                    return DataShape.ixneren_success_Program;
                case ProductShape.smartviewer:
                    return DataShape.AsSmartViewer_Program;
                case ProductShape.Non:
                case ProductShape.CpuInfo:
                default:
                    return DataShape.Non;
            }
        }

        public static ProductShape GetProductShape(DataShape shape)
        {
            // Groups data shapes under their product. Shapes not listed, such as the WoodOne,
            // WillBe, Daiken and Sankyo variants of the Rf and Mhp shapes or As_Pt_Cleanup and
            // As_Pt_Kmew, fall to Non, so RemoveProductVerInfo does not remove their records with
            // a product.
            switch(shape) {
                case DataShape.As_Program:
                case DataShape.As_Data:
                case DataShape.As_SupportContent:
                case DataShape.As_Tx_Origin:
                case DataShape.As_Tx_Tategu_All:
                case DataShape.As_Tx_Tategu_Asahitostem_unused:
                case DataShape.As_Tx_Tategu_Noda_unused:
                case DataShape.As_Tx_Tategu_Sankyo_unused:
                case DataShape.As_Tx_Nichiha:
                case DataShape.As_Tx_Ykkap_unused:
                case DataShape.As_Tx_Karimoku_unused:
                case DataShape.As_Tx_Matusita_unused:
                case DataShape.As_Tx_Shikoku_unused:
                case DataShape.As_Tx_Sankyo_unused:
                case DataShape.As_Tx_Lixil:
                case DataShape.As_Tx_Noda:
                case DataShape.As_Tx_Asahitostem:
                case DataShape.As_Tx_Asahikasei:
                case DataShape.As_Tx_Kmew:
                case DataShape.As_Tx_Toray:
                case DataShape.As_Tx_Ig:
                case DataShape.As_Tx_Konoshima:
                case DataShape.As_Tx_Sincol:
                case DataShape.As_Tx_Owens:
                case DataShape.As_Tx_Nisshin:
                case DataShape.As_Tx_Tsuruya:
                case DataShape.As_Tx_Sangetsu:
                case DataShape.As_Pt_Origin:
                case DataShape.As_Pt_Speed:
                case DataShape.As_Pt_Web:
                case DataShape.As_Pt_Lixil:
                case DataShape.As_Pt_Panasonic:
                case DataShape.As_Pt_Toto:
                case DataShape.As_Pt_Ykkap_unused:
                case DataShape.As_Tx_Tategu_YKKAP:
                case DataShape.As_Tx_Tategu_LIXIL:
                case DataShape.As_Tx_Tategu_Panasonic:
                case DataShape.As_Tx_Tategu_WOODONE:
                case DataShape.As_Tx_Tategu_SANKYO:
                case DataShape.As_Tx_Tategu_NODA:
                case DataShape.As_Tx_Tategu_DAIKEN:
                case DataShape.As_Tx_Tategu_EIDAI:
                    return ProductShape.As;
                case DataShape.Nenpinavi_Program:
                    return ProductShape.Nenpinavi;
                case DataShape.Flesty_Program:
                    return ProductShape.Flesty;
                case DataShape.Designer_Program:
                    return ProductShape.Designer;
                case DataShape.Reform_Program:
                case DataShape.Rf_Tx_Tategu_All:
                case DataShape.Rf_Tx_Nichiha:
                case DataShape.Rf_Tx_Lixil:
                case DataShape.Rf_Tx_Noda:
                case DataShape.Rf_Tx_Asahitostem:
                case DataShape.Rf_Tx_Asahikasei:
                case DataShape.Rf_Tx_Kmew:
                case DataShape.Rf_Tx_Toray:
                case DataShape.Rf_Tx_Ig:
                case DataShape.Rf_Tx_Konoshima:
                case DataShape.Rf_Tx_Sincol:
                case DataShape.Rf_Tx_Nisshin:
                case DataShape.Rf_Tx_Tsuruya:
                case DataShape.Rf_Tx_Sangetsu:
                    return ProductShape.Reform;
                case DataShape.MyHomePalette_Program:
                case DataShape.Mhp_Tx_Tategu_All:
                case DataShape.Mhp_Tx_Nichiha:
                case DataShape.Mhp_Tx_Lixil:
                case DataShape.Mhp_Tx_Noda:
                case DataShape.Mhp_Tx_Asahitostem:
                case DataShape.Mhp_Tx_Asahikasei:
                case DataShape.Mhp_Tx_Kmew:
                case DataShape.Mhp_Tx_Toray:
                case DataShape.Mhp_Tx_Ig:
                case DataShape.Mhp_Tx_Konoshima:
                case DataShape.Mhp_Tx_Sincol:
                case DataShape.Mhp_Tx_Nisshin:
                case DataShape.Mhp_Tx_Tsuruya:
                case DataShape.Mhp_Tx_Sangetsu:
                    return ProductShape.MyHomePalette;
                case DataShape.AsVr_Program:
                    return ProductShape.AsVR;
                case DataShape.Vray_Server_Program:
                    return ProductShape.VRayServer;
                case DataShape.AsCloud_Program:
                    // AsCloud_Program maps to IxnerenDrive, never to AsCloud.
                    return ProductShape.IxnerenDrive;
                case DataShape.ixneren_success_Program:
                    return ProductShape.madricsuccess;
                case DataShape.AsSmartViewer_Program:
                    return ProductShape.smartviewer;
                case DataShape.Non:
                default:
                    return ProductShape.Non;
            }
        }

        #endregion
        #region インストール済み情報

        public static bool LoadInstalledProductInfo(out List<InstallProduct> installedProductList)
        {
            installedProductList = new List<InstallProduct>();

            foreach(ProductShape shape in Enum.GetValues(typeof(ProductShape))) {
                // A product contributes only when its install key exists, the folder is present
                // and its ObjLoad.dat passes the key check.
                if(ReadInstallTargetDir(out var installDir, shape) && Directory.Exists(installDir) && LoadInstalledProductInfo(out var productList, installDir, shape, true)) {
                    installedProductList.AddRange(productList);
                }
            }

            // False also when nothing is installed; the list is then empty, never null.
            return 0 < installedProductList.Count();
        }

        public static LiInfo GetInstalledLicense(ProductShape productShape, List<LiInfo> installLicenseInfo, string installedDir)
        {
            if(!LoadInstalledLicenseId(out var licenseId, productShape, installedDir))
                return null;

            // null when no LiInfo carries the stored licence id.
            return installLicenseInfo.Find(info => info.LicenseId == licenseId);
        }

        public static bool LoadInstalledLicenseId(out int licenseId, ProductShape productShape, string installDir)
        {
            licenseId = 0;

            // An empty installDir is replaced by the registered one; if there is none it stays
            // empty, the file is not found and the list below is empty.
            if(string.IsNullOrEmpty(installDir))
                ReadInstallTargetDir(out installDir, productShape);

            LoadInstalledProductInfo(out var productList, installDir, productShape, true);

            var programDataShape = GetMainProgramDataShape(productShape);
            var programProduct = productList.Find(load => load.DataIdShape == programDataShape);
            if(programProduct == null)
                return false;

            licenseId = programProduct.licenseId;
            // When the program record has no positive id, the first record with a non-zero id is
            // used instead; without one the result is false.
            if(licenseId <= 0) {
                var licensedProduct = productList.Find(pro => pro.licenseId != 0);
                if(licensedProduct == null)
                    return false;

                licenseId = licensedProduct.licenseId;
            }
            return true;
        }

        public static string GetInstalledVer(ProductShape productShape, string installDir)
        {
            if(string.IsNullOrEmpty(installDir))
                ReadInstallTargetDir(out installDir, productShape);

            LoadInstalledProductInfo(out var productList, installDir, productShape, true);

            var programDataShape = GetMainProgramDataShape(productShape);
            var programProduct = productList.Find(load => load.DataIdShape == programDataShape);
            if(programProduct == null)
                return string.Empty;

            // Starts from "0.0.0" and keeps the newest installVer; if no entry is newer, "0.0.0"
            // itself is returned.
            var installedVer = "0.0.0";
            foreach(var data in programProduct.dataList) {
                if(IsNewVer(data.installVer, installedVer))
                    installedVer = data.installVer;
            }
            return installedVer;
        }

        #endregion
        #region コマンドライン

        public static Dictionary<string, string> ParseCommandLine(string[] options, string[] args)
        {
            // An empty string is appended so a switch given as the last argument still gets a
            // value of "" rather than null; switches not given at all map to null.
            var tmpArgs = args.Concat(new string[] { "" }).ToArray();

            // Keys are the option names without the slash, and each value is the argument right
            // after the matching switch, so "/d" followed by "x" gives d mapped to "x". Matching
            // is case-sensitive, and duplicate option names make ToDictionary throw.
            return options.Select(option => "/" + option).ToArray().ToDictionary(
                option => option.Substring(1),
                option => tmpArgs.SkipWhile(arg => arg != option).Skip(1).FirstOrDefault());
        }

        #endregion
        #region インストールデータ選別

        public static bool IsSkipInstallData(DataShape dataShape, OptionInstall optionType)
        {
            // Only the AsOption type skips anything: every Rf and Mhp texture shape listed below.
            if(optionType == OptionInstall.AsOption) {
                switch(dataShape) {
                    case DataShape.Rf_Tx_Tategu_All:
                    case DataShape.Rf_Tx_Nichiha:
                    case DataShape.Rf_Tx_Lixil:
                    case DataShape.Rf_Tx_Noda:
                    case DataShape.Rf_Tx_Asahitostem:
                    case DataShape.Rf_Tx_Asahikasei:
                    case DataShape.Rf_Tx_Kmew:
                    case DataShape.Rf_Tx_Toray:
                    case DataShape.Rf_Tx_Ig:
                    case DataShape.Rf_Tx_Konoshima:
                    case DataShape.Rf_Tx_Sincol:
                    case DataShape.Rf_Tx_Nisshin:
                    case DataShape.Rf_Tx_Tsuruya:
                    case DataShape.Rf_Tx_Sangetsu:
                    case DataShape.Mhp_Tx_Tategu_All:
                    case DataShape.Mhp_Tx_Nichiha:
                    case DataShape.Mhp_Tx_Lixil:
                    case DataShape.Mhp_Tx_Noda:
                    case DataShape.Mhp_Tx_Asahitostem:
                    case DataShape.Mhp_Tx_Asahikasei:
                    case DataShape.Mhp_Tx_Kmew:
                    case DataShape.Mhp_Tx_Toray:
                    case DataShape.Mhp_Tx_Ig:
                    case DataShape.Mhp_Tx_Konoshima:
                    case DataShape.Mhp_Tx_Sincol:
                    case DataShape.Mhp_Tx_Nisshin:
                    case DataShape.Mhp_Tx_Tsuruya:
                    case DataShape.Mhp_Tx_Sangetsu:
                    case DataShape.Rf_Tx_WoodOne:
                    case DataShape.Mhp_Tx_WoodOne:
                    case DataShape.Rf_Tx_WillBe:
                    case DataShape.Mhp_Tx_WillBe:
                    case DataShape.Rf_Tx_Daiken:
                    case DataShape.Mhp_Tx_Daiken:
                    case DataShape.Rf_Tx_Sankyo:
                    case DataShape.Mhp_Tx_Sankyo:
                        return true;
                }
            }
            return false;
        }

        public static bool DefaultInstalledData(InstallProduct product, LiInfo installLicenseInfo, OptionInstall optionType)
        {
            // Skipped shapes are never installed by default, whatever the licence.
            if(IsSkipInstallData(product.DataIdShape, optionType))
                return false;

            // With an EcoNavi licence every As data shape listed is left out, while As_Program and
            // all other shapes stay selected.
            if(installLicenseInfo.IsEcoNavi()) {
                switch(product.DataIdShape) {
                    case DataShape.As_Data:
                    case DataShape.As_SupportContent:
                    case DataShape.As_Tx_Origin:
                    case DataShape.As_Tx_Tategu_All:
                    case DataShape.As_Tx_Tategu_Asahitostem_unused:
                    case DataShape.As_Tx_Tategu_Noda_unused:
                    case DataShape.As_Tx_Tategu_Sankyo_unused:
                    case DataShape.As_Tx_Nichiha:
                    case DataShape.As_Tx_Ykkap_unused:
                    case DataShape.As_Tx_Karimoku_unused:
                    case DataShape.As_Tx_Matusita_unused:
                    case DataShape.As_Tx_Shikoku_unused:
                    case DataShape.As_Tx_Sankyo_unused:
                    case DataShape.As_Tx_Lixil:
                    case DataShape.As_Tx_Noda:
                    case DataShape.As_Tx_Asahitostem:
                    case DataShape.As_Tx_Asahikasei:
                    case DataShape.As_Tx_Kmew:
                    case DataShape.As_Tx_Toray:
                    case DataShape.As_Tx_Ig:
                    case DataShape.As_Tx_Konoshima:
                    case DataShape.As_Tx_Sincol:
                    case DataShape.As_Tx_Owens:
                    case DataShape.As_Tx_Nisshin:
                    case DataShape.As_Tx_Tsuruya:
                    case DataShape.As_Tx_Sangetsu:
                    case DataShape.As_Pt_Origin:
                    case DataShape.As_Pt_Speed:
                    case DataShape.As_Pt_Web:
                    case DataShape.As_Pt_Lixil:
                    case DataShape.As_Pt_Panasonic:
                    case DataShape.As_Pt_Toto:
                    case DataShape.As_Pt_Ykkap_unused:
                    case DataShape.As_Tx_Tategu_YKKAP:
                    case DataShape.As_Tx_Tategu_LIXIL:
                    case DataShape.As_Tx_Tategu_Panasonic:
                    case DataShape.As_Tx_Tategu_WOODONE:
                    case DataShape.As_Tx_Tategu_SANKYO:
                    case DataShape.As_Tx_Tategu_NODA:
                    case DataShape.As_Tx_Tategu_DAIKEN:
                    case DataShape.As_Tx_Tategu_EIDAI:
                        return false;
                }
            }
            return true;
        }

        private static bool IsRevisionUpAll(DataShape shape)
        {
            switch(shape) {
                case DataShape.As_Program:
                case DataShape.Nenpinavi_Program:
                case DataShape.Flesty_Program:
                case DataShape.Designer_Program:
                case DataShape.Reform_Program:
                case DataShape.As_Pt_Origin:
                case DataShape.As_Pt_Speed:
                case DataShape.As_Pt_Web:
                case DataShape.As_Pt_Lixil:
                case DataShape.As_Pt_Panasonic:
                case DataShape.As_Pt_Toto:
                case DataShape.As_Pt_Ykkap_unused:
                case DataShape.As_Pt_Nichiha_unused:
                case DataShape.As_Pt_Shikoku_unused:
                case DataShape.As_Pt_Mutenka_unused:
                case DataShape.As_Pt_Cleanup:
                case DataShape.As_Pt_Takarastandard:
                case DataShape.As_Pt_Kmew:
                case DataShape.ixneren_success_Program:
                case DataShape.As_Pt_FUJIF:
                    return true;
                default:
                    return false;
            }
        }

        public static void RemoveNonLicenseData(ref List<Data> dataList, LiInfo installLicense, DataShape shape)
        {
            // Example: items 3.0, 3.1 and 4.0, where only 3.0 and 3.1 are released before the
            // maintenance limit. The newest licensed item is 3.1, major 3, so 4.0 is removed while
            // every item of major 3 or lower stays, even one released after the limit.
            if(IsRevisionUpAll(shape)) {
                var licensedList = new List<Data>(dataList);
                licensedList.RemoveAll(LicenseCheck(installLicense));
                licensedList.Sort(SortData());

                var lastData = licensedList.LastOrDefault();
                // No licensed item at all means nothing of this shape may be installed.
                if(lastData == null) {
                    dataList.Clear();
                    return;
                }

                GetVer(out var major, out _, out _, lastData.installVer);
                dataList.RemoveAll(data => {
                    GetVer(out var dataMajor, out _, out _, data.installVer);
                    return major < dataMajor;
                });
                return;
            }

            dataList.RemoveAll(LicenseCheck(installLicense));
        }

        private static Predicate<Data> LicenseCheck(LiInfo installLicense)
        {
            // An item is removed when its release date is after the licence's maintenance limit,
            // or when its release text is not a date.
            return data => DateTime.TryParse(data.release, out var release) ? installLicense.MaintenanceLimit < release : true;
        }

        public static void RemoveNonInstalledData(ref List<Data> dataList, List<InstallProduct> installedProductList, DataShape dataShape)
        {
            if(installedProductList == null)
                return;

            // A shape that is not installed empties the list; a null installed dataList leaves it
            // unchanged.
            var installedProduct = installedProductList.Find(installed => installed.DataIdShape == dataShape);
            if(installedProduct == null) {
                dataList.Clear();
                return;
            }

            if(installedProduct.dataList == null)
                return;

            // Sorting is done in place on the installed product's list, so the caller's object is
            // reordered.
            installedProduct.dataList.Sort(SortData());
            var installedData = installedProduct.dataList.LastOrDefault();
            // Keeps only items no newer than the installed version. Example: installed 2.1.0 with
            // candidates 2.0.0, 2.1.0 and 2.2.0 keeps 2.0.0 and 2.1.0.
            dataList.RemoveAll(d => IsNewVer(d.installVer, installedData.installVer));
        }

        public static bool RemoveInstalledData(ref List<Data> dataList, DataShape shape, List<InstallProduct> installedProductList)
        {
            if(installedProductList == null)
                return false;

            var installedProduct = installedProductList.Find(installed => installed.DataIdShape == shape);
            if(installedProduct == null)
                return false;

            if(installedProduct.dataList == null)
                return false;

            installedProduct.dataList.Sort(SortData());
            var lastData = installedProduct.dataList.LastOrDefault();
            if(lastData == null)
                return false;

            // Opposite of RemoveNonInstalledData: keeps only items newer than the installed one,
            // so installed 2.1.0 leaves just 2.2.0 from the same candidates.
            dataList.RemoveAll(data => !IsNewVer(data.installVer, lastData.installVer));
            return true;
        }

        public static Comparison<Data> SortData()
        {
            // Ascending by version through IsNewVer, so the last item after sorting is the newest;
            // equal pairs compare as 0 and an empty installVer sorts before any non-empty one.
            return (dataA, dataB) => {
                if(IsNewVer(dataA.installVer, dataB.installVer))
                    return 1;

                return IsNewVer(dataB.installVer, dataA.installVer) ? -1 : 0;
            };
        }

        public static void SortDataList(ref List<Data> dataList)
        {
            if(dataList == null)
                return;

            dataList.Sort(SortData());
        }

        #endregion
        #region サーバー情報

        public static bool LoadDevServerInfo(out string loadurl, WebAPI api)
        {
            var apiName = api.ToString();
            loadurl = string.Empty;

            try {
                // A local Installer.config in the common application data folder can override any
                // endpoint: the child of its root element named after the WebAPI member supplies
                // the address.
                var configPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Northwind Soft"), "Installer.config");
                if(!System.IO.File.Exists(configPath))
                    return false;

                var document = new XmlDocument();
                // With no resolver, XmlDocument does not fetch external DTDs or entities while
                // loading.
                document.XmlResolver = null;
                document.Load(configPath);

                var element = document.DocumentElement[apiName];
                if(element == null)
                    return false;

                loadurl = element.InnerText;
                return !string.IsNullOrEmpty(loadurl);
            }
            catch {
                // Any load or parse error simply means there is no override.
                return false;
            }
        }

        public static string ServerApi(WebAPI api)
        {
            // The override file is read on every call, so editing it takes effect without a
            // restart.
            if(LoadDevServerInfo(out var devUrl, api))
                return devUrl;

            // Built-in endpoints per WebAPI member; unknown members give an empty string, and new
            // Uri on it throws UriFormatException in callers.
            switch(api) {
                case WebAPI.App:
                    return "https://installer-api.northwind.example/Installer/app";
                case WebAPI.Installation:
                    return "https://installer-api.northwind.example/Installer/installation";
                case WebAPI.Module:
                    return "https://installer-api.northwind.example/Installer/module";
                case WebAPI.TreeInfo:
                    return "https://installer-api.northwind.example/Installer/treeinfo";
                case WebAPI.Update:
                    return "https://installer-api.northwind.example/Installer/update";
                case WebAPI.Log:
                    return "https://installer-api.northwind.example/Installer/log";
                case WebAPI.License:
                    return "https://license.northwind.example/WebLicense/WebLicense/LoginLicense";
                case WebAPI.Maintenance:
                    return "https://installer-api.northwind.example/Installer/maintenance";
                case WebAPI.ReleaseNotes:
                    return "https://installer-api.northwind.example/Installer/release";
                case WebAPI.PRInfo:
                    return "https://installer-api.northwind.example/Installer/prinfo";
                case WebAPI.NewFeatureNotes:
                    return "https://installer-api.northwind.example/Installer/newfeature";
                case WebAPI.AsCloudRegistCompanyInfo:
                    return "https://asc.northwind.example/rest/total/auth/dealer_init";
                case WebAPI.AsCloudUpdate:
                    return "https://asc.northwind.example/rest/version/latest";
                case WebAPI.AsCloudSupportedInfo:
                    return "https://asc.northwind.example/rest/version/supported";
                default:
                    return string.Empty;
            }
        }

        #endregion
        #region 組み込みアカウント

        public static string EmbeddedAccountConfigPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "c_installdata.dat");
        }

        public static void CreateEmbeddedAccountFile()
        {
            // Writes the record built here as encrypted JSON beside the executable, replacing any
            // existing file; a write error is shown in a message box rather than logged.
            var data = new EmbeddedData();
            data.Id = "";
            data.Pass = "";

            var path = EmbeddedAccountConfigPath();
            var text = Json.EmbeddedToString(data);
            text = Crypt.EnCrypt(text);

            try {
                System.IO.File.WriteAllText(path, text, enc_shift_jis);
            }
            catch(Exception e) {
                MessageBox.Show(e.Message);
            }
        }

        public static bool LoadEmbeddedAccountFile(out EmbeddedData data)
        {
            data = null;

            var path = EmbeddedAccountConfigPath();
            if(!System.IO.File.Exists(path))
                return false;

            try {
                var text = System.IO.File.ReadAllText(path, enc_shift_jis);
                if(string.IsNullOrEmpty(text))
                    return false;

                // Decryption runs before the second empty check, so a file that decrypts to
                // nothing counts as missing.
                text = Crypt.DeCrypt(text);
                if(string.IsNullOrEmpty(text))
                    return false;

                data = Json.ToEmbedded(text);
                return data != null;
            }
            catch(Exception e) {
                Log.InstallStep(e.Message);
                return false;
            }
        }

        #endregion
        #region 体験版

        public static bool InstalledCPUTrialExists(out List<ProductShape> installedList)
        {
            installedList = new List<ProductShape>();

            // Both trial checks always run, so the list can hold As and Nenpinavi together.
            if(IsInstalledAsTrial())
                installedList.Add(ProductShape.As);

            if(IsInstalledNenpiNaviTrial())
                installedList.Add(ProductShape.Nenpinavi);

            return 0 < installedList.Count();
        }

        public static bool InstalledCPUTrialExists()
        {
            return InstalledCPUTrialExists(out var installedList);
        }

        public static bool LoadCmnInfoSystemType(out string systemType, string installedDir)
        {
            systemType = string.Empty;

            // CmnInfo.ini is looked up in the As sub-folder for both As and Nenpinavi, which share
            // that sub-folder name.
            var subDir = InstallAppDirName(ProductShape.As);
            var iniPath = Path.Combine(installedDir, subDir, "CmnInfo.ini");
            if(!System.IO.File.Exists(iniPath))
                return false;

            return LoadIniString(out systemType, "SystemInfo", "SystemType", iniPath);
        }

        public static bool IsInstalledAsTrial()
        {
            if(!Install.IsInstalled(ProductShape.As))
                return false;

            if(!ReadInstallTargetDir(out var installDir, ProductShape.As))
                return false;

            if(!LoadCmnInfoSystemType(out var systemType, installDir))
                return false;

            // Trial detection compares SystemType with a fixed value; the Nenpinavi check uses a
            // different one.
            return string.Compare(systemType, "3") == 0;
        }

        public static bool IsInstalledNenpiNaviTrial()
        {
            if(!Install.IsInstalled(ProductShape.Nenpinavi))
                return false;

            if(!ReadInstallTargetDir(out var installDir, ProductShape.Nenpinavi))
                return false;

            if(!LoadCmnInfoSystemType(out var systemType, installDir))
                return false;

            return string.Compare(systemType, "6") == 0;
        }

        #endregion
        #region V-Ray ライセンスサーバー

        public static bool IsInstallVrayLisenceServer()
        {
            var uninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Chaos License Server";
            var iconValueName = "DisplayIcon";

            // Opens the 64-bit registry view explicitly, so the key is found from a 32-bit process
            // too, unlike the other registry reads in this class.
            var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            var key = baseKey.OpenSubKey(uninstallKey);
            if(key == null)
                return false;

            var iconPath = (string)key.GetValue(iconValueName);
            key.Close();
            baseKey.Close();

            var exeName = "vrol.exe";
            // The DisplayIcon text is reduced to its base folder by removing a fixed suffix and
            // all quotes, then the OLS sub-folder is checked for the executable.
            return System.IO.File.Exists(Path.Combine(iconPath.Replace("OLS/uninstall/installer.exe", "").Replace("\"", ""), "OLS", exeName));
        }

        #endregion
        #region オフラインインストール情報

        public static bool SaveLocalInstallData(List<LocalInstallData> dataList, string saveDir)
        {
            try {
                var text = Json.LocalInstallDataToString(dataList);
                // The file name depends on Enterprise, so saving and loading must run under the
                // same setting.
                var path = Path.Combine(saveDir, OfflineInstallConfigName());
                text = Crypt.EnCrypt(text);
                System.IO.File.WriteAllText(path, text, enc_shift_jis);
                return true;
            }
            catch(Exception e) {
                MessageBox.Show(e.Message);
                return false;
            }
        }

        public static bool LoadLocalInstallData(out List<LocalInstallData> dataList, string loadDir)
        {
            dataList = null;
            try {
                var path = Path.Combine(loadDir, OfflineInstallConfigName());
                // loadDir may also name the file itself; an existing file at that path takes
                // priority over the combined name.
                if(System.IO.File.Exists(loadDir))
                    path = loadDir;

                if(!System.IO.File.Exists(path))
                    return false;

                var text = System.IO.File.ReadAllText(path, enc_shift_jis);
                if(string.IsNullOrEmpty(text))
                    return false;

                text = Crypt.DeCrypt(text);
                if(string.IsNullOrEmpty(text))
                    return false;

                dataList = Json.ToLocalInstallData(text);
                return true;
            }
            catch(Exception e) {
                MessageBox.Show(e.Message);
                return false;
            }
        }

        #endregion
        #region 設置情報保存ファイル名: c_localPaths.config

        /// <summary>
        /// 設置情報データの保存専用
        /// </summary>
        /// <param name="paths">保存内容</param>
        /// <returns>保存結果</returns>
        public static bool SaveLocalPaths(LocalPaths paths)
        {
            // Stored next to the executable as plain JSON without encryption, unlike ObjLoad.dat,
            // which lives in each product's install folder.
            string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, localPathsFileName);

            try {
                // 設置情報データのシリアライズ
                string configContent = Json.LocalPathsToString(paths);
                if(string.IsNullOrEmpty(configContent))
                    return false;

                // 設置情報ファイルの書き込み
                File.CreateDir(Path.GetDirectoryName(configPath));
                System.IO.File.WriteAllText(configPath, configContent, enc_shift_jis);
                return true;
            }
            catch(Exception e) {
                Log.InstallStep(e.Message, true);
                return false;
            }
        }

        /// <summary>
        /// 設置情報データの読み込み専用
        /// </summary>
        /// <param name="paths">読み込み結果</param>
        /// <returns>読み込み結果</returns>
        public static bool LoadLocalPaths(out LocalPaths paths)
        {
            // Callers get an empty LocalPaths when the file is missing or empty.
            paths = new LocalPaths();

            string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, localPathsFileName);
            if(!System.IO.File.Exists(configPath))
                return false;

            try {
                // 設置情報ファイルの読み込み
                string configContent = System.IO.File.ReadAllText(configPath, enc_shift_jis);
                if(string.IsNullOrEmpty(configContent))
                    return false;

                // 設置情報データのデシリアライズ
                paths = Json.ToLocalPaths(configContent);
            }
            catch(Exception e) {
                Log.InstallStep(e.Message, true);
                return false;
            }
            return true;
        }
        #endregion
        #region 設置情報保存ファイル名: c_installer.ini

        /// <summary>
        /// c_installer.iniのパスを作成する
        /// </summary>
        /// <param name="installRootDir">インストール先ルートディレクトリ</param>
        private static string InstallerDataPath(string installRootDir, ProductShape shape)
        {
            string subDir = InstallAppDirName(shape);
            // Example: root D:\X with ProductShape.Designer gives D:\X\Program\c_installer.ini;
            // shapes without sub-folder give D:\X\c_installer.ini.
            string condigPath = Path.Combine(installRootDir, subDir, "c_installer.ini");
            return condigPath;
        }

        /// <summary>
        /// 設置情報削除専用
        /// </summary>
        /// <param name="installRootDir">アンインストール対象のルートディレクトリ</param>
        /// <param name="shape">アンインストールを実施するプロダクト</param>
        /// <returns>削除結果</returns>
        public static bool DeleteInstallerData(string installRootDir, ProductShape shape)
        {
            var path = InstallerDataPath(installRootDir, shape);
            Log.InstallStep($"{path}の削除開始");

            // Completion is logged only on success; a failed delete returns false without a log
            // line.
            if(File.DeleteFile(path)) {
                Log.InstallStep($"{path}の削除完了");
                return true;
            }

            return false;
        }

        /// <summary>
        /// 制御ファイルの保存
        /// </summary>
        /// <param name="installRootDir">対象のインストールアプリケーションのルートディレクトリ</param>
        /// <param name="data">保存内容</param>
        /// <returns>保存結果</returns>
        public static bool SaveInstallerData(string installRootDir, ProductShape shape, InstallerData data)
        {
            if(data == null)
                return false;

            // ファイル読み込み
            var path = InstallerDataPath(installRootDir, shape);
            Log.InstallStep($"{path}の保存開始");

            // ユーザーフォルダ存在チェック
            File.CreateDir(Path.GetDirectoryName(path));

            // NetType is written as its enum name and read back with Enum.TryParse in
            // LoadInstallerData.
            if(!SaveIniString(data.NetType.ToString(), InstallSec, NetworkKey, path)) {
                return false;
            }

            // An Option of Non is not written, so an Option value already in the file stays in
            // place.
            if(data.Option != OptionInstall.Non) {
                if(!SaveIniString(data.Option.ToString(), InstallSec, OptionTypeKey, path)) {
                    return false;
                }
            }

            Log.InstallStep($"{path}の保存完了");
            return true;
        }

        /// <summary>
        /// 制御ファイルの読み込み
        /// </summary>
        /// <param name="installRootDir">対象のインストールアプリケーションのルートディレクトリ</param>
        /// <param name="data">読み込んだ内容</param>
        /// <returns>読み込み結果</returns>
        public static bool LoadInstallerData(string installRootDir, ProductShape shape, out InstallerData data)
        {
            data = null;

            // ファイル読み込み
            var path = InstallerDataPath(installRootDir, shape);
            Log.InstallStep($"{path}の読込開始");

            // Defaults for a missing key are Online and Non; an unparsable value instead ends as
            // the enum's zero value, because TryParse assigns the default on failure.
            NetConnectionType netType = NetConnectionType.Online;
            if(LoadIniString(out var netTypeStr, InstallSec, NetworkKey, path)) {
                Enum.TryParse(netTypeStr, out netType);
            }
            else {
                Log.InstallStep($"{path}の[{InstallSec}]{NetworkKey}が見つかりません");
            }

            OptionInstall option = OptionInstall.Non;
            if(LoadIniString(out var optionStr, InstallSec, OptionTypeKey, path)) {
                Enum.TryParse(optionStr, out option);
            }
            else {
                Log.InstallStep($"{path}の[{InstallSec}]{OptionTypeKey}が見つかりません");
            }

            // Always returns true with a filled object, even when the file does not exist.
            data = new InstallerData() {
                NetType = netType,
                Option = option,
            };

            Log.InstallStep($"{path}の読込終了");
            return true;
        }

        /// <summary>
        /// オフラインモードでインストールされているかどうか
        /// </summary>
        /// <param name="installRootDir">インストール先のルートディレクトリ</param>
        /// <returns>判定結果</returns>
        public static bool IsOfflineInstalled(string installRootDir, ProductShape shape)
        {
            if(!LoadInstallerData(installRootDir, shape, out var data))
                return false;

            // LoadInstallerData never fails, so a missing ini yields Online and therefore false
            // here.
            return data.NetType == NetConnectionType.Offline;
        }
        /// <summary>
        /// 購入形態を取得
        /// </summary>
        /// <param name="productShape">プロダクト</param>
        /// <returns>形態</returns>
        public static OptionInstall LoadOptionType(ProductShape productShape)
        {
            // Without a registration installRootDir stays empty, and the ini is then looked up
            // through a relative path against the working directory.
            ReadInstallTargetDir(out var installRootDir, productShape);

            if(!LoadInstallerData(installRootDir, productShape, out var data))
                return OptionInstall.Non;

            return data.Option;
        }
        #endregion
        #region A’sバックアップファイルパス情報取得

        /// <summary>
        /// Ａ'ｓユーザーデータのパスリスト取得Task版
        /// </summary>
        /// <param name="targetRootDir">A's設置先</param>
        /// <returns>取得結果</returns>
        public static async Task<List<string>> GetAsBkupFilePathsTaskAsync(string targetRootDir)
        {
            // Runs the scan on a thread-pool thread and returns only the path list, dropping the
            // bool result.
            return await Task.Run(() => {
                GetAsBkupFilePaths(out var bkupFilePathList, targetRootDir);
                return bkupFilePathList;
            });
        }

        /// <summary>
        /// Ａ'ｓユーザーデータのパスリスト取得
        /// </summary>
        /// <param name="fileRelativePaths">バックアップ対象の相対パスリスト</param>
        /// <param name="targetRootDir">A's設置先</param>
        /// <returns>取得結果</returns>
        private static bool GetAsBkupFilePaths(out List<string> fileRelativePaths, string targetRootDir)
        {
            // Paths are collected relative to targetRootDir through WinCtrl.GetRelativePath, from
            // a fixed file list and from pattern searches in known folders; folders that do not
            // exist are skipped.
            fileRelativePaths = new List<string>();

            // コピー対象が単独ファイルの場合
            var oneFileBackupTargetRelativePaths = new List<string>() {
                @"CGBK\DATA\D00_BUKKEN.mdb",
                @"DATA_3D\3DColTable.ini",
                @"DATA_3D\3DCoordinateUser.ini",
                @"DATA_3D\HiddAttr.def",
                @"DATA_3D\NaturalLightInfo.INI",
                @"EXES\2Dシンボル.mdb",
                @"EXES\ADHSTDCOL.ini",
                @"EXES\ADHSTDLAY.ini",
                @"EXES\BUHINASSIST.ini",
                @"EXES\DAMONOB.INI",
                @"EXES\DAMONOW.INI",
                @"EXES\DAORGCOL.INI",
                @"EXES\DASTDCOL.INI",
                @"EXES\DASTDLAY.INI",
                @"EXES\FLOOR.DEF",
                @"EXES\DensetuBuzai.ini",
                @"EXES\FloorMaterial.ini",
                @"EXES\FLOORUSER.INI",
                @"EXES\FSMONOB.INI",
                @"EXES\FSMONOW.INI",
                @"EXES\FSORGCOL.INI",
                @"EXES\FSSTDCOL.INI",
                @"EXES\FSSTDLAY.INI",
                @"EXES\GAZO_COLO.INI",
                @"EXES\GAZO_NAME.INI",
                @"EXES\GLASSSIYOUSETTING.INI",
                @"EXES\hasirainfo_USER.ini",
                @"EXES\HEKICHKKanamonoInfo.ini",
                @"EXES\HEKICHKKanamonoInfoUsr.ini",
                @"EXES\HEYANAME.INI",
                @"EXES\heyanameuser.INI",
                @"EXES\HI100MONOB.INI",
                @"EXES\HI100MONOW.INI",
                @"EXES\HI100ORGCOL.INI",
                @"EXES\HI100STDCOL.INI",
                @"EXES\HI100STDLAY.INI",
                @"EXES\HiTableUser.INI",
                @"EXES\HIKAGECOL.INI",
                @"EXES\HIMONOB.INI",
                @"EXES\HIMONOW.INI",
                @"EXES\HIORGCOL.INI",
                @"EXES\HISTDCOL.INI",
                @"EXES\HISTDLAY.INI",
                @"EXES\HSHOLAY1.INI",
                @"EXES\hsmono.ini",
                @"EXES\HSMONOB.INI",
                @"EXES\HSMONOW.INI",
                @"EXES\HSORGCOL.INI",
                @"EXES\HSSTDCOL.INI",
                @"EXES\JIORGCOL.INI",
                @"EXES\JIORGCOL2x4.INI",
                @"EXES\JISTDLAY.INI",
                @"EXES\KAIDAN.INI",
                @"EXES\KNMONOB.INI",
                @"EXES\KNMONOW.INI",
                @"EXES\KNORGCOL.INI",
                @"EXES\KNSTDCOL.INI",
                @"EXES\KNSTDLAY.INI",
                @"EXES\KOSYOU.INI",
                @"EXES\MASTER.DEF",
                @"EXES\N_LMENU.ini",
                @"EXES\N_LMENUSys.ini",
                @"EXES\N_MENU.ini",
                @"EXES\N_MENUSys.ini",
                @"EXES\NOKI.DEF",
                @"EXES\NokiUser.ini",
                @"EXES\PARAPET_USER.ini",
                @"EXES\PlanBuhinAutoUser.ini",
                @"EXES\QHMONOB.INI",
                @"EXES\QHMONOW.INI",
                @"EXES\QHORGCOL.INI",
                @"EXES\QHSTDCOL.INI",
                @"EXES\QHSTDLAY.INI",
                @"EXES\SettingList_Porch_USER.ini",
                @"EXES\SettingList_Terrace_USER.ini",
                @"EXES\SIAGECOL.INI",
                @"EXES\skyucol.ini",
                @"EXES\slituser.xml",
                @"EXES\STAMP.INI",
                @"EXES\STAMP_AD.ini",
                @"EXES\Stamp_USER.ini",
                @"EXES\SujikaiHyogenSetting.ini",
                @"EXES\Symbol.ini",
                @"EXES\T_TypeUser.ini",
                @"EXES\tateguassist.ini",
                @"EXES\TateguCyukiPatternTable.ini",
                @"EXES\TateguFit.ini",
                @"EXES\tategufitwides.ini",
                @"EXES\TKabeHyogenSetting.ini",
                @"EXES\TKabeMaterial.ini",
                @"EXES\TKORGCOL.INI",
                @"EXES\TKSTDCOL.INI",
                @"EXES\TKSTDLAY.INI",
                @"EXES\tkyucol.ini",
                @"EXES\TokuteiKoutei.dtb",
                @"EXES\UserInfo.ini",
                @"EXES\Z_CAD_Color.INI",
                @"EXES\Z_CAD_ColorInfo.ini",
                @"EXES\Z_CAD_COMMON.INI",
                @"EXES\Z_CAD_dressupcol.INI",
                @"EXES\Z_CAD_GRID.INI",
                @"EXES\Z_CAD_LayerInfo.INI",
                @"EXES\Z_CAD_StampKC.ini",
                @"EXES\Z_CAD_TEXT.INI",
                @"EXES\Z_CAD_TEXT_USER.ini",
                @"EXES\建具.mdb",
                @"EXES\建具_T_USER.mdb",
                @"EXES\建具算出.INI",
                @"EXES\部品算出.INI",

                @"EXES\AutoCurtainUser.ini",

                @"EXES\CPUORG\EXES\APPSUNPOU.INI",
                @"EXES\CPUORG\EXES\ChangeSupportMode.INI",
                @"EXES\CPUORG\EXES\CONVJWW.INI",
                @"EXES\CPUORG\EXES\CONVSXF.INI",
                @"EXES\CPUORG\EXES\HATCH.INI",
                @"EXES\CPUORG\EXES\JW_CAD簡易設定.ini",
                @"EXES\CPUORG\EXES\READINFODLG.INI",
                @"EXES\CPUORG\EXES\TEMPLATE.INI",
                @"EXES\CPUORG\EXES\Z_CAD_Config.INI",
                @"EXES\CPUORG_SINSEI\EXES\TEMPLATE.INI",

                @"EXES\Nenpi\GlassUsr.ini",
                @"EXES\Nenpi\KankisotiUsr.ini",
                @"EXES\Nenpi\MadowakuUsr.ini",
                @"EXES\Nenpi\MaterialUsr.ini",

                @"EXES\PHPP\PHPP拡張アメダス.xls",

                @"SIAGE\BUZAI\仕上項目順序.ini",
                @"SIAGE\BUZAI\仕上部材表Sys.ini",
                @"SIAGE\BUZAI\仕上部材表Usr.ini",
                @"SIAGE\BUZAI\単価一式項目.ini",

                @"PARTS\3DTABLE.ini",
                @"Reflest\PARTS\SPEED_USER.mdb",
            };


            // バックアップ候補のファイルを調べる
            foreach(var oneFileBackupTargetRelativePath in oneFileBackupTargetRelativePaths) {
                // Each fixed entry is included only when the file exists on disk.
                var oneFileBackupTargetPath = Path.Combine(targetRootDir, oneFileBackupTargetRelativePath);
                if(System.IO.File.Exists(oneFileBackupTargetPath)) {
                    var copyTargetRelativePath = WinCtrl.GetRelativePath(targetRootDir, oneFileBackupTargetPath);
                    fileRelativePaths.Add(copyTargetRelativePath);
                }
            }
            // バックアップ候補のファイルのうち存在するものだけ抽出
            var existOneFileBkupRelativePaths = oneFileBackupTargetRelativePaths.Where(d => System.IO.File.Exists(Path.Combine(targetRootDir, d))).ToList();

            fileRelativePaths.AddRange(existOneFileBkupRelativePaths);

            var dbOrgDir = Path.Combine(targetRootDir, "DB_ORG");
            if(Directory.Exists(dbOrgDir)) {
                // DB_ORG is searched recursively, keeping files that pass both
                // File.CopyTargetFileAttr and File.IsExistMdboFile.
                var copyTargetPaths = Directory.GetFiles(dbOrgDir, "*", SearchOption.AllDirectories).Where(check => File.CopyTargetFileAttr(check)).Where(check => File.IsExistMdboFile(check)).Select(p => WinCtrl.GetRelativePath(targetRootDir, p)).ToList();
                fileRelativePaths.AddRange(copyTargetPaths);
            }

            var exesDir = Path.Combine(targetRootDir, "EXES");
            if(Directory.Exists(exesDir)) {
                var copyTargetPaths = Directory.GetFiles(exesDir, "*user.ncl", SearchOption.TopDirectoryOnly).Select(p => WinCtrl.GetRelativePath(targetRootDir, p)).ToList();
                fileRelativePaths.AddRange(copyTargetPaths);

                copyTargetPaths = Directory.GetFiles(exesDir, "*.DTB", SearchOption.TopDirectoryOnly).Select(p => WinCtrl.GetRelativePath(targetRootDir, p)).ToList();
                fileRelativePaths.AddRange(copyTargetPaths);
            }

            // exesDir is built even when EXES is missing; the nested folder checks below then find
            // nothing.
            var exesEcoDir = Path.Combine(exesDir, "ECO");
            if(Directory.Exists(exesEcoDir)) {
                var copyTargetPaths = Directory.GetFiles(exesEcoDir, "*", SearchOption.TopDirectoryOnly).Where(check => File.CopyTargetFileAttr(check)).Select(p => WinCtrl.GetRelativePath(targetRootDir, p)).ToList();
                fileRelativePaths.AddRange(copyTargetPaths);
            }

            var naturalLightUsrDir = Path.Combine(exesDir, "nenpi", "外皮仕様テンプレート", "USR");
            if(Directory.Exists(naturalLightUsrDir)) {
                var copyTargetPaths = Directory.GetFiles(naturalLightUsrDir, "*.json", SearchOption.TopDirectoryOnly).Where(check => File.CopyTargetFileAttr(check)).Select(p => WinCtrl.GetRelativePath(targetRootDir, p)).ToList();
                fileRelativePaths.AddRange(copyTargetPaths);
            }

            var naturalFacilityUsrDir = Path.Combine(exesDir, "nenpi", "設備仕様テンプレート", "USR");
            if(Directory.Exists(naturalFacilityUsrDir)) {
                var copyTargetPaths = Directory.GetFiles(naturalFacilityUsrDir, "*.json", SearchOption.TopDirectoryOnly).Where(check => File.CopyTargetFileAttr(check)).Select(p => WinCtrl.GetRelativePath(targetRootDir, p)).ToList();
                fileRelativePaths.AddRange(copyTargetPaths);
            }

            var typeUserDir = Path.Combine(exesDir, "T_TYPE_USER");
            if(Directory.Exists(typeUserDir)) {
                var typeUserFileBkupTargetPaths = Directory.GetFiles(typeUserDir, "*.*", SearchOption.AllDirectories).Where(check => File.CopyTargetFileAttr(check)).Select(p => WinCtrl.GetRelativePath(targetRootDir, p)).ToList();
                fileRelativePaths.AddRange(typeUserFileBkupTargetPaths);
            }

            var sekisanDir = Path.Combine(exesDir, "SEKISAN");
            if(Directory.Exists(sekisanDir)) {
                // Files whose full path contains .ORG in any letter case are left out.
                var copyTargetPaths = Directory.GetFiles(sekisanDir, "*.*", SearchOption.AllDirectories).Where(check => File.CopyTargetFileAttr(check)).Where(check => !check.ToUpper().Contains(".ORG")).Select(p => WinCtrl.GetRelativePath(targetRootDir, p)).ToList();
                fileRelativePaths.AddRange(copyTargetPaths);
            }

            var data3dDir = Path.Combine(targetRootDir, "DATA_3D");
            if(Directory.Exists(data3dDir)) {
                // Six 3D file extensions, top level only, without the attribute filter used for
                // the other folders.
                var copyTargetPaths = Directory.GetFiles(data3dDir, "*.BZG", SearchOption.TopDirectoryOnly).Concat(Directory.GetFiles(data3dDir, "*.BZK", SearchOption.TopDirectoryOnly)).Concat(Directory.GetFiles(data3dDir, "*.BZN", SearchOption.TopDirectoryOnly)).Concat(Directory.GetFiles(data3dDir, "*.BZS", SearchOption.TopDirectoryOnly)).Concat(Directory.GetFiles(data3dDir, "*.BZX", SearchOption.TopDirectoryOnly)).Concat(Directory.GetFiles(data3dDir, "*.BZY", SearchOption.TopDirectoryOnly)).Select(p => WinCtrl.GetRelativePath(targetRootDir, p)).ToList();
                fileRelativePaths.AddRange(copyTargetPaths);
            }

            var symbol2dDir = Path.Combine(targetRootDir, "SYMBOL2D", "ユーザー");
            if(Directory.Exists(symbol2dDir)) {
                var copyTargetPaths = Directory.GetFiles(symbol2dDir, "*.*", SearchOption.AllDirectories).Where(check => File.CopyTargetFileAttr(check)).Select(p => WinCtrl.GetRelativePath(targetRootDir, p)).ToList();
                fileRelativePaths.AddRange(copyTargetPaths);
            }

            var siageTypeDir = Path.Combine(targetRootDir, "SIAGE", "TYPE");
            if(Directory.Exists(siageTypeDir)) {
                var copyTargetPaths = Directory.GetFiles(siageTypeDir, "*", SearchOption.AllDirectories).Where(check => File.CopyTargetFileAttr(check)).Select(p => WinCtrl.GetRelativePath(targetRootDir, p)).ToList();
                fileRelativePaths.AddRange(copyTargetPaths);
            }

            var siageLayoutDir = Path.Combine(targetRootDir, "SIAGE", "LAYOUT");
            if(Directory.Exists(siageLayoutDir)) {
                var copyTargetPaths = Directory.GetFiles(siageLayoutDir, "*", SearchOption.AllDirectories).Where(check => File.CopyTargetFileAttr(check)).Select(p => WinCtrl.GetRelativePath(targetRootDir, p)).ToList();
                fileRelativePaths.AddRange(copyTargetPaths);
            }

            var templateDir = Path.Combine(targetRootDir, "TEMPLATE");
            if(Directory.Exists(templateDir)) {
                var ignoreDirStr = Path.Combine(targetRootDir, "TEMPLATE", "申請用帳票");

                // Everything under TEMPLATE except the excluded sub-folder, matched as a substring
                // of the full path, so any path containing that text is left out.
                var copyTargetPaths = Directory.GetFiles(templateDir, "*", SearchOption.AllDirectories).Where(check => File.CopyTargetFileAttr(check)).Where(check => !check.Contains(ignoreDirStr)).Select(p => WinCtrl.GetRelativePath(targetRootDir, p)).ToList();
                fileRelativePaths.AddRange(copyTargetPaths);
            }

            var dumpDir = Path.Combine(targetRootDir, "作成図面", "図面マネージャ", "図面一式雛型.ZKM");
            if(Directory.Exists(dumpDir)) {
                var copyTargetPaths = Directory.GetFiles(dumpDir, "*", SearchOption.AllDirectories).Where(check => File.CopyTargetFileAttr(check)).Select(p => WinCtrl.GetRelativePath(targetRootDir, p)).ToList();
                fileRelativePaths.AddRange(copyTargetPaths);
            }

            // Numbered folders T_TYPE1 to T_TYPE9 under EXES: their INI files recursively, plus
            // every file in each one's EXES sub-folder.
            for(int i = 1; i <= 9; i++) {
                var type配下のINI = Path.Combine(targetRootDir, "EXES", "T_TYPE" + i.ToString());
                if(Directory.Exists(type配下のINI)) {
                    var copyTargetPaths = Directory.GetFiles(type配下のINI, "*.INI", SearchOption.AllDirectories).Where(check => File.CopyTargetFileAttr(check)).Select(p => WinCtrl.GetRelativePath(targetRootDir, p)).ToList();
                    fileRelativePaths.AddRange(copyTargetPaths);
                }

                var typeルームパターン_EXES = Path.Combine(targetRootDir, "EXES", "T_TYPE" + i.ToString(), "EXES");
                if(Directory.Exists(typeルームパターン_EXES)) {
                    var copyTargetPaths = Directory.GetFiles(typeルームパターン_EXES, "*.*", SearchOption.AllDirectories).Where(check => File.CopyTargetFileAttr(check)).Select(p => WinCtrl.GetRelativePath(targetRootDir, p)).ToList();
                    fileRelativePaths.AddRange(copyTargetPaths);
                }
            }

            return true;
        }
        #endregion
        #region 上書きを抑制するファイル一覧作成

        /// <summary>
        /// 上書きしないファイルの所在リスト取得
        /// </summary>
        /// <param name="productId">プロダクト</param>
        /// <param name="installTargetDir">インストール先</param>
        /// <returns>取得結果</returns>
        public static Dictionary<string, string> GetOverWriteIgnoreList(ProductShape productId, string installTargetDir)
        {
            var relativePaths = new List<string>();
            // Relative paths per product that an install must not overwrite; products without
            // entries get an empty dictionary.
            switch(productId) {
                case ProductShape.As:
                case ProductShape.Nenpinavi:
                    relativePaths.Add(@"PARTS\3DTABLE.INI");
                    relativePaths.Add(@"CGBK\DATA\D00_BUKKEN.mdb");
                    relativePaths.Add(@"CGBK\DATA\P000000000000000000008.cg");
                    break;
                case ProductShape.Flesty:
                    relativePaths.Add(@"Cgb.inf");
                    relativePaths.Add(@"cgbv2.inf");
                    relativePaths.Add(@"CGA.INF");
                    relativePaths.Add(@"CORPOR.NAM");
                    relativePaths.Add(@"F2T.INF");
                    relativePaths.Add(@"FL_Web.ini");
                    relativePaths.Add(@"FLT.INF");
                    relativePaths.Add(@"FLT2.INF");
                    relativePaths.Add(@"FLESTY.CNT");
                    relativePaths.Add(@"PRODUCT.ID");
                    relativePaths.Add(@"データ\AD1000.FLT");
                    relativePaths.Add(@"データ\ｻﾝﾌﾟﾙ請求書A4縦.FMP");
                    relativePaths.Add(@"データ\ｻﾝﾌﾟﾙ納品書A4縦.FMP");
                    relativePaths.Add(@"データ\見積ｻﾝﾌﾟﾙ.FMD");
                    relativePaths.Add(@"データ\見積表紙A4横.FMP");
                    relativePaths.Add(@"データ\見積表紙B5横.FMP");
                    relativePaths.Add(@"データ\見積明細A4縦.FMP");
                    relativePaths.Add(@"データ\見積明細A4横.FMP");
                    relativePaths.Add(@"データ\見積明細B5横.FMP");
                    relativePaths.Add(@"データ\工事内訳A4横.FMP");
                    relativePaths.Add(@"データ\実行予算A4横.FMP");
                    relativePaths.Add(@"データ\部材ｻﾝﾌﾟﾙ.FBD");
                    relativePaths.Add(@"データ\部材ﾘｽﾄA4縦.FBP");
                    relativePaths.Add(@"形式\見積\Meisai.fmk");
                    relativePaths.Add(@"形式\情報\JYOUHOU.FJK");
                    relativePaths.Add(@"形式\部材\BUZAI.FBK");
                    relativePaths.Add(@"補助\BUNRUL.FRD");
                    relativePaths.Add(@"補助\KAMOKU.FKB");
                    relativePaths.Add(@"補助\KAMOKU.FKM");
                    relativePaths.Add(@"補助\KAMOKU.FKS");
                    relativePaths.Add(@"補助\TANNI.FTD");
                    break;
                case ProductShape.Reform:
                case ProductShape.MyHomePalette:
                    relativePaths.Add(@"March\data0.mdb");
                    relativePaths.Add(@"March\UserData.mdb");
                    break;
                case ProductShape.madricsuccess:
                    relativePaths.Add(@"EXES\madricsuccess.dll.config");
                    relativePaths.Add(@"EXES\database\system.sqlite3");
                    break;
                case ProductShape.Non:
                case ProductShape.Designer:
                case ProductShape.AsVR:
                case ProductShape.VRayServer:
                case ProductShape.AsCloud:
                case ProductShape.IxnerenDrive:
                case ProductShape.CpuInfo:
                default:
                    break;
            }

            var overWriteIgnoreFilePathList = new List<string>();
            relativePaths.ForEach(s => {
                overWriteIgnoreFilePathList.Add(Path.Combine(installTargetDir, s));
            });

            // フォルダ指定の場合は配下のファイルを全て抑制
            var ignoreDirFiles = new List<string>();
            foreach(var ignorePath in overWriteIgnoreFilePathList) {
                // An entry that is a folder adds every file beneath it, while the folder path
                // itself also stays in the list.
                if(Directory.Exists(ignorePath)) {
                    ignoreDirFiles.AddRange(Directory.GetFiles(ignorePath, "*.*", SearchOption.AllDirectories).ToList());
                }
            }
            overWriteIgnoreFilePathList.AddRange(ignoreDirFiles);

            // Keyed case-insensitively so lookups match Windows paths in any case; two paths
            // differing only in case would make ToDictionary throw.
            return overWriteIgnoreFilePathList.ToDictionary(s => s, s => s, StringComparer.OrdinalIgnoreCase);
        }

        #endregion
        #region AppPathsへの登録

        /// <summary>
        /// レジストリ：AppPathsへの登録
        /// </summary>
        /// <param name="appName">アプリケーション名.拡張子</param>
        /// <param name="appFilePath">アプリケーションフルパス</param>
        /// <returns>登録結果</returns>
        public static bool RegAppPaths(string appName, string appFilePath)
        {
            Log.InstallStep($"レジストリ（AppPaths)への登録開始");
            // The App Paths key is named after the executable; its Path value holds the folder and
            // its default value the full path.
            var targetPath = Path.Combine(AppPathsRootDir, appName);
            if(!RegLocalMachineRegistry(Path.GetDirectoryName(appFilePath), targetPath, pathVal)) {
                Log.InstallStep($"レジストリ（AppPaths)への登録失敗");
                return false;
            }

            // An empty value name sets the key's default value.
            if(!RegLocalMachineRegistry(appFilePath, targetPath, string.Empty)) {
                Log.InstallStep($"レジストリ（AppPaths)への登録失敗");
                return false;
            }

            Log.InstallStep($"レジストリ（AppPaths)への登録完了");
            return true;
        }

        /// <summary>
        /// レジストリ：AppPathsへの登録解除
        /// </summary>
        /// <param name="appName">解除するキー</param>
        /// <returns></returns>
        public static bool UnRegAppPaths(string appName)
        {
            // Deletes the whole App Paths key for appName; this fails while it has subkeys.
            return UnregLocalMachineRegistry(Path.Combine(AppPathsRootDir, appName));
        }
        #endregion
        
        #region リリースノート（Task版）

        /// <summary>
        /// リリースノートを非同期で読み込む
        /// </summary>
        /// <returns></returns>
        public static async Task<List<ReleaseNoteData>> DownloadReleaseNotesTaskAsync()
        {
            var path = new Uri(ServerApi(WebAPI.ReleaseNotes));

            var client = new WebClientProxy {
                Encoding = System.Text.Encoding.UTF8,
            };
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            try {
                // A GET request bounded by NetWork.DefaultTimeout; any failure, including a
                // timeout, is logged and yields null.
                var postdata = await NetWork.Timeout(client.DownloadStringTaskAsync(path), NetWork.DefaultTimeout);
                return Json.ToReleaseNoteDataList(postdata);
            }
            catch(Exception e) {
                Log.InstallStep(path + "のアクセス失敗：" + e.Message, true);
                return null;
            }
        }
        #endregion
        #region New機能概要ノート
        /// <summary>
        /// NewFeatureNoteをJsonテキストから取得する
        /// </summary>
        /// <param name="shape">プロダクト</param>
        /// <returns>リリースノートデータリスト取得結果</returns>
        public static List<NewFeatureNoteData> DownloadNewFeatureNotes(ProductShape shape)
        {
            var uri = new Uri(ServerApi(WebAPI.NewFeatureNotes));

            var client = new WebClientProxy {
                Encoding = System.Text.Encoding.UTF8,
            };
            client.Headers[HttpRequestHeader.ContentType] = "application/json";

            var postdata = Json.MakeNewFeatureNotePostData(shape);
            try {
                // UploadString without a method argument sends a POST; failures give an empty
                // list, unlike the release-note download, which gives null.
                var response = client.UploadString(uri, postdata);
                return Json.ToNewFeatureNoteDataList(response);
            }
            catch(Exception e) {
                Log.InstallStep(uri + "のアクセス失敗：" + e.Message, true);
                return new List<NewFeatureNoteData>();
            }
        }
        #endregion
        #region 空き領域

        /// <summary>
        /// MiBをbyteに変換する
        /// </summary>
        /// <param name="mbyte">MiB値</param>
        /// <returns>変換結果</returns>
        public static double MbyteToByte(double mbyte)
        {
            // Binary megabytes: 1 gives 1,048,576 bytes.
            return mbyte * 1024.0 * 1024.0;
        }

        /// <summary>
        /// デザイナー体験版の起動タイプを取得
        /// </summary>
        /// <param name="type">取得結果</param>
        /// <returns>取得結果</returns>
        public static bool ReadDesignerActivationType(out string type)
        {
            // Uses DesignerRegPath, which differs from the key InstallRegPath gives for
            // ProductShape.Designer.
            return ReadLocalMachineRegistry(out type, DesignerRegPath, ActivationTypeRegKey);
        }

        /// <summary>
        /// デザイナー体験版の起動タイプを登録
        /// </summary>
        /// <param name="type">登録情報</param>
        /// <returns>登録結果</returns>
        public static bool RegDesignerActivationType(string type)
        {
            return RegLocalMachineRegistry(type, DesignerRegPath, ActivationTypeRegKey);
        }
        #endregion


        #region アプリケーションアップデートタスク
        public static bool GetUpdateMainProductVersionText(out string updateVerText, List<InstallProduct> updateProductList, ProductShape productShape)
        {
            updateVerText = string.Empty;

            // Changes the caller's list: entries with a null or empty dataList are removed before
            // the count check.
            updateProductList.RemoveAll(product => product.dataList == null || (0 >= product.dataList.Count));
            if(0 < updateProductList.Count()) {
                // True whenever any entry remains, even if the main program entry is absent and
                // the text stays empty.
                MakeUpdateVerText(out updateVerText, updateProductList, productShape);
                return true;
            }

            return false;
        }

        private static void MakeUpdateVerText(out string updateVerText, List<InstallProduct> updateProductList, ProductShape productShape)
        {
            updateVerText = string.Empty;

            var mainProductData = Config.GetMainProgramDataShape(productShape);
            var mainProductObj = updateProductList.Find(p => p.DataIdShape == mainProductData);
            if(mainProductObj == null) {
                updateVerText = string.Empty;
                return;
            }

            if(mainProductObj.dataList == null)
                return;

            // The main program entry's dataList is sorted in place and its newest installVer
            // becomes the text; for example 3.1.0 and 3.2.0 give "3.2.0".
            mainProductObj.dataList.Sort(SortData());
            var updateIntProductData = mainProductObj.dataList.LastOrDefault();

            if(updateIntProductData == null)
                return;

            updateVerText = updateIntProductData.installVer;
        }

        #endregion

    }

}
